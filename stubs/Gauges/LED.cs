// Stand-in for the LED control of the Gauges library: a round lamp that is lit while IsActive is
// true and dark otherwise.
using System.Windows;
using System.Windows.Media;

namespace Gauges
{
    /// <summary>
    /// Round indicator lamp filling its size; lit (bright green) while IsActive, dark green otherwise.
    /// </summary>
    public class LED : FrameworkElement
    {
        #region "Dependency Properties"
        /// <summary>Identifies IsActive.</summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(LED),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));
        #endregion

        #region "Private Fields"
        private static readonly Pen _penRim = new Pen(Brushes.DimGray, 1);
        #endregion

        #region "Public Properties"
        /// <summary>
        /// True while the lamp is lit.
        /// </summary>
        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }
        #endregion

        #region "Protected Methods"
        /// <summary>
        /// Draws the lamp.
        /// </summary>
        protected override void OnRender(DrawingContext drcContext)
        {
            double dblRadiusX = ActualWidth / 2;
            double dblRadiusY = ActualHeight / 2;
            if (dblRadiusX > 0.5 && dblRadiusY > 0.5)
                drcContext.DrawEllipse(IsActive ? Brushes.Lime : Brushes.DarkGreen, _penRim, new Point(dblRadiusX, dblRadiusY), dblRadiusX - 0.5, dblRadiusY - 0.5);
        }
        #endregion
    }
}
