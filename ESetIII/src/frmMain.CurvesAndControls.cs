/*
 * Fills the curve combo box and drives the main window's enable state and command handlers for
 * About, startup arguments, Calibrate, Close and curve editing. FillCurves asks the controller for
 * curves according to the connected control type and, on three-phase V2/V3 controls, the
 * phase/ground toggle. It keeps only the selected curves of the current curve type, always leaving
 * at least one entry so HandleCurveButtons can read the selection. HandleControls and
 * HandleCurveButtons work together on the shared _bln…CanExecute flags, with _blnCommunicating
 * blocking the curve buttons. Each handler logs and routes any exception through the shared error
 * handling instead of rethrowing it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic;
using System.Windows.Forms;
using System.Globalization;
using VelriZa.ErrorHandling;
using VelriZa.State;
using ESetIII.Interfaces;
using ESetIII.Classes.Curves;

namespace ESetIII
{
    /// <summary>
    ///
    ///     Code-behind guts of frmMain for the ESetIII Application.
    ///
    /// </summary>
    public partial class frmMain : System.Windows.Window, IView
    {
        #region CLASS PROCEDURES AND FUNCTIONS

        #region Curves

        /// <summary>
        ///     Populates the combo box with curve names
        /// </summary>
        private void FillCurves()
        {
            // The loading flag stays raised for the whole refill and is cleared in finally, so it
            // drops even when the control type is rejected.
            try
            {
                _blnCurvesLoading = true;
                // The list is emptied first, so a rejected control type below leaves the combo box
                // with no items.
                cboCurve.Items.Clear();

                switch (_typCurrent)
                {
                    // Single-phase and MVI controls take every curve (ALL) regardless of the
                    // phase/ground toggle.
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                    {
                        _aryCurves = _Controller.GetCurves(ESetIII.Classes.BaseClasses.clsControlSetting.SettingTypes.ALL);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                    {
                        _aryCurves = _Controller.GetCurves(ESetIII.Classes.BaseClasses.clsControlSetting.SettingTypes.ALL);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
                    {
                        _aryCurves = _Controller.GetCurves(ESetIII.Classes.BaseClasses.clsControlSetting.SettingTypes.ALL);
                        break;
                    }
                    // For three-phase V2, the phase/ground toggle picks the set: with btnPhaseTCC
                    // checked the controller returns PHASE curves, otherwise GROUND curves.
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
                    {
                        if (btnPhaseTCC.IsChecked == true)
                        {
                            _aryCurves = _Controller.GetCurves(ESetIII.Classes.BaseClasses.clsControlSetting.SettingTypes.PHASE);
                        }
                        else
                        {
                            _aryCurves = _Controller.GetCurves(ESetIII.Classes.BaseClasses.clsControlSetting.SettingTypes.GROUND);
                        }
                        break;
                    }
                    // Three-phase V3 uses the same phase/ground choice as V2.
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
                    {
                        if (btnPhaseTCC.IsChecked == true)
                        {
                            _aryCurves = _Controller.GetCurves(ESetIII.Classes.BaseClasses.clsControlSetting.SettingTypes.PHASE);
                        }
                        else
                        {
                            _aryCurves = _Controller.GetCurves(ESetIII.Classes.BaseClasses.clsControlSetting.SettingTypes.GROUND);
                        }
                        break;
                    }
                    // Both throws are caught by this method's own catch, so the caller sees only
                    // the logged and handled error.
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.UNKNOWN:
                    {
                        throw new Exception("FillCurves: Unknown Control type");
                    }
                    default:
                    {
                        throw new Exception("FillCurves: Invalid Control type");
                    }
                }

                // A null or empty curve list skips filtering and falls through to the fallback
                // entries below.
                if (_aryCurves != null && _aryCurves.Count > 0)
                {   // Populate MinTrip combo box with curves of the matching curve type
                    // No real curves are listed when the curve type is NONE or DISABLED.
                    if (_typCurve != ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.NONE &&
                        _typCurve != ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                    {
                        foreach (ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase objCurve in _aryCurves)
                        {
                            // Only curves of the current curve type that are also flagged Selected
                            // are listed; for example a CUSTOM type lists only selected custom
                            // curves by name.
                            if (objCurve.CurveType == _typCurve &&
                                objCurve.Selected == true)
                            {
                                cboCurve.Items.Add(objCurve.Name);
                            }
                        }
                    }
                }
                // A DISABLED type always shows the single disabled text, and otherwise an empty
                // list gets the None text, so the combo box is never left empty here.
                if (_typCurve == ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                {
                    // NOTE: It's OK to add the same 'DISABLED' text to each of the OC, GFI and Inrush curve types
                    cboCurve.Items.Add(_clsResources.FindResourceString("Constant:OverCurrentTripDisabled"));
                }
                else if (cboCurve.Items.Count <= 0)
                {
                    cboCurve.Items.Add(_clsResources.FindResourceString("Constant:None"));
                }

                cboCurve.Items.Refresh();
                // Index 0 is valid because of the fallback entries above; HandleCurveButtons
                // relies on a selected item and must run after this selection.
                cboCurve.SelectedIndex = 0;
                HandleCurveButtons();
            }
            catch (Exception e)
            {
                clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }
            finally
            {
                _blnCurvesLoading = false;
            }
        }
        #endregion
        #region Command handlers

        /// <summary>
        ///     Displays the About window
        /// </summary>
        /// <returns>
        ///     True if successful
        /// </returns>
        private bool HandleAbout()
        {
            // Stays false unless the dialog opens and closes without an exception.
            bool blnReturnCode = false;
            ESetIII.Classes.clsLogging objLogging = ESetIII.Classes.clsLogging.Instance(ref _sfkState);

            try
            {
                // The About state covers the time the modal dialog is open and is reset to
                // STATE_NONE in finally, even when showing the dialog fails.
                _steState = STATE.STATE_DISPLAY_ABOUT;
                objLogging.LogMessage("frmMain - HandleAbout: Handling About Command ... ");
                _frmAbout = new frmAbout(ref _sfkState);
                // ShowDialog blocks until the About window closes, so Dispose and clearing the
                // field run only afterwards.
                _frmAbout.ShowDialog();
                _frmAbout.Dispose();
                _frmAbout = null;
                blnReturnCode = true;
            }
            catch (Exception e)
            {
                clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }
            finally
            {
                _steState = STATE.STATE_NONE;
            }
            return (blnReturnCode);
        }

        /// <summary>
        ///     Handles command line arguments passed to the program during startup
        /// </summary>
        private void HandleArguments()
        {
            try
            {
                // The Calibration flag in the application-specific state decides whether both
                // calibrate menu items and the calibrate command are available.
                if (((ESetIII.Classes.clsApplicationSpecificState)_sfkState.ApplicationSpecific).Calibration)
                {
                    _blnCalibrateCanExecute = true;
                    // Collapsed in the else branch removes the items from layout rather than just
                    // hiding them; enable state follows visibility.
                    mniCom_Calibrate.Visibility = Visibility.Visible;
                    mniCom_Calibrate.IsEnabled = true;
                    mniCM_Com_Calibrate.Visibility = Visibility.Visible;
                    mniCM_Com_Calibrate.IsEnabled = true;
                }
                else
                {
                    _blnCalibrateCanExecute = false;
                    mniCom_Calibrate.Visibility = Visibility.Collapsed;
                    mniCom_Calibrate.IsEnabled = false;
                    mniCM_Com_Calibrate.Visibility = Visibility.Collapsed;
                    mniCM_Com_Calibrate.IsEnabled = false;
                }
            }
            catch (Exception e)
            {
                clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }
        }

        /// <summary>
        ///     Handles the Calibrate command
        /// </summary>
        /// <returns>
        ///     True if successful
        /// </returns>
        private bool HandleCalibrate()
        {
            bool blnReturnCode = false;
            ESetIII.Classes.clsLogging objLogging = ESetIII.Classes.clsLogging.Instance(ref _sfkState);

            try
            {
                // The state and communicating flag are set before HandleControls(false), so
                // HandleCurveButtons-based checks see the window as busy.
                _steState = STATE.STATE_CALIBRATION;
                _blnCommunicating = true;
                // This method leaves the controls disabled and _blnCommunicating set when it
                // returns.
                HandleControls(false);     // Disable application controls
                objLogging.LogMessage("frmMain - HandleCalibrate: Handling Calibrate Command ... ");

                // Only the auto-detect request is issued here; a true return means the request was
                // made without an exception.
                _Controller.AutoDetectControlType();

               blnReturnCode = true;
            }
            catch (Exception e)
            {
                clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }
            return (blnReturnCode);
        }

        /// <summary>
        ///     Handles the Close command
        /// </summary>
        /// <returns>
        ///     True if successful
        /// </returns>
        private bool HandleClose()
        {
            bool blnReturnCode = false;
            ESetIII.Classes.clsLogging objLogging = ESetIII.Classes.clsLogging.Instance(ref _sfkState);

            try
            {
                // The exit status is set before Close() so it is already EXIT while the window is
                // closing.
                _steState = STATE.STATE_CLOSING_APPLICATION;
                objLogging.LogMessage("frmMain - HandleClose: Handling Close Command ... ");
                _stsStatus = STATUS.EXIT;
                this.Close();
                blnReturnCode = true;
            }
            catch (Exception e)
            {
                clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }
            return (blnReturnCode);
        }

        /// <summary>
        ///     Enable|Disables the application controls
        /// </summary>
        /// <param name="blnEnabled">
        ///     True to enable the controls
        ///     False to disable
        /// </param>
        private void HandleControls(bool blnEnabled)
        {
            try
            {
                // Enabling recalculates the curve buttons from the current curve type and
                // selection, while disabling forces both to false without consulting them.
                if (blnEnabled == true)
                {
                    HandleCurveButtons();
                }
                else
                {
                    _blnNewCurveCanExecute = false;
                    _blnEditCurveCanExecute = false;
                }

                // These command flags follow the argument directly, so the port, acquire, upload
                // and close commands are blocked together while disabled.
                _blnPortSettingsCanExecute = blnEnabled;
                _blnAcquireSettingsCanExecute = blnEnabled;
                _blnUploadSettingsCanExecute = blnEnabled;
                _blnCloseCanExecute = blnEnabled;
                // Menus, spinners, combo boxes, check box, option buttons, text boxes and the
                // phase/ground toggles all share the same enabled value.
                btnControlTypes.IsEnabled = blnEnabled;

                mniFile.IsEnabled = blnEnabled;
                mniView.IsEnabled = blnEnabled;
                mniCommunications.IsEnabled = blnEnabled;
                mniHelp.IsEnabled = blnEnabled;

                spnMinTrip.IsEnabled = blnEnabled;
                spnAdder.IsEnabled = blnEnabled;
                spnMultiplier.IsEnabled = blnEnabled;
                spnMinResponseTime.IsEnabled = blnEnabled;
                spnMinTripMultiplier.IsEnabled = blnEnabled;
                spnInrushActiveTime.IsEnabled = blnEnabled;
                spnInstantaneousTrip.IsEnabled = blnEnabled;
                spnTimeDelay.IsEnabled = blnEnabled;

                cboCurve.IsEnabled = blnEnabled;
                cboGFIPercentMinTrip.IsEnabled = blnEnabled;
                cboGFITimeDelay.IsEnabled = blnEnabled;
                cboInrushActiveTime.IsEnabled = blnEnabled;
                cboInrushMinTripMultiplier.IsEnabled = blnEnabled;
                cboMinTrip.IsEnabled = blnEnabled;
                cboOCTimeDelay.IsEnabled = blnEnabled;

                chkBlockGroundCurve.IsEnabled= blnEnabled;
                chkBlockGroundCurve.IsEnabled = blnEnabled;

                optFuse.IsEnabled = blnEnabled;
                optRelay.IsEnabled = blnEnabled;
                optDisabled.IsEnabled = blnEnabled;
                optCustom.IsEnabled = blnEnabled;

                txtMinTrip.IsEnabled = blnEnabled;
                txtInrushMinTripMultiplier.IsEnabled = blnEnabled;
                txtInstantaneousTrip.IsEnabled = blnEnabled;
                txtAdder.IsEnabled = blnEnabled;
                txtMultiplier.IsEnabled = blnEnabled;
                txtMinResponseTime.IsEnabled = blnEnabled;
                txtInrushActiveTime.IsEnabled = blnEnabled;
                txtTimeDelay.IsEnabled = blnEnabled;

                btnPhaseTCC.IsEnabled = blnEnabled;
                btnGroundTCC.IsEnabled = blnEnabled;
            }
            catch (Exception e)
            {
                clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }
        }

          /// <summary>
        /// Handles the enabling/disabling of the EDIT/NEW curve buttons
        /// </summary>
        private void HandleCurveButtons()
        {
            try
            {
                // New and Edit stay off when the curve type is DISABLED, when ground mode has the
                // ground curve blocked, or while communicating.
                if (_typCurve != ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.DISABLED &&
                    !(_smdCurrentMode == SettingsMode.GROUND &&
                      chkBlockGroundCurve.IsChecked == true) &&
                    !_blnCommunicating)
                {
                    // A CUSTOM type always allows New; Edit needs a real curve selected rather
                    // than the None entry.
                    if (_typCurve == ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.CUSTOM)
                    {
                        _blnNewCurveCanExecute = true;
                        // SelectedItem must not be null here; a null selection throws and is
                        // caught below, leaving the flags as they were.
                        if (cboCurve.SelectedItem.ToString() == _clsResources.FindResourceString("Constant:None"))
                        {
                            _blnEditCurveCanExecute = false;
                        }
                        else
                        {
                            _blnEditCurveCanExecute = true;
                        }
                    }
                    else
                    {
                        // Non-custom curve types never allow New.
                        _blnNewCurveCanExecute = false;
                        // Inside this branch the outer test has already excluded a blocked ground
                        // curve and communication, so in practice the None check alone decides
                        // Edit.
                        if ((_smdCurrentMode == SettingsMode.GROUND &&
                             chkBlockGroundCurve.IsChecked == true) ||
                            (cboCurve.SelectedItem.ToString() == _clsResources.FindResourceString("Constant:None")) ||
                            _blnCommunicating)
                        {
                            _blnEditCurveCanExecute = false;
                        }
                        else
                        {
                            _blnEditCurveCanExecute = true;
                        }
                    }
                }
                else
                {
                    _blnNewCurveCanExecute = false;
                    _blnEditCurveCanExecute = false;
                }
            }
            catch (Exception e)
            {
                clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }
        }

        /// <summary>
        ///     Handles the EditCurve command
        /// </summary>
        /// <returns>
        ///     True if successful
        /// </returns>
        private bool HandleEditCurve()
        {
            bool blnReturnCode = false;
            ESetIII.Classes.clsLogging objLogging = ESetIII.Classes.clsLogging.Instance(ref _sfkState);

            try
            {
                // The main window is hidden for the whole edit and shown again both on success and
                // in the catch block.
                this.Hide();                // Hide related UI

                // Pending settings are pushed to the controller before the edit form is built with
                // it.
                SaveCurrentSettings();      // Save changes made to Settings to the controller object
                _frmEditCurve = new frmEditCurve(ref _sfkState, ref _clsResources, _Controller, frmEditCurve.Type.EDIT, DetermineEditCurveFormStyle());
                _frmEditCurve.Owner = this; // NOTE: C# way of setting Owner property
                // IsChecked.Value throws if the ground toggle is in its indeterminate (null)
                // state.
                _frmEditCurve.IsGround = btnGroundTCC.IsChecked.Value;
                // The first curve whose name matches the selected combo text and whose type
                // matches the selected type is handed to the form; every matching path breaks out,
                // and with no match the form's Curve is left unset.
                foreach (ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase objCurve in _aryCurves)
                {
                    if (objCurve.Name == cboCurve.SelectedItem.ToString() && objCurve.CurveType == DetermineSelectedCurveType())
                    {
                        objLogging.LogMessage("frmMain - HandleEditCurve: Editing curve " + objCurve.Name + " ... ");
                        _frmEditCurve.Curve = new ESetIII.Classes.Curves.clsBRARIMEXCustomCurve(objCurve); // New = Copy
                        // Handle MVI control type
                        if ((_typCurrent == ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI ||
                            _typCurrent == ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI) &&
                            optCustom.IsChecked == false)
                        {
                            // The min trip is the combo text up to the first space, e.g. "140 A"
                            // gives "140"; text with no space makes IndexOf return -1 and
                            // Substring throws, which the catch handles.
                            _frmEditCurve.MinTrip = cboMinTrip.Text.Substring(0, cboMinTrip.Text.IndexOf(" "));
                            break;
                        }
                            // Handle V2/V3 control types
                        else if (_typCurrent == ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
                                 _typCurrent == ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 ||
                                 _typCurrent == ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                        {
                            // Field values are parsed with _cicCultureInfo and re-formatted with
                            // the current thread culture; text that does not parse throws and is
                            // caught.
                            _frmEditCurve.Adder = double.Parse(txtAdder.Text, NumberStyles.Number, _cicCultureInfo).ToString();
                            _frmEditCurve.Multiplier = double.Parse(txtMultiplier.Text, NumberStyles.Number, _cicCultureInfo).ToString();
                            _frmEditCurve.MinResponseTime = double.Parse(txtMinResponseTime.Text, NumberStyles.Number, _cicCultureInfo).ToString();
                            // MinTrip is parsed as an integer with NumberStyles.Number, so a value
                            // such as "12.0" is accepted while "12.5" throws.
                            _frmEditCurve.MinTrip = int.Parse(txtMinTrip.Text, NumberStyles.Number, _cicCultureInfo).ToString();
                            break;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                // ShowDialog blocks until the edit form closes; only a DialogResult of true counts
                // as accepted.
                _frmEditCurve.ShowDialog();
                if (_frmEditCurve.DialogResult == true)
                {
                    // An accepted edit is saved, the custom option is checked, and the edited
                    // curve is reselected by name as CUSTOM, so the combo shows the saved curve.
                    SaveCurve(_frmEditCurve.Curve); // Save Curve back to Hardware
                    objLogging.LogMessage("frmMain - HandleEditCurve: Curve data changes saved");
                    optCustom.IsChecked = true;
                    SelectCurve(_frmEditCurve.Curve.Name, ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.CUSTOM);
                    // Marks the settings as changed after the accepted edit.
                    MarkDirty();
                }
                else
                {
                    objLogging.LogMessage("frmMain - HandleEditCurve: Curve data changes discarded");
                }

                // Free EditCurve module
                _frmEditCurve = null;

                // Success is reported whether the edit was accepted or discarded.
                this.Show();
                blnReturnCode = true;
            }
            catch (Exception e)
            {
                // The window is shown again first so an exception during the edit does not leave
                // the main window hidden.
                this.Show();
                clsEventLog.WriteError(ref _sfkState, e, string.Empty);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, e);
            }
            return (blnReturnCode);
        }
        #endregion

        #endregion
    }
}
