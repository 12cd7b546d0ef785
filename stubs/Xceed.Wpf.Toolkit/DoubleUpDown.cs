// Stand-in for the Xceed WPF Toolkit control DoubleUpDown: a text box for a nullable double with
// spin buttons, limits, a step, a display format and a culture; refused text raises
// InputValidationError.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Core.Input;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Numeric up/down box. Text shows Value formatted with FormatString in CultureInfo; typed text
    /// that parses within Minimum..Maximum becomes Value at once. When the box loses focus or Enter
    /// is pressed, text that does not parse or lies outside the limits raises InputValidationError,
    /// then the box shows Value again. The spin buttons step Value by Increment within the limits.
    /// </summary>
    public class DoubleUpDown : Control
    {
        #region "Dependency Properties"
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnDisplayChanged));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(DoubleUpDown),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(DoubleUpDown), new PropertyMetadata(double.MinValue));
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(DoubleUpDown), new PropertyMetadata(double.MaxValue));
        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register("Increment", typeof(double), typeof(DoubleUpDown), new PropertyMetadata(1.0));
        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(DoubleUpDown), new PropertyMetadata(string.Empty, OnDisplayChanged));
        public static readonly DependencyProperty CultureInfoProperty = DependencyProperty.Register("CultureInfo", typeof(CultureInfo), typeof(DoubleUpDown), new PropertyMetadata(CultureInfo.CurrentCulture, OnDisplayChanged));
        #endregion

        /// <summary>True while Text and Value are being set from each other.</summary>
        private bool _blnSyncing;

        static DoubleUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(typeof(DoubleUpDown)));
            FocusableProperty.OverrideMetadata(typeof(DoubleUpDown), new FrameworkPropertyMetadata(false));
        }

        /// <summary>Raised when committed text is not a number or lies outside Minimum..Maximum.</summary>
        public event EventHandler<InputValidationErrorEventArgs> InputValidationError;

        #region "Public Properties"
        /// <summary>The value; null while the box is empty.</summary>
        public double? Value { get { return (double?)GetValue(ValueProperty); } set { SetValue(ValueProperty, value); } }
        /// <summary>The text in the box.</summary>
        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }
        /// <summary>Lowest value taken.</summary>
        public double Minimum { get { return (double)GetValue(MinimumProperty); } set { SetValue(MinimumProperty, value); } }
        /// <summary>Highest value taken.</summary>
        public double Maximum { get { return (double)GetValue(MaximumProperty); } set { SetValue(MaximumProperty, value); } }
        /// <summary>Step of one spin.</summary>
        public double Increment { get { return (double)GetValue(IncrementProperty); } set { SetValue(IncrementProperty, value); } }
        /// <summary>.NET numeric format of the shown value, e.g. "F2".</summary>
        public string FormatString { get { return (string)GetValue(FormatStringProperty); } set { SetValue(FormatStringProperty, value); } }
        /// <summary>Culture the text is shown and parsed in.</summary>
        public CultureInfo CultureInfo { get { return (CultureInfo)GetValue(CultureInfoProperty); } set { SetValue(CultureInfoProperty, value); } }
        #endregion

        /// <summary>Hooks the template's PART_Spinner (ButtonSpinner) and PART_TextBox.</summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ButtonSpinner spnSpinner = GetTemplateChild("PART_Spinner") as ButtonSpinner;
            TextBox txtText = GetTemplateChild("PART_TextBox") as TextBox;
            if (spnSpinner != null)
                spnSpinner.Spin += Spinner_Spin;
            if (txtText != null)
            {
                txtText.LostFocus += (sender, e) => CommitText();
                txtText.KeyDown += (sender, e) => { if (e.Key == Key.Enter) CommitText(); };
            }
        }

        #region "Private Methods"
        private static void OnDisplayChanged(DependencyObject dobSender, DependencyPropertyChangedEventArgs e)
        {
            if (!((DoubleUpDown)dobSender)._blnSyncing)
                ((DoubleUpDown)dobSender).ShowValue();
        }

        private static void OnTextChanged(DependencyObject dobSender, DependencyPropertyChangedEventArgs e)
        {
            DoubleUpDown udnSender = (DoubleUpDown)dobSender;
            double dblValue;
            if (!udnSender._blnSyncing && udnSender.TryParse(out dblValue) && dblValue >= udnSender.Minimum && dblValue <= udnSender.Maximum)
            {
                udnSender._blnSyncing = true;
                udnSender.Value = dblValue;
                udnSender._blnSyncing = false;
            }
        }

        private void ShowValue()
        {
            _blnSyncing = true;
            Text = Value.HasValue ? Value.Value.ToString(FormatString, CultureInfo) : string.Empty;
            _blnSyncing = false;
        }

        private bool TryParse(out double dblValue)
        {
            return double.TryParse(Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo, out dblValue);
        }

        /// <summary>Takes the text as the value, or reports why it cannot, then shows the value.</summary>
        private void CommitText()
        {
            double dblValue;
            Exception exError = null;

            if (string.IsNullOrWhiteSpace(Text))
                Value = null;
            else if (!TryParse(out dblValue))
                exError = new FormatException("'" + Text + "' is not a valid number.");
            else if (dblValue < Minimum)
                exError = new ArgumentOutOfRangeException("Value", dblValue, "Value must be greater than or equal to Minimum (" + Minimum.ToString(CultureInfo) + ").");
            else if (dblValue > Maximum)
                exError = new ArgumentOutOfRangeException("Value", dblValue, "Value must be less than or equal to Maximum (" + Maximum.ToString(CultureInfo) + ").");
            else
                Value = dblValue;

            if (exError != null && InputValidationError != null)
                InputValidationError(this, new InputValidationErrorEventArgs(exError));
            ShowValue();
        }

        /// <summary>Steps the value by Increment within Minimum..Maximum; an empty box starts from 0.</summary>
        private void Spinner_Spin(object sender, SpinEventArgs e)
        {
            CommitText();
            // Decimal arithmetic keeps steps such as 0.01 free of binary rounding noise.
            decimal decStep = e.Direction == SpinDirection.Increase ? (decimal)Increment : -(decimal)Increment;
            Value = Math.Max(Minimum, Math.Min(Maximum, (double)((decimal)(Value ?? 0) + decStep)));
        }
        #endregion
    }
}
