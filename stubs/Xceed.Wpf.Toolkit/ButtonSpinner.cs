// Stand-in for the Xceed WPF Toolkit control ButtonSpinner (with SpinEventArgs and SpinDirection):
// a content control with an up and a down button beside its content; each click raises Spin.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>Direction of one spin step.</summary>
    public enum SpinDirection { Increase, Decrease }

    /// <summary>Data of the ButtonSpinner.Spin event.</summary>
    public class SpinEventArgs : EventArgs
    {
        public SpinEventArgs(SpinDirection enmDirection) { Direction = enmDirection; }

        /// <summary>The button pressed: up is Increase, down is Decrease.</summary>
        public SpinDirection Direction { get; private set; }
    }

    /// <summary>Shows its content with an up and a down repeat button on its right.</summary>
    public class ButtonSpinner : ContentControl
    {
        static ButtonSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonSpinner), new FrameworkPropertyMetadata(typeof(ButtonSpinner)));
        }

        /// <summary>Raised for each click (or repeat) of the up or down button; the sender is the spinner.</summary>
        public event EventHandler<SpinEventArgs> Spin;

        /// <summary>Hooks the template's PART_IncreaseButton and PART_DecreaseButton.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            HookButton("PART_IncreaseButton", SpinDirection.Increase);
            HookButton("PART_DecreaseButton", SpinDirection.Decrease);
        }

        private void HookButton(string strName, SpinDirection enmDirection)
        {
            ButtonBase btnButton = GetTemplateChild(strName) as ButtonBase;
            if (btnButton != null)
                btnButton.Click += (sender, e) => { if (Spin != null) Spin(this, new SpinEventArgs(enmDirection)); };
        }
    }
}
