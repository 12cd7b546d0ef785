/*
 * Steps the numeric text of several setting fields up or down when one of the window's
 * ButtonSpinner controls is clicked, keeping each value inside limits from the current control's
 * default settings. For each spinner the handler picks either the phase setting or its GFI
 * counterpart in _setControlDefaultSettings, based on _typCurrent and btnPhaseTCC. It then parses
 * the step, minimum and maximum and writes the new value back through that setting's format string
 * and _cicCultureInfo, calling MarkDirty after each change. For THREE_PHASE_V3, min trip and
 * instantaneous trip are linked: min trip can push instantaneous trip up, and it sets the lowest
 * instantaneous trip, with SetToolTips re-run when either changes. Any exception is logged and
 * passed to the shared error handler instead of leaving the handler.
 */
using System;
using System.Globalization;
using System.IO.Compression;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using VelriZa.ErrorHandling;
using VelriZa.State;
using ESetIII.Interfaces;
using System.Windows.Media.Effects;
using System.Windows.Controls.Primitives;

using System.Windows.Forms;


namespace ESetIII
{
    /// <summary>
    /// Interaction logic for frmMain.xaml
    /// </summary>
    public partial class frmMain : Window, IView
    {
        #region EVENT PROCEDURES

        #region Control buttons events

        /// <summary>
        /// Shared Spin handler for every setting spinner; it dispatches on the sender's Name, so
        /// each spinner in the markup must carry one of the names in the switch below. The cast
        /// uses "as", so a sender that is not a ButtonSpinner gives null, and the exception from
        /// reading its Name ends in the catch block.
        /// </summary>
        protected void ButtonSpinner_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
        {
            // The int locals serve the integer settings (min trip, inrush min trip multiplier,
            // instantaneous trip) and the double locals serve the decimal ones; each case fills
            // only the set it needs.
            int intIncrement = 0;
            double dblIncrement = 0;
            int intMinimum = 0;
            int intMaximum = 0;
            double dblMinimum = 0;
            double dblMaximum = 0;
            // Filled with the chosen setting's Format and used for every ToString in the case, so
            // the displayed precision matches what that setting defines.
            string strFormat = string.Empty;

            // Every Int32.Parse and Double.Parse below throws on text that is not a number, such
            // as a blank box or typed letters. All such failures end in the catch block, and the
            // box keeps its old text.
            try
            {
                // The Name of the spinner that raised the event selects which text box and which
                // pair of settings the step applies to.
                string name = (sender as Xceed.Wpf.Toolkit.ButtonSpinner).Name;
                switch (name)
                {
                    // Min trip is an integer setting. When the type is THREE_PHASE_V3 it also
                    // limits the instantaneous trip value.
                    case "spnMinTrip":
                        // SINGLE_PHASE_V2 always uses the phase settings, and THREE_PHASE_V2 and
                        // THREE_PHASE_V3 use them only while btnPhaseTCC is checked. Any other
                        // type, or the button unchecked, falls to the GFI settings. IsChecked is a
                        // nullable bool, so "== true" treats a null state as unchecked. The same
                        // test opens every case below.
                        if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2
                                && btnPhaseTCC.IsChecked == true)
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3
                                && btnPhaseTCC.IsChecked == true))
                        {
                            // The setting definitions are strings parsed with the invariant
                            // culture, while the text box contents are parsed and formatted with
                            // _cicCultureInfo, the culture the user sees.
                            intIncrement = Int32.Parse(_setControlDefaultSettings.MinTrip.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMinimum = Int32.Parse(_setControlDefaultSettings.MinTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMaximum = Int32.Parse(_setControlDefaultSettings.MinTrip.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.MinTrip.Format;
                        }
                        else
                        {
                            // The GFI branch has the same shape as the phase branch, with
                            // GFIMinTrip supplying the step, range and format.
                            intIncrement = Int32.Parse(_setControlDefaultSettings.GFIMinTrip.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMinimum = Int32.Parse(_setControlDefaultSettings.GFIMinTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMaximum = Int32.Parse(_setControlDefaultSettings.GFIMinTrip.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.GFIMinTrip.Format;
                        }
                        
                        // Increase adds one step and applies it only if the result stays at or
                        // below the maximum. Example: text "50", step 5, maximum 100 gives "55".
                        // At 98 the sum 103 exceeds 100, so the text stays at 98 and is not
                        // clamped to 100.
                        if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                        {
                            // The current text is parsed again at each use instead of once, so
                            // each read reflects the box as it is at that moment.
                            if ((Int32.Parse(txtMinTrip.Text, NumberStyles.Number, _cicCultureInfo) + intIncrement) <= intMaximum)
                            {
                                txtMinTrip.Text = (Int32.Parse(txtMinTrip.Text, NumberStyles.Number, _cicCultureInfo) + intIncrement).ToString(strFormat, _cicCultureInfo);
                                // MarkDirty runs only when the text actually changed; a step
                                // refused at a limit leaves the dirty state alone.
                                MarkDirty();
                                // Only THREE_PHASE_V3 ties instantaneous trip to min trip; the
                                // other types let the two values move on their own.
                                if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                                {
                                    // The instantaneous trip box may hold the "Constant:Disabled"
                                    // resource string instead of a number. That is compared
                                    // without regard to case and skipped, because it cannot be
                                    // parsed or raised.
                                    if (txtInstantaneousTrip.Text.ToLower() != _clsResources.FindResourceString("Constant:Disabled").ToLower())
                                    {
                                        // When the raised min trip now exceeds the instantaneous
                                        // trip, the instantaneous trip is lifted to equal it.
                                        // Example: min trip 100 goes to 105 while instantaneous
                                        // trip is 100, so instantaneous trip becomes 105,
                                        // formatted with the InstantTrip format.
                                        if (Int32.Parse(txtInstantaneousTrip.Text.Trim(), System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) < Int32.Parse(txtMinTrip.Text.Trim(), System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture))
                                        {
                                            txtInstantaneousTrip.Text = Int32.Parse(txtMinTrip.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(_setControlDefaultSettings.InstantTrip.Format, _cicCultureInfo);
                                        }
                                    }
                                    // Tooltips are refreshed after every V3 min trip increase,
                                    // whether or not the instantaneous trip box was changed.
                                    SetToolTips();
                                }
                            }
                        }
                        else
                        {
                            // Decrease subtracts one step and applies it only if the result is
                            // still at or above the minimum. Example: 55, step 5, minimum 50 gives
                            // 50; from 50 the next step would give 45, so nothing changes.
                            if ((Int32.Parse(txtMinTrip.Text, NumberStyles.Number, CultureInfo.InvariantCulture) - intIncrement) >= intMinimum)
                            {
                                txtMinTrip.Text = (Int32.Parse(txtMinTrip.Text, NumberStyles.Number, _cicCultureInfo) - intIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                                // Lowering min trip cannot leave the instantaneous trip below it,
                                // so this path only refreshes the V3 tooltips and does not touch
                                // the instantaneous trip box.
                                if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                                {
                                    SetToolTips();
                                }
                            }
                        }
                        break;

                    // The adder is a decimal setting, so the double locals hold its step and
                    // range.
                    case "spnAdder":
                        if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2
                            && btnPhaseTCC.IsChecked == true)
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3
                            && btnPhaseTCC.IsChecked == true))
                        {
                            dblIncrement = Double.Parse(_setControlDefaultSettings.Adder.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMinimum = Double.Parse(_setControlDefaultSettings.Adder.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMaximum = Double.Parse(_setControlDefaultSettings.Adder.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.Adder.Format;
                        }
                        else
                        {
                            dblIncrement = Double.Parse(_setControlDefaultSettings.GFIAdder.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMinimum = Double.Parse(_setControlDefaultSettings.GFIAdder.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMaximum = Double.Parse(_setControlDefaultSettings.GFIAdder.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.GFIAdder.Format;
                        }

                        if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                        {
                            // The sum is rounded to two decimals before the range check so that
                            // binary floating-point error cannot refuse a step that lands exactly
                            // on the maximum. Example: 0.2 + 0.1 is 0.30000000000000004, which
                            // rounds to 0.3 and passes a maximum of 0.3.
                            if (Math.Round((Double.Parse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo) + dblIncrement), 2) <= dblMaximum)
                            {
                                // The value written is the unrounded sum; only strFormat decides
                                // how many decimals appear in the box.
                                txtAdder.Text = (Double.Parse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo) + dblIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        else
                        {
                            // Decrease uses the same two-decimal rounding against the minimum.
                            // Example: 0.3 minus 0.1 gives 0.19999999999999998, which rounds to
                            // 0.2 and passes a minimum of 0.2.
                            if (Math.Round((Double.Parse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo) - dblIncrement), 2) >= dblMinimum)
                            {
                                txtAdder.Text = (Double.Parse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo) - dblIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        break;

                    // The multiplier is a decimal setting whose range checks round to one decimal
                    // place, not two.
                    case "spnMultiplier":
                        if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2
                            && btnPhaseTCC.IsChecked == true)
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3
                            && btnPhaseTCC.IsChecked == true))
                        {
                            dblIncrement = Double.Parse(_setControlDefaultSettings.Multiplier.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMinimum = Double.Parse(_setControlDefaultSettings.Multiplier.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMaximum = Double.Parse(_setControlDefaultSettings.Multiplier.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.Multiplier.Format;
                        }
                        else
                        {
                            dblIncrement = Double.Parse(_setControlDefaultSettings.GFIMultiplier.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMinimum = Double.Parse(_setControlDefaultSettings.GFIMultiplier.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMaximum = Double.Parse(_setControlDefaultSettings.GFIMultiplier.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.GFIMultiplier.Format;
                        }

                        if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                        {
                            // Rounding to one decimal absorbs floating-point error at the limit.
                            // Example: 0.7 + 0.2 is 0.8999999999999999, which rounds to 0.9 and
                            // passes a maximum of 0.9.
                            if (Math.Round((Double.Parse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo) + dblIncrement), 1) <= dblMaximum)
                            {
                                txtMultiplier.Text = (Double.Parse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo) + dblIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        else
                        {
                            // Decrease applies the same one-decimal rounding before comparing with
                            // the minimum.
                            if (Math.Round((Double.Parse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo) - dblIncrement), 1) >= dblMinimum)
                            {
                                txtMultiplier.Text = (Double.Parse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo) - dblIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        break;

                    // Minimum response time is a decimal setting checked at two decimals, with the
                    // same increase and decrease pattern as the adder.
                    case "spnMinResponseTime":
                        if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2
                            && btnPhaseTCC.IsChecked == true)
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3
                            && btnPhaseTCC.IsChecked == true))
                        {
                            dblIncrement = Double.Parse(_setControlDefaultSettings.MinResponseTime.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMinimum = Double.Parse(_setControlDefaultSettings.MinResponseTime.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMaximum = Double.Parse(_setControlDefaultSettings.MinResponseTime.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.MinResponseTime.Format;
                        }
                        else
                        {
                            dblIncrement = Double.Parse(_setControlDefaultSettings.GFIMinResponseTime.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMinimum = Double.Parse(_setControlDefaultSettings.GFIMinResponseTime.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMaximum = Double.Parse(_setControlDefaultSettings.GFIMinResponseTime.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.GFIMinResponseTime.Format;
                        }

                        if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                        {
                            // Rounded to two decimals so an accumulated step that should equal the
                            // maximum is not refused by a tiny excess.
                            if (Math.Round((Double.Parse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo) + dblIncrement), 2) <= dblMaximum)
                            {
                                txtMinResponseTime.Text = (Double.Parse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo) + dblIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        else
                        {
                            // Decrease is checked against the minimum after the same two-decimal
                            // rounding.
                            if (Math.Round((Double.Parse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo) - dblIncrement), 2) >= dblMinimum)
                            {
                                txtMinResponseTime.Text = (Double.Parse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo) - dblIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        break;

                    // The inrush min trip multiplier is an integer setting, so no rounding is
                    // needed before the range check. Its text box is txtInrushMinTripMultiplier.
                    case "spnMinTripMultiplier":
                        if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2
                            && btnPhaseTCC.IsChecked == true)
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3
                            && btnPhaseTCC.IsChecked == true))
                        {
                            intIncrement = Int32.Parse(_setControlDefaultSettings.InrushMinTripMultiplier.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMinimum = Int32.Parse(_setControlDefaultSettings.InrushMinTripMultiplier.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMaximum = Int32.Parse(_setControlDefaultSettings.InrushMinTripMultiplier.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.InrushMinTripMultiplier.Format;
                        }
                        else
                        {
                            intIncrement = Int32.Parse(_setControlDefaultSettings.GFIInrushMinTripMultiplier.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMinimum = Int32.Parse(_setControlDefaultSettings.GFIInrushMinTripMultiplier.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMaximum = Int32.Parse(_setControlDefaultSettings.GFIInrushMinTripMultiplier.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.GFIInrushMinTripMultiplier.Format;
                        }

                        if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                        {
                            // Integer step up, refused if it would pass the maximum. Example: 4,
                            // step 1, maximum 5 gives 5; the next increase gives 6 and is refused.
                            if ((Int32.Parse(txtInrushMinTripMultiplier.Text, NumberStyles.Number, _cicCultureInfo) + intIncrement) <= intMaximum)
                            {
                                txtInrushMinTripMultiplier.Text = (Int32.Parse(txtInrushMinTripMultiplier.Text, NumberStyles.Number, _cicCultureInfo) + intIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        else
                        {
                            // Integer step down, refused if it would fall below the minimum.
                            if ((Int32.Parse(txtInrushMinTripMultiplier.Text, NumberStyles.Number, _cicCultureInfo) - intIncrement) >= intMinimum)
                            {
                                txtInrushMinTripMultiplier.Text = (Int32.Parse(txtInrushMinTripMultiplier.Text, NumberStyles.Number, _cicCultureInfo) - intIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        break;

                    // Inrush active time is a decimal setting checked at one decimal place.
                    case "spnInrushActiveTime":
                        if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2
                            && btnPhaseTCC.IsChecked == true)
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3
                            && btnPhaseTCC.IsChecked == true))
                        {
                            dblIncrement = Double.Parse(_setControlDefaultSettings.InrushActiveTime.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMinimum = Double.Parse(_setControlDefaultSettings.InrushActiveTime.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMaximum = Double.Parse(_setControlDefaultSettings.InrushActiveTime.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.InrushActiveTime.Format;
                        }
                        else
                        {
                            dblIncrement = Double.Parse(_setControlDefaultSettings.GFIInrushActiveTime.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMinimum = Double.Parse(_setControlDefaultSettings.GFIInrushActiveTime.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMaximum = Double.Parse(_setControlDefaultSettings.GFIInrushActiveTime.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.GFIInrushActiveTime.Format;
                        }

                        if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                        {
                            // One-decimal rounding keeps floating-point error from refusing a step
                            // that lands on the maximum.
                            if (Math.Round((Double.Parse(txtInrushActiveTime.Text, NumberStyles.Number, _cicCultureInfo) + dblIncrement), 1) <= dblMaximum)
                            {
                                txtInrushActiveTime.Text = (Double.Parse(txtInrushActiveTime.Text, NumberStyles.Number, _cicCultureInfo) + dblIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        else
                        {
                            // Decrease is checked against the minimum after the same one-decimal
                            // rounding.
                            if (Math.Round((Double.Parse(txtInrushActiveTime.Text, NumberStyles.Number, _cicCultureInfo) - dblIncrement), 1) >= dblMinimum)
                            {
                                txtInrushActiveTime.Text = (Double.Parse(txtInrushActiveTime.Text, NumberStyles.Number, _cicCultureInfo) - dblIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        break;

                    // Instantaneous trip is an integer setting that can also be in a disabled
                    // state, shown as the "Constant:Disabled" resource string. Stepping below the
                    // lowest value switches it to that state, and stepping up from that state
                    // returns it to the lowest value.
                    case "spnInstantaneousTrip":
                        if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2
                            && btnPhaseTCC.IsChecked == true)
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3
                            && btnPhaseTCC.IsChecked == true))
                        {
                            intIncrement = Int32.Parse(_setControlDefaultSettings.InstantTrip.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMinimum = Int32.Parse(_setControlDefaultSettings.InstantTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMaximum = Int32.Parse(_setControlDefaultSettings.InstantTrip.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            // The format is kept so the minimum can be compared against the box
                            // text in the same formatting when stepping down.
                            strFormat = _setControlDefaultSettings.InstantTrip.Format;

                            // For THREE_PHASE_V3 the lowest instantaneous trip is raised to the
                            // current min trip, but only when min trip is at or above the
                            // configured minimum. Example: configured minimum 10, min trip 50
                            // gives a floor of 50; with min trip 5 the floor stays 10.
                            if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                            {
                                if (Int32.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture) >= Int32.Parse(_setControlDefaultSettings.InstantTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture))
                                {
                                    intMinimum = Int32.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);
                                    // Tooltips are refreshed here because the lowest allowed
                                    // instantaneous trip now follows min trip.
                                    SetToolTips();
                                }
                            }
                        }
                        else
                        {
                            // The GFI branch uses GFIInstantTrip for the step, range and format,
                            // and applies the same V3 floor rule against GFIInstantTrip.Minimum.
                            intIncrement = Int32.Parse(_setControlDefaultSettings.GFIInstantTrip.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMinimum = Int32.Parse(_setControlDefaultSettings.GFIInstantTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            intMaximum = Int32.Parse(_setControlDefaultSettings.GFIInstantTrip.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.GFIInstantTrip.Format;

                            if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                            {
                                if (Int32.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture) >= Int32.Parse(_setControlDefaultSettings.GFIInstantTrip.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture))
                                {
                                    intMinimum = Int32.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture);
                                    SetToolTips();
                                }
                            }
                        }
                        
                        // Increase has two paths: leaving the disabled state, or an ordinary step
                        // up.
                        if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                        {
                            // From the disabled state, increase jumps straight to the current
                            // floor instead of adding a step. Example: with a V3 floor of 50 the
                            // box goes from the disabled text to "50".
                            if (txtInstantaneousTrip.Text.ToLower() == _clsResources.FindResourceString("Constant:Disabled").ToLower())
                            {
                                txtInstantaneousTrip.Text = intMinimum.ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                            else
                            {
                                // Ordinary integer step up, refused if it would pass the maximum.
                                if ((Int32.Parse(txtInstantaneousTrip.Text, NumberStyles.Number, _cicCultureInfo) + intIncrement) <= intMaximum)
                                {
                                    txtInstantaneousTrip.Text = (Int32.Parse(txtInstantaneousTrip.Text, NumberStyles.Number, _cicCultureInfo) + intIncrement).ToString(strFormat, _cicCultureInfo);
                                    MarkDirty();
                                }
                            }
                        }
                        else
                        {
                            // Decrease at exactly the floor switches the box to the disabled text.
                            // The test compares the box text with the floor formatted by
                            // strFormat, so the text must match that formatting exactly. Example:
                            // floor 50 and text "50" becomes disabled.
                            if (txtInstantaneousTrip.Text == intMinimum.ToString(strFormat))
                            {
                                txtInstantaneousTrip.Text = _clsResources.FindResourceString("Constant:Disabled");
                                MarkDirty();
                            }
                            else
                            {
                                // A box that is already disabled is left as it is on decrease,
                                // since there is no lower state.
                                if (txtInstantaneousTrip.Text.ToLower() != _clsResources.FindResourceString("Constant:Disabled").ToLower())
                                {
                                    // Ordinary step down toward the floor, allowed only while the
                                    // result stays at or above it. Example: floor 50, step 10,
                                    // text "60" gives "50", and the next decrease then switches to
                                    // the disabled text.
                                    if ((Int32.Parse(txtInstantaneousTrip.Text, NumberStyles.Number, _cicCultureInfo) - intIncrement) >= intMinimum)
                                    {
                                        txtInstantaneousTrip.Text = (Int32.Parse(txtInstantaneousTrip.Text, NumberStyles.Number, _cicCultureInfo) - intIncrement).ToString(strFormat, _cicCultureInfo);
                                        MarkDirty();
                                    }
                                }
                            }
                        }
                        break;

                    // Time delay uses OCTimeDelay for the phase settings and GFITimeDelay
                    // otherwise. It is a decimal setting checked at two decimals.
                    case "spnTimeDelay":
                        if (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2
                            && btnPhaseTCC.IsChecked == true)
                            || (_typCurrent == Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3
                            && btnPhaseTCC.IsChecked == true))
                        {
                            dblIncrement = Double.Parse(_setControlDefaultSettings.OCTimeDelay.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMinimum = Double.Parse(_setControlDefaultSettings.OCTimeDelay.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMaximum = Double.Parse(_setControlDefaultSettings.OCTimeDelay.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.OCTimeDelay.Format;
                        }
                        else
                        {
                            dblIncrement = Double.Parse(_setControlDefaultSettings.GFITimeDelay.Step, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMinimum = Double.Parse(_setControlDefaultSettings.GFITimeDelay.Minimum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            dblMaximum = Double.Parse(_setControlDefaultSettings.GFITimeDelay.Maximum, NumberStyles.Number, CultureInfo.InvariantCulture);
                            strFormat = _setControlDefaultSettings.GFITimeDelay.Format;
                        }

                        if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                        {
                            // Two-decimal rounding before the maximum check, for the same
                            // floating-point reason as the adder.
                            if (Math.Round((Double.Parse(txtTimeDelay.Text, NumberStyles.Number, _cicCultureInfo) + dblIncrement), 2) <= dblMaximum)
                            {
                                txtTimeDelay.Text = (Double.Parse(txtTimeDelay.Text, NumberStyles.Number, _cicCultureInfo) + dblIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        else
                        {
                            // Decrease is checked against the minimum after two-decimal rounding.
                            if (Math.Round((Double.Parse(txtTimeDelay.Text, NumberStyles.Number, _cicCultureInfo) - dblIncrement), 2) >= dblMinimum)
                            {
                                txtTimeDelay.Text = (Double.Parse(txtTimeDelay.Text, NumberStyles.Number, _cicCultureInfo) - dblIncrement).ToString(strFormat, _cicCultureInfo);
                                MarkDirty();
                            }
                        }
                        break;

                    default:
                        // A spinner whose Name is not handled above is reported through the same
                        // catch path as a parse failure, so it shows up in the log instead of
                        // doing nothing silently.
                        throw new Exception("ButtonSpinner_Spin: Invalid ButtonSpinner Name");
                }
            }
            catch (Exception ex)
            {
                // The error is written to the event log first and then handed to clsErrorHandling.
                // Both receive _sfkState by reference, so either call may update the shared state.
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }
        #endregion
        #endregion
    }
}
