/*
 * Validates and normalises the form's numeric setting text boxes when one of them loses focus. The
 * single handler picks a field by the sender's name, then chooses a settings descriptor: either
 * the plain one (MinTrip, Adder and so on) or its GFI counterpart, depending on _typCurrent and
 * btnPhaseTCC. From that descriptor it reads the minimum, maximum, default and format strings.
 * Text that will not parse is replaced by the default, out-of-range values are clamped to the
 * nearest bound and rewritten with _cicCultureInfo, and MarkDirty records each change. On
 * THREE_PHASE_V3 the minimum trip and instantaneous trip are kept consistent, the instantaneous
 * trip may hold the resource string "Constant:Disabled", and every exception goes to the shared
 * error handler.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Serialization;
using System.Xml.Schema;


using Gauges;
using WPF = System.Windows.Controls;

using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;



namespace ESetIII
{
    public partial class frmMain : Window
    {
        #region TextBox Event Handlers
        /// <summary>
        /// Shared LostFocus handler for every setting box, told apart by TextBox.Name. Each case
        /// follows the same order: load the bounds and format, replace unparsable text with the
        /// default, then compare the box's value against the bounds. The default has to be written
        /// first, because the comparisons call Parse rather than TryParse and would throw on bad
        /// text.
        /// </summary>
        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Whichever case runs fills these bounds and strFormat. Whole-number fields use the
            // int pair and decimal fields use the double pair, so the unused pair stays at zero.
            int intMinValue = 0;
            int intMaxValue = 0;
            double dblMinValue = 0;
            double dblMaxValue = 0;
            string strFormat = string.Empty;
            // The temp values only receive TryParse output. The one exception is the GFI
            // instantaneous-trip default path, which reads intTempValue back to format the parsed
            // default.
            int intTempValue = 0;
            double dblTempValue = 0d;

            try
            {
                // Nothing is validated while the form is still loading, or for either MVI control
                // type. In those states the boxes keep whatever text they were given.
                if (_blnFormLoading == false && _typCurrent != clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI && _typCurrent != clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                {
                    // The cast throws InvalidCastException if the sender is not a TextBox; the
                    // catch at the end of the method reports it.
                    switch (((TextBox)sender).Name)
                    {
                        // Minimum trip is a whole number, and its bounds come from MinTrip or
                        // GFIMinTrip.
                        case "txtMinTrip":
                            // SINGLE_PHASE_V2 always uses the plain descriptors. THREE_PHASE_V2
                            // and THREE_PHASE_V3 use them only when btnPhaseTCC.IsChecked is true,
                            // and a null IsChecked counts as unchecked. Every other case falls
                            // through to the GFI descriptors. The same test is repeated in each
                            // field below.
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 && btnPhaseTCC.IsChecked == true) ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 && btnPhaseTCC.IsChecked == true))
                            {
                                // Descriptor strings are parsed with InvariantCulture, while box
                                // text is parsed and written with _cicCultureInfo. A descriptor
                                // string that is not a valid number throws FormatException and
                                // ends up in the catch.
                                intMinValue = int.Parse(_setControlDefaultSettings.MinTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                intMaxValue = int.Parse(_setControlDefaultSettings.MinTrip.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.MinTrip.Format;

                                // Text that fails the culture-aware parse, including empty text,
                                // becomes the descriptor default, formatted with strFormat.
                                // MarkDirty is not called for this replacement.
                                if (!int.TryParse(txtMinTrip.Text, NumberStyles.Number, _cicCultureInfo, out intTempValue))
                                {
                                    txtMinTrip.Text = int.Parse(_setControlDefaultSettings.MinTrip.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }
                            else
                            {
                                // Same steps as above, using the GFIMinTrip descriptor for bounds,
                                // format and default.
                                intMinValue = int.Parse(_setControlDefaultSettings.GFIMinTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                intMaxValue = int.Parse(_setControlDefaultSettings.GFIMinTrip.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.GFIMinTrip.Format;

                                if (!int.TryParse(txtMinTrip.Text, NumberStyles.Number, _cicCultureInfo, out intTempValue))
                                {
                                    txtMinTrip.Text = int.Parse(_setControlDefaultSettings.GFIMinTrip.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }

                            // Clamp step. For example, with a Maximum of "500" and typed text
                            // "650", the box becomes 500 in strFormat. A value already inside the
                            // bounds keeps its text exactly as typed, and MarkDirty is not called
                            // for it.
                            if (int.Parse(txtMinTrip.Text, NumberStyles.Number, _cicCultureInfo) > intMaxValue)
                            {
                                txtMinTrip.Text = intMaxValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else if (int.Parse(txtMinTrip.Text, NumberStyles.Number, _cicCultureInfo) < intMinValue)
                            {
                                txtMinTrip.Text = intMinValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }

                            // On THREE_PHASE_V3 a new minimum trip also constrains the
                            // instantaneous trip, whichever descriptor set was used above.
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                            {
                                // The Disabled comparison is case-insensitive through ToLower. If
                                // the instantaneous trip is numeric and smaller than the minimum
                                // trip, it is raised to match. For example, a minimum trip of 300
                                // with an instantaneous trip of 200 gives 300. Both texts are
                                // trimmed and parsed with InvariantCulture here.
                                if (txtInstantaneousTrip.Text.ToLower() != _clsResources.FindResourceString("Constant:Disabled").ToLower() &&
                                    int.Parse(txtInstantaneousTrip.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture) < int.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture))
                                {
                                    // The raised value is written in the InstantTrip format, even
                                    // when the GFI descriptors were the ones in use. This
                                    // assignment does not call MarkDirty.
                                    txtInstantaneousTrip.Text = int.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, _cicCultureInfo).ToString(_setControlDefaultSettings.InstantTrip.Format, _cicCultureInfo);
                                }

                                // SetToolTips runs on every V3 minimum-trip edit, whether or not
                                // the instantaneous trip changed.
                                this.SetToolTips();
                            }
                            break;
                        // Adder is a decimal field, drawn from Adder or GFIAdder.
                        case "txtAdder":
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 && btnPhaseTCC.IsChecked == true) ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 && btnPhaseTCC.IsChecked == true))
                            {
                                dblMinValue = double.Parse(_setControlDefaultSettings.Adder.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                dblMaxValue = double.Parse(_setControlDefaultSettings.Adder.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.Adder.Format;

                                // An unparsable adder is replaced by the descriptor default,
                                // formatted with strFormat in _cicCultureInfo.
                                if (!double.TryParse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo, out dblTempValue))
                                {
                                    txtAdder.Text = double.Parse(_setControlDefaultSettings.Adder.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }
                            else
                            {
                                dblMinValue = double.Parse(_setControlDefaultSettings.GFIAdder.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                dblMaxValue = double.Parse(_setControlDefaultSettings.GFIAdder.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.GFIAdder.Format;

                                if (!double.TryParse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo, out dblTempValue))
                                {
                                    txtAdder.Text = double.Parse(_setControlDefaultSettings.GFIAdder.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }

                            // The value is rounded to two decimals before it is compared, using
                            // Math.Round's default to-even midpoint rule. For example, with a
                            // Maximum of 1.5, typed text 1.504 rounds to 1.5, is not above the
                            // bound, and reaches the in-range branch.
                            if (Math.Round(double.Parse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo), 2) > dblMaxValue)
                            {
                                txtAdder.Text = dblMaxValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else if (Math.Round(double.Parse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo), 2) < dblMinValue)
                            {
                                txtAdder.Text = dblMinValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else
                            {
                                // An in-range adder is reparsed and rewritten in strFormat, and
                                // the form is marked dirty even if the text did not change. The
                                // stored text is the unrounded value put through the format, so
                                // any rounding comes only from strFormat.
                                txtAdder.Text = double.Parse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo).ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            break;
                        // Multiplier is a decimal field whose comparisons round to one decimal
                        // place.
                        case "txtMultiplier":
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 && btnPhaseTCC.IsChecked == true) ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 && btnPhaseTCC.IsChecked == true))
                            {
                                dblMinValue = double.Parse(_setControlDefaultSettings.Multiplier.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                dblMaxValue = double.Parse(_setControlDefaultSettings.Multiplier.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.Multiplier.Format;

                                // This parse uses _cicCultureInfo, the same as the range checks
                                // below.
                                if (!double.TryParse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo, out dblTempValue))
                                {
                                    txtMultiplier.Text = double.Parse(_setControlDefaultSettings.Multiplier.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }
                            else
                            {
                                // Uses the GFIMultiplier descriptor when the plain set does not
                                // apply.
                                dblMinValue = double.Parse(_setControlDefaultSettings.GFIMultiplier.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                dblMaxValue = double.Parse(_setControlDefaultSettings.GFIMultiplier.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.GFIMultiplier.Format;

                                if (!double.TryParse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo, out dblTempValue))
                                {
                                    txtMultiplier.Text = double.Parse(_setControlDefaultSettings.GFIMultiplier.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }

                            // For example, with a Maximum of 10, typed text 10.04 rounds to 10.0.
                            // It is accepted and then reformatted in the else branch instead of
                            // being clamped.
                            if (Math.Round(double.Parse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo), 1) > dblMaxValue)
                            {
                                txtMultiplier.Text = dblMaxValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else if (Math.Round(double.Parse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo), 1) < dblMinValue)
                            {
                                txtMultiplier.Text = dblMinValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else
                            {
                                // An in-range multiplier is normalised to strFormat and always
                                // marks the form dirty.
                                txtMultiplier.Text = double.Parse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo).ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            break;
                        // Minimum response time is a decimal field drawn from MinResponseTime or
                        // GFIMinResponseTime, with two-decimal rounding before the comparisons.
                        case "txtMinResponseTime":
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 && btnPhaseTCC.IsChecked == true) ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 && btnPhaseTCC.IsChecked == true))
                            {
                                dblMinValue = double.Parse(_setControlDefaultSettings.MinResponseTime.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                dblMaxValue = double.Parse(_setControlDefaultSettings.MinResponseTime.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.MinResponseTime.Format;

                                if (!double.TryParse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo, out dblTempValue))
                                {
                                    txtMinResponseTime.Text = double.Parse(_setControlDefaultSettings.MinResponseTime.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }
                            else
                            {
                                dblMinValue = double.Parse(_setControlDefaultSettings.GFIMinResponseTime.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                dblMaxValue = double.Parse(_setControlDefaultSettings.GFIMinResponseTime.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.GFIMinResponseTime.Format;

                                if (!double.TryParse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo, out dblTempValue))
                                {
                                    txtMinResponseTime.Text = double.Parse(_setControlDefaultSettings.GFIMinResponseTime.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }

                            // Each comparison reparses the text, which by now is either the user's
                            // parsable input or the formatted default.
                            if (Math.Round(double.Parse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo), 2) > dblMaxValue)
                            {
                                txtMinResponseTime.Text = dblMaxValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else if (Math.Round(double.Parse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo), 2) < dblMinValue)
                            {
                                txtMinResponseTime.Text = dblMinValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else
                            {
                                // An in-range response time is rewritten in the descriptor format
                                // and marks the form dirty.
                                txtMinResponseTime.Text = double.Parse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo).ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            break;
                        // Inrush minimum-trip multiplier is a whole number. Like minimum trip, an
                        // in-range value keeps its typed text and does not mark the form dirty.
                        case "txtInrushMinTripMultiplier":
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 && btnPhaseTCC.IsChecked == true) ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 && btnPhaseTCC.IsChecked == true))
                            {
                                intMinValue = int.Parse(_setControlDefaultSettings.InrushMinTripMultiplier.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                intMaxValue = int.Parse(_setControlDefaultSettings.InrushMinTripMultiplier.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.InrushMinTripMultiplier.Format;

                                // A failed integer parse swaps in the InrushMinTripMultiplier
                                // default, formatted for display.
                                if (!int.TryParse(txtInrushMinTripMultiplier.Text, NumberStyles.Number, _cicCultureInfo, out intTempValue))
                                {
                                    txtInrushMinTripMultiplier.Text = int.Parse(_setControlDefaultSettings.InrushMinTripMultiplier.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }
                            else
                            {
                                intMinValue = int.Parse(_setControlDefaultSettings.GFIInrushMinTripMultiplier.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                intMaxValue = int.Parse(_setControlDefaultSettings.GFIInrushMinTripMultiplier.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.GFIInrushMinTripMultiplier.Format;

                                if (!int.TryParse(txtInrushMinTripMultiplier.Text, NumberStyles.Number, _cicCultureInfo, out intTempValue))
                                {
                                    txtInrushMinTripMultiplier.Text = int.Parse(_setControlDefaultSettings.GFIInrushMinTripMultiplier.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }

                            // This value is only clamped to intMaxValue or intMinValue; no other
                            // field is adjusted from it.
                            if (int.Parse(txtInrushMinTripMultiplier.Text, NumberStyles.Number, _cicCultureInfo) > intMaxValue)
                            {
                                txtInrushMinTripMultiplier.Text = intMaxValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else if (int.Parse(txtInrushMinTripMultiplier.Text, NumberStyles.Number, _cicCultureInfo) < intMinValue)
                            {
                                txtInrushMinTripMultiplier.Text = intMinValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            break;
                        // Inrush active time is a decimal field whose comparisons round to one
                        // decimal place; its bounds come from InrushActiveTime or
                        // GFIInrushActiveTime.
                        case "txtInrushActiveTime":
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 && btnPhaseTCC.IsChecked == true) ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 && btnPhaseTCC.IsChecked == true))
                            {
                                dblMinValue = double.Parse(_setControlDefaultSettings.InrushActiveTime.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                dblMaxValue = double.Parse(_setControlDefaultSettings.InrushActiveTime.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.InrushActiveTime.Format;

                                if (!double.TryParse(txtInrushActiveTime.Text, NumberStyles.Number, _cicCultureInfo, out dblTempValue))
                                {
                                    txtInrushActiveTime.Text = double.Parse(_setControlDefaultSettings.InrushActiveTime.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }
                            else
                            {
                                dblMinValue = double.Parse(_setControlDefaultSettings.GFIInrushActiveTime.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                dblMaxValue = double.Parse(_setControlDefaultSettings.GFIInrushActiveTime.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.GFIInrushActiveTime.Format;

                                if (!double.TryParse(txtInrushActiveTime.Text, NumberStyles.Number, _cicCultureInfo, out dblTempValue))
                                {
                                    txtInrushActiveTime.Text = double.Parse(_setControlDefaultSettings.GFIInrushActiveTime.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }

                            // For example, with a Minimum of 0.5, typed text 0.46 rounds to 0.5,
                            // is accepted, and is then written in strFormat.
                            if (Math.Round(double.Parse(txtInrushActiveTime.Text, NumberStyles.Number, _cicCultureInfo), 1) > dblMaxValue)
                            {
                                txtInrushActiveTime.Text = dblMaxValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else if (Math.Round(double.Parse(txtInrushActiveTime.Text, NumberStyles.Number, _cicCultureInfo), 1) < dblMinValue)
                            {
                                txtInrushActiveTime.Text = dblMinValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else
                            {
                                // An in-range active time is reformatted and marks the form dirty.
                                txtInrushActiveTime.Text = double.Parse(txtInrushActiveTime.Text, NumberStyles.Number, _cicCultureInfo).ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            break;
                        // The instantaneous trip holds either an integer or the
                        // "Constant:Disabled" resource string. Every Disabled comparison below is
                        // case-insensitive.
                        case "txtInstantaneousTrip":
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 && btnPhaseTCC.IsChecked == true) ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 && btnPhaseTCC.IsChecked == true))
                            {
                                intMinValue = int.Parse(_setControlDefaultSettings.InstantTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                intMaxValue = int.Parse(_setControlDefaultSettings.InstantTrip.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.InstantTrip.Format;

                                // On THREE_PHASE_V3 the lower bound rises to the current minimum
                                // trip when that trip is at least the descriptor minimum. For
                                // example, with Minimum 100: a minimum trip of 400 makes the lower
                                // bound 400, while a minimum trip of 50 leaves it at 100.
                                if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                                {
                                    // txtMinTrip is trimmed and parsed with InvariantCulture. Text
                                    // that does not parse that way throws, and the catch at the
                                    // end of the method handles it.
                                    if (int.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture) >= int.Parse(_setControlDefaultSettings.InstantTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture))
                                    {
                                        intMinValue = int.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);

                                        this.SetToolTips();
                                    }
                                }

                                // The default is restored only when the text is neither an integer
                                // nor the Disabled string.
                                if (!int.TryParse(txtInstantaneousTrip.Text, NumberStyles.Number, _cicCultureInfo, out intTempValue) &&
                                    txtInstantaneousTrip.Text.ToLower() != _clsResources.FindResourceString("Constant:Disabled").ToLower())
                                {
                                    // The InstantTrip default may itself be the Disabled word. In
                                    // that case it is copied verbatim; otherwise it is parsed and
                                    // formatted.
                                    if (_setControlDefaultSettings.InstantTrip.Default.ToLower() == _clsResources.FindResourceString("Constant:Disabled").ToLower())
                                    {
                                        txtInstantaneousTrip.Text = _setControlDefaultSettings.InstantTrip.Default;
                                    }
                                    else
                                    {
                                        txtInstantaneousTrip.Text = int.Parse(_setControlDefaultSettings.InstantTrip.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                    }
                                }
                            }
                            else
                            {
                                // The GFI branch repeats the same bound logic with the
                                // GFIInstantTrip descriptor.
                                intMinValue = int.Parse(_setControlDefaultSettings.GFIInstantTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                intMaxValue = int.Parse(_setControlDefaultSettings.GFIInstantTrip.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.GFIInstantTrip.Format;

                                if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                                {
                                    // On THREE_PHASE_V3 the GFI lower bound is likewise raised to
                                    // the minimum trip when that trip is not below
                                    // GFIInstantTrip.Minimum.
                                    if (int.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture) >= int.Parse(_setControlDefaultSettings.GFIInstantTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture))
                                    {
                                        intMinValue = int.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);

                                        this.SetToolTips();
                                    }
                                }

                                if (!int.TryParse(txtInstantaneousTrip.Text, NumberStyles.Number, _cicCultureInfo, out intTempValue) &&
                                    txtInstantaneousTrip.Text.ToLower() != _clsResources.FindResourceString("Constant:Disabled").ToLower())
                                {
                                    // Here the default is tried as an integer. A numeric default
                                    // is formatted, and any other default text, such as the
                                    // Disabled word, is copied unchanged.
                                    if (int.TryParse(_setControlDefaultSettings.GFIInstantTrip.Default, NumberStyles.Number, CultureInfo.InvariantCulture, out intTempValue))
                                    {
                                        txtInstantaneousTrip.Text = intTempValue.ToString(strFormat, _cicCultureInfo);
                                    }
                                    else
                                    {
                                        txtInstantaneousTrip.Text = _setControlDefaultSettings.GFIInstantTrip.Default;
                                    }
                                }
                            }

                            // Range checks are skipped entirely while the box shows Disabled.
                            if (txtInstantaneousTrip.Text.ToLower() != _clsResources.FindResourceString("Constant:Disabled").ToLower())
                            {
                                // Zero is tested before the bounds, so typing 0 switches the field
                                // to Disabled instead of clamping it up to intMinValue.
                                if (int.Parse(txtInstantaneousTrip.Text, NumberStyles.Number, _cicCultureInfo) == 0)
                                {
                                    txtInstantaneousTrip.Text = _clsResources.FindResourceString("Constant:Disabled");

                                    MarkDirty();
                                }
                                else if (int.Parse(txtInstantaneousTrip.Text, NumberStyles.Number, _cicCultureInfo) > intMaxValue)
                                {
                                    txtInstantaneousTrip.Text = intMaxValue.ToString(strFormat, _cicCultureInfo);

                                    MarkDirty();
                                }
                                else if (int.Parse(txtInstantaneousTrip.Text, NumberStyles.Number, _cicCultureInfo) < intMinValue)
                                {
                                    txtInstantaneousTrip.Text = intMinValue.ToString(strFormat, _cicCultureInfo);

                                    MarkDirty();
                                }
                                else
                                {
                                    // An in-range instantaneous trip is normalised to strFormat
                                    // and marks the form dirty.
                                    txtInstantaneousTrip.Text = int.Parse(txtInstantaneousTrip.Text, NumberStyles.Number, _cicCultureInfo).ToString(strFormat, _cicCultureInfo);

                                    MarkDirty();
                                }
                            }
                            break;
                        // Time delay takes its bounds from OCTimeDelay on the plain path and from
                        // GFITimeDelay otherwise, with two-decimal rounding before the
                        // comparisons.
                        case "txtTimeDelay":
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 && btnPhaseTCC.IsChecked == true) ||
                                (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 && btnPhaseTCC.IsChecked == true))
                            {
                                dblMinValue = double.Parse(_setControlDefaultSettings.OCTimeDelay.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                dblMaxValue = double.Parse(_setControlDefaultSettings.OCTimeDelay.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.OCTimeDelay.Format;

                                // Unparsable delay text is replaced by the selected descriptor's
                                // default.
                                if (!double.TryParse(txtTimeDelay.Text, NumberStyles.Number, _cicCultureInfo, out dblTempValue))
                                {
                                    txtTimeDelay.Text = double.Parse(_setControlDefaultSettings.OCTimeDelay.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }
                            else
                            {
                                dblMinValue = double.Parse(_setControlDefaultSettings.GFITimeDelay.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                dblMaxValue = double.Parse(_setControlDefaultSettings.GFITimeDelay.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                                strFormat = _setControlDefaultSettings.GFITimeDelay.Format;

                                if (!double.TryParse(txtTimeDelay.Text, NumberStyles.Number, _cicCultureInfo, out dblTempValue))
                                {
                                    txtTimeDelay.Text = double.Parse(_setControlDefaultSettings.GFITimeDelay.Default, NumberStyles.Number, CultureInfo.InvariantCulture).ToString(strFormat, _cicCultureInfo);
                                }
                            }

                            // For example, with a Maximum of 2, typed text 2.004 rounds to 2.0 and
                            // counts as in range, while 2.006 rounds to 2.01 and is clamped to 2.
                            if (Math.Round(double.Parse(txtTimeDelay.Text, NumberStyles.Number, _cicCultureInfo), 2) > dblMaxValue)
                            {
                                txtTimeDelay.Text = dblMaxValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else if (Math.Round(double.Parse(txtTimeDelay.Text, NumberStyles.Number, _cicCultureInfo), 2) < dblMinValue)
                            {
                                txtTimeDelay.Text = dblMinValue.ToString(strFormat, _cicCultureInfo);

                                MarkDirty();
                            }
                            else
                            {
                                // An in-range delay is rewritten in the descriptor format and
                                // marks the form dirty.
                                txtTimeDelay.Text = double.Parse(txtTimeDelay.Text, NumberStyles.Number, _cicCultureInfo).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                            break;
                        // Any other TextBox wired to this handler raises an exception, which the
                        // catch below reports.
                        default:
                            throw new Exception("TextBox_LostFocus: Invalid TextBox Name");
                    }
                }
            }
            catch (Exception excException)
            {
                // Cast, parse and unknown-name exceptions all end here, reported with _sfkState
                // passed by reference and an empty message. Nothing is rethrown, so the box keeps
                // whatever text was assigned before the failure.
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, excException, "");
            }
        }
        #endregion
    }
}
