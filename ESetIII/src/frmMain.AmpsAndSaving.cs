/*
 * Runs the read-amps dialogs, the set-password dialog and the curve and settings bookkeeping for
 * the main window. The read-amps and password routines hide this window, show a modal child
 * window, then restore the window, the command flags and the controls. The routines share the
 * field _steState: the read-amps routines read it to set Calibration on the child window,
 * ResetCommand maps it back to a command flag, and several paths set it back to STATE_NONE.
 * SaveCurrentSettings picks a SettingsMode from the control type and the TCC toggle, and
 * SaveSettings copies the matching values into the staging _clsSettings object. UpdateForm
 * refreshes the curve list, optionally loads the defaults, and then sets the tooltips.
 */
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using ESetIII.Interfaces;
using System;
using System.Globalization;
using System.IO.Ports;
using System.Windows;
using System.Windows.Controls;
using VelriZa;
using VelriZa.ErrorHandling;
using VelriZa.State;
using SystemIO = System.IO;

namespace ESetIII
{
    public partial class frmMain : System.Windows.Window, IView
    {
        #region Private Methods 

        /// <summary>
        /// Issue a command to ReadAmps device
        /// </summary>
        private void ReadAmps()
        {
            // Every step below runs under one try, so a failure at any point goes to the catch,
            // and the finally resets _steState on both paths.
            try
            {
                // Disable the Read Amps Command
                _blnReadAmpsCanExecute = false;

                // Remove main form as an observer to the controller
                _Controller.RemovObserver(this);
                // A new amps window is built on each call and gets the shared state, resources and
                // controller by reference, so it talks to the device through the same controller
                // as this window.
                _frmAmps = new frmAmps(ref _sfkState, ref _clsResources, ref _Controller);
                _frmAmps.ControlType = _typCurrent;

                // The state is read before the finally clears it, so a call made while _steState
                // is STATE_CALIBRATION opens the amps window with Calibration set to true.
                if (_steState == STATE.STATE_CALIBRATION)
                {
                    _frmAmps.Calibration = true;
                }
                else
                {
                    _frmAmps.Calibration = false;
                }

                // While the dialog is open only the amps window is registered with the controller,
                // because the main window was removed just above.
                _Controller.AddObserver((IView)_frmAmps);
                this.Hide();
                // ShowDialog blocks until the amps window closes, so the lines after it run only
                // once the user has finished.
                _frmAmps.ShowDialog();
                // The observers are swapped back in the reverse order: the child window is removed
                // before the main window is added again.
                _Controller.RemovObserver((IView)_frmAmps);
                _Controller.AddObserver(this);
                this.Show();
                // Ready status, the command flag, the communicating flag and the controls are
                // restored here on the normal path; if an exception is thrown the catch restores
                // the window, the observer, the command flag and the controls.
                DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
                // Both flags and the controls are restored only after the dialog has closed, so
                // the user cannot start a second read while the first one is open.
                _blnReadAmpsCanExecute = true;
                _blnCommunicating = false;
                HandleControls(true);
            }
            catch (Exception ex)
            {
                // The error is first written to the event log and then passed to the shared error
                // handler, in the same order as in every other catch in this class.
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
                // The check guards the removal for the case where the failure came before _frmAmps
                // was assigned.
                if (_frmAmps != null)
                {
                    _Controller.RemovObserver((IView)_frmAmps);
                }
                _Controller.RemovObserver(this);
                _Controller.AddObserver(this);
                this.Show();
                _blnReadAmpsCanExecute = true;
                _blnCommunicating = false;
                HandleControls(true);
            }
            finally
            {
                // Runs on the normal path and on the failure path, so the next command always
                // starts from STATE_NONE.
                _steState = STATE.STATE_NONE;
            }
        }

        /// <summary>
        /// Issue a command to ReadAmpsWithGFI device
        /// </summary>
        private void ReadAmpsWithGFI()
        {
            // Follows the same sequence as ReadAmps, but uses the GFI variant of the amps window.
            // The observer calls pass the window without the IView cast that ReadAmps uses.
            try
            {
                // Disable the Read Amps Command
                _blnReadAmpsCanExecute = false;

                // Remove main form as an observer to the controller
                _Controller.RemovObserver(this);
                // A new instance is built on each call and shares the state, resources and
                // controller by reference.
                _frmAmpsWithGFI = new frmAmpsWithGFI(ref _sfkState, ref _clsResources, ref _Controller);
                _frmAmpsWithGFI.ControlType = _typCurrent;

                if (_steState == STATE.STATE_CALIBRATION)
                {
                    _frmAmpsWithGFI.Calibration = true;
                }
                else
                {
                    _frmAmpsWithGFI.Calibration = false;
                }

                // Only this child window observes the controller while its dialog is open.
                _Controller.AddObserver(_frmAmpsWithGFI);
                this.Hide();
                _frmAmpsWithGFI.ShowDialog();
                // This runs after ShowDialog returns, so the child window stops getting controller
                // notifications before the main window is registered again.
                _Controller.RemovObserver(_frmAmpsWithGFI);
                _Controller.AddObserver(this);
                this.Show();
                DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
                _blnReadAmpsCanExecute = true;
                _blnCommunicating = false;
                HandleControls(true);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
                // Skips the removal when the failure came before the child window was assigned.
                if (_frmAmpsWithGFI != null)
                {
                    _Controller.RemovObserver(_frmAmpsWithGFI);
                }
                // Removing and then adding gives the same end state whether or not the main window
                // had already been re-registered before the failure.
                _Controller.RemovObserver(this);
                _Controller.AddObserver(this);
                this.Show();
                _blnReadAmpsCanExecute = true;
                _blnCommunicating = false;
                HandleControls(true);
            }
            finally
            {
                // Clears the state on both paths, so a later ResetCommand or calibration check
                // does not see this read.
                _steState = STATE.STATE_NONE;
            }
        }

        /// <summary>
        /// Call this when an action fails
        /// </summary>
        private void ResetCommand()
        {
            // Re-enables the command that matches the current _steState after an action has
            // failed. It does not clear _steState itself.
            try
            {
                // Only the command flag that matches the state is set to true, and the other flags
                // keep their values.
                switch (_steState)
                {
                    case STATE.STATE_CALIBRATION:
                        _blnCalibrateCanExecute = true;
                        break;
                    case STATE.STATE_READ_AMPS:
                        _blnReadAmpsCanExecute = true;
                        break;
                    case STATE.STATE_READ_SETTINGS:
                        _blnAcquireSettingsCanExecute = true;
                        break;
                    case STATE.STATE_RESET_FAULT_COUNTER:
                        _blnResetFaultCounterCanExecute = true;
                        break;
                    case STATE.STATE_SETUP_PASSWORD:
                        _blnSetupPasswordCanExecute = true;
                        break;
                    case STATE.STATE_VIEW_FAULT_DATA:
                        _blnViewFaultDataCanExecute = true;
                        break;
                    case STATE.STATE_VIEW_FIRMWARE_VERSION:
                        _blnViewFirmwareVersionCanExecute = true;
                        break;
                    case STATE.STATE_UPLOAD_FIRMWARE:
                        _blnUploadFirmwareCanExecute = true;
                        break;
                    case STATE.STATE_WRITE_SETTINGS:
                        _blnUploadSettingsCanExecute = true;
                        break;
                    // These states have no command flag of their own, so they fall through to the
                    // Ready message and change no flag.
                    case STATE.STATE_CLOSING_APPLICATION:
                    case STATE.STATE_DISPLAY_ABOUT:
                    case STATE.STATE_OPEN_USER_SETTINGS:
                    case STATE.STATE_SAVE_USER_SETTINGS:
                    case STATE.STATE_SAVE_AS_USER_SETTINGS:
                    case STATE.STATE_SELECT_CURVES:
                        break;
                    // Any state that is not listed, STATE_NONE included, throws. The catch logs
                    // the exception, and the Ready message is then skipped.
                    default:
                        throw new Exception("HandleState: Invalid State");
                }

                // Reached only when the switch did not throw.
                DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Save the selected curve
        /// </summary>
        /// <param name="curve"></param>
        private void SaveCurve(clsBRARIMEXCurveBase curve)
        {
            // Saves the curve through the controller and refreshes the curve list only when the
            // controller reports success.
            try
            {
                // A non-empty string from FileCheck means the user must confirm the replacement
                // before anything is saved. An empty string saves without asking.
                if (_Controller.FileCheck(curve.Filename) != String.Empty)
                {
                    // Choosing No ends the method with nothing saved and no further message.
                    if (System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:ReplaceCurveConfirm"), _clsResources.FindResourceString("MessageBoxTitle:ConfirmReplace"), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes)
                    {
                        // SaveCurve returns a bool, and a false result shows the save-error box
                        // instead of refreshing the list.
                        if (_Controller.SaveCurve(curve))
                        {
                            FillCurves();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:ErrorSavingCurve"), _clsResources.FindResourceString("MessageBoxTitle:SaveError"), MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
                else
                {
                    // This branch is the same save-and-refresh step as above, without the
                    // confirmation.
                    if (_Controller.SaveCurve(curve))
                    {
                        FillCurves();
                    }
                    else
                    {
                        System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:ErrorSavingCurve"), _clsResources.FindResourceString("MessageBoxTitle:SaveError"), MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Save the settings in a clsSettings class 
        /// </summary>
        private void SaveCurrentSettings()
        {
            // Builds a settings snapshot from the form and stages it through SaveSettings, with
            // the mode chosen by the control type.
            clsSettings clsTmp = null;

            try
            {
                // BuildSettings runs before the switch, so it runs for every control type,
                // including types that then save nothing.
                clsTmp = BuildSettings();

                // The single-phase types and both MVI types stage every value. The three-phase V2
                // and V3 types stage only the half that is shown by the TCC toggle.
                switch (_typCurrent)
                {
                    case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                        SaveSettings(clsTmp, SettingsMode.ALL);
                        break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                        SaveSettings(clsTmp, SettingsMode.ALL);
                        break;
                    case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
                        SaveSettings(clsTmp, SettingsMode.ALL);
                        break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
                        // IsChecked is a nullable bool, so the comparison with true treats a null
                        // value as unchecked, and that selects the PHASE mode.
                        if (btnGroundTCC.IsChecked == true)
                        {
                            SaveSettings(clsTmp, SettingsMode.GROUND);
                        }
                        else
                        {
                            SaveSettings(clsTmp, SettingsMode.PHASE);
                        }
                        break;
                    // UNKNOWN and any other type fall here, and _clsSettings is left unchanged.
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Store the settings in a temporary location
        /// </summary>
        /// <param name="cls"></param>
        /// <param name="mode">Determines if Phase, Ground or All settings are to be saved</param>
        private void SaveSettings(clsSettings cls, SettingsMode mode)
        {
            // Copies values from cls into the long-lived _clsSettings field. Values outside the
            // chosen mode are kept, so a PHASE save followed by a GROUND save builds up both
            // halves in one object.
            try
            {
                // The staging object is created lazily on the first save and reused after that.
                if (_clsSettings == null)
                {
                    _clsSettings = new clsSettings();
                }

                // ControlType is copied in every mode.
                _clsSettings.ControlType = cls.ControlType;

                // ALL copies both the phase set and the ground (GFI) set. PHASE copies only the
                // phase set, and any other mode copies the GFI set plus ReverseFaultData.
                if (mode == SettingsMode.ALL)
                {

                    _clsSettings.MinimumTrip = cls.MinimumTrip;
                    _clsSettings.Adder = cls.Adder;
                    _clsSettings.Multiplier = cls.Multiplier;
                    _clsSettings.MinimumResponseTime = cls.MinimumResponseTime;
                    _clsSettings.InrushMinimumTripMultiplier = cls.InrushMinimumTripMultiplier;
                    _clsSettings.InrushActiveTime = cls.InrushActiveTime;
                    _clsSettings.InstantaneousTrip = cls.InstantaneousTrip;
                    _clsSettings.OCTimeDelay = cls.OCTimeDelay;
                    _clsSettings.Divisor = cls.Divisor;
                    _clsSettings.ReverseFaultData = cls.ReverseFaultData;
                    _clsSettings.Scaler = cls.Scaler;

                    _clsSettings.CurveName = cls.CurveName;
                    _clsSettings.CurveNumber = cls.CurveNumber;
                    _clsSettings.CurveType = cls.CurveType;

                    // A null curve name is replaced by a name worked out from the curve number for
                    // the phase curve. An empty string is not null, so it is kept as it is.
                    if (cls.CurveName == null)
                    {
                        _clsSettings.CurveName = DetermineCurveName(_clsSettings.CurveNumber, SettingsMode.PHASE);
                    }
                    else
                    {
                        _clsSettings.CurveName = cls.CurveName;
                    }

                    _clsSettings.UploadGroundCurve = cls.UploadGroundCurve;
                    _clsSettings.GFIMinimumTrip = cls.GFIMinimumTrip;
                    _clsSettings.GFIAdder = cls.GFIAdder;
                    _clsSettings.GFIMultiplier = cls.GFIMultiplier;
                    _clsSettings.GFIMinimumResponseTime = cls.GFIMinimumResponseTime;
                    _clsSettings.GFIInrushMinimumTripMultiplier = cls.GFIInrushMinimumTripMultiplier;
                    _clsSettings.GFIInrushActiveTime = cls.GFIInrushActiveTime;
                    _clsSettings.GFIInstantaneousTrip = cls.GFIInstantaneousTrip;
                    _clsSettings.GFITimeDelay = cls.GFITimeDelay;
                    _clsSettings.GFIDivisor = cls.GFIDivisor;
                    _clsSettings.GFIScaler = cls.GFIScaler;

                    _clsSettings.GFICurveName = cls.GFICurveName;
                    _clsSettings.GFICurveNumber = cls.GFICurveNumber;
                    _clsSettings.GFICurveType = cls.GFICurveType;

                    if (cls.GFICurveName == null)
                    {
                        _clsSettings.GFICurveName = DetermineCurveName(_clsSettings.GFICurveNumber, SettingsMode.GROUND);
                    }
                    else
                    {
                        _clsSettings.GFICurveName = cls.GFICurveName;
                    }
                }
                else if (mode == SettingsMode.PHASE)
                {
                    // Only the phase values change here, and every GFI value staged earlier stays
                    // as it was.
                    _clsSettings.MinimumTrip = cls.MinimumTrip;
                    _clsSettings.Adder = cls.Adder;
                    _clsSettings.Multiplier = cls.Multiplier;
                    _clsSettings.MinimumResponseTime = cls.MinimumResponseTime;
                    _clsSettings.InrushMinimumTripMultiplier = cls.InrushMinimumTripMultiplier;
                    _clsSettings.InrushActiveTime = cls.InrushActiveTime;
                    _clsSettings.InstantaneousTrip = cls.InstantaneousTrip;
                    _clsSettings.OCTimeDelay = cls.OCTimeDelay;
                    _clsSettings.Divisor = cls.Divisor;
                    _clsSettings.ReverseFaultData = cls.ReverseFaultData;
                    _clsSettings.Scaler = cls.Scaler;

                    _clsSettings.CurveName = cls.CurveName;
                    _clsSettings.CurveNumber = cls.CurveNumber;
                    _clsSettings.CurveType = cls.CurveType;

                    if (cls.CurveName == null)
                    {
                        _clsSettings.CurveName = DetermineCurveName(_clsSettings.CurveNumber, SettingsMode.PHASE);
                    }
                    else
                    {
                        _clsSettings.CurveName = cls.CurveName;
                    }
                }
                else
                {
                    // This is the GROUND path: it copies the GFI values and the ground-curve
                    // upload flag.
                    _clsSettings.UploadGroundCurve = cls.UploadGroundCurve;
                    _clsSettings.GFIMinimumTrip = cls.GFIMinimumTrip;
                    _clsSettings.GFIAdder = cls.GFIAdder;
                    _clsSettings.GFIMultiplier = cls.GFIMultiplier;
                    _clsSettings.GFIMinimumResponseTime = cls.GFIMinimumResponseTime;
                    _clsSettings.GFIInrushMinimumTripMultiplier = cls.GFIInrushMinimumTripMultiplier;
                    _clsSettings.GFIInrushActiveTime = cls.GFIInrushActiveTime;
                    _clsSettings.GFIInstantaneousTrip = cls.GFIInstantaneousTrip;
                    _clsSettings.GFITimeDelay = cls.GFITimeDelay;
                    _clsSettings.GFIDivisor = cls.GFIDivisor;
                    _clsSettings.GFIScaler = cls.GFIScaler;

                    _clsSettings.GFICurveName = cls.GFICurveName;
                    _clsSettings.GFICurveNumber = cls.GFICurveNumber;
                    _clsSettings.GFICurveType = cls.GFICurveType;

                    if (cls.GFICurveName == null)
                    {
                        _clsSettings.GFICurveName = DetermineCurveName(_clsSettings.GFICurveNumber, SettingsMode.GROUND);
                    }
                    else
                    {
                        _clsSettings.GFICurveName = cls.GFICurveName;
                    }

                    // ReverseFaultData is copied in all three modes, including the ground-only
                    // one.
                    _clsSettings.ReverseFaultData = cls.ReverseFaultData;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Select the data type curve in the combo box
        /// </summary>
        /// <param name="strCurveName">Name of the curve in the combobox to select</param>
        /// <param name="typ">Curve type</param>
        private void SelectCurve(string strCurveName, clsBRARIMEXCurveBase.CurveTypes typ)
        {
            // Selects the first combo-box item whose ToString() equals the name. The curve type
            // argument is not used in the match.
            int intLoop;

            try
            {
                // This is a linear scan that stops at the first match, so when two items share a
                // name the earlier one wins.
                for (intLoop = 0; intLoop < cboCurve.Items.Count; intLoop++)
                {
                    // The comparison is an exact, case-sensitive string match. When no item
                    // matches, the current selection is left as it is.
                    if (cboCurve.Items[intLoop].ToString() == strCurveName)
                    {
                        cboCurve.SelectedIndex = intLoop;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Mark the selected curve type radio button and setup the selected curve type
        /// </summary>
        /// <param name="typ"></param>
        private void SetSelectedCurveType(clsBRARIMEXCurveBase.CurveTypes typ)
        {
            // Maps the curve type onto a radio button and fires its handler by hand, so the form
            // reacts as if the user had clicked it.
            try
            {
                // UNKNOWN is treated as FUSE, so a device or file with an unrecognised curve type
                // still shows a selected type.
                if (typ == clsBRARIMEXCurveBase.CurveTypes.UNKNOWN)
                {
                    _typCurve = clsBRARIMEXCurveBase.CurveTypes.FUSE;
                }
                else
                {
                    _typCurve = typ;
                }

                // A type that matches none of the four branches is stored in _typCurve, but no
                // radio button is changed.
                if (_typCurve == clsBRARIMEXCurveBase.CurveTypes.FUSE)
                {
                    optFuse.IsChecked = true;
                    // The handler is called directly with null event arguments, because setting
                    // IsChecked in code is not relied on to run the same logic.
                    RadioButton_Checked(optFuse, null);

                    // We need to put the Min Trip data type back when we 
                    // Select Fuse, Relay or Custom
                    if ((_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI) || (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI))
                    {
                        // The old min-trip display data is disposed before it is replaced, and the
                        // new object is then bound to spMinTrip.
                        if (_clsMinTrip != null)
                        {
                            _clsMinTrip.Dispose();
                        }
                        // This re-fetch happens only for the two MVI control types. The other
                        // control types keep their current min-trip data.
                        _clsMinTrip = _Controller.GetDisplayData(DetermineMinTripDataType());
                        spMinTrip.DataContext = clsMinTrip;
                    }
                }
                else if (_typCurve == clsBRARIMEXCurveBase.CurveTypes.RELAY)
                {
                    optRelay.IsChecked = true;
                    RadioButton_Checked(optRelay, null);

                    // We need to put the Min Trip data type back when we 
                    // Select Fuse, Relay or Custom
                    if ((_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI) || (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI))
                    {
                        if (_clsMinTrip != null)
                        {
                            _clsMinTrip.Dispose();
                        }
                        _clsMinTrip = _Controller.GetDisplayData(DetermineMinTripDataType());
                        spMinTrip.DataContext = clsMinTrip;
                    }
                }
                else if (_typCurve == clsBRARIMEXCurveBase.CurveTypes.CUSTOM)
                {
                    optCustom.IsChecked = true;
                    RadioButton_Checked(optCustom, null);

                    // We need to put the Min Trip data type back when we 
                    // Select Fuse, Relay or Custom
                    if ((_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI) || (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI))
                    {
                        if (_clsMinTrip != null)
                        {
                            _clsMinTrip.Dispose();
                        }
                        _clsMinTrip = _Controller.GetDisplayData(DetermineMinTripDataType());
                        spMinTrip.DataContext = clsMinTrip;
                    }
                }
                else if (_typCurve == clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                {
                    // Selecting DISABLED does not refresh the min-trip data.
                    optDisabled.IsChecked = true;
                    RadioButton_Checked(optDisabled, null);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

        }

        /// <summary>
        /// Update the ToolTips based on the control type
        /// </summary>
        private void SetToolTips()
        {
            // Fills the tooltip text from _setControlDefaultSettings for the current control type
            // and, on three-phase units, for the phase or ground view.
            try
            {
                switch (_typCurrent)
                {
                    case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
                        txtMinTripToolTip.Text = _setControlDefaultSettings.MinTrip.ToolTip;
                        txtAdderToolTip.Text = _setControlDefaultSettings.Adder.ToolTip;
                        txtMultiplierToolTip.Text = _setControlDefaultSettings.Multiplier.ToolTip;
                        txtMinResponseTimeToolTip.Text = _setControlDefaultSettings.MinResponseTime.ToolTip;
                        txtInrushMinTripMultiplierToolTip.Text = _setControlDefaultSettings.InrushMinTripMultiplier.ToolTip;
                        txtInrushActiveTimeToolTip.Text = _setControlDefaultSettings.InrushActiveTime.ToolTip;
                        txtInstantaneousTripToolTip.Text = _setControlDefaultSettings.InstantTrip.ToolTip;
                        txtTimeDelayToolTip.Text = _setControlDefaultSettings.OCTimeDelay.ToolTip;
                        break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
                        // IsChecked must be exactly true for the phase tooltips. Unchecked or null
                        // shows the GFI tooltips and the ground-fault time-delay label.
                        if (btnPhaseTCC.IsChecked == true)
                        {
                            lblTimeDelayToolTip.Content = _clsResources.FindResourceString("Main:lblTimeDelay");
                            txtMinTripToolTip.Text = _setControlDefaultSettings.MinTrip.ToolTip;
                            txtAdderToolTip.Text = _setControlDefaultSettings.Adder.ToolTip;
                            txtMultiplierToolTip.Text = _setControlDefaultSettings.Multiplier.ToolTip;
                            txtMinResponseTimeToolTip.Text = _setControlDefaultSettings.MinResponseTime.ToolTip;
                            txtInrushMinTripMultiplierToolTip.Text = _setControlDefaultSettings.InrushMinTripMultiplier.ToolTip;
                            txtInrushActiveTimeToolTip.Text = _setControlDefaultSettings.InrushActiveTime.ToolTip;
                            txtInstantaneousTripToolTip.Text = _setControlDefaultSettings.InstantTrip.ToolTip;
                            txtTimeDelayToolTip.Text = _setControlDefaultSettings.OCTimeDelay.ToolTip;
                        }
                        else
                        {
                            lblTimeDelayToolTip.Content = _clsResources.FindResourceString("Main:lblGroundFaultTimeDelay");
                            txtMinTripToolTip.Text = _setControlDefaultSettings.GFIMinTrip.ToolTip;
                            txtAdderToolTip.Text = _setControlDefaultSettings.GFIAdder.ToolTip;
                            txtMultiplierToolTip.Text = _setControlDefaultSettings.GFIMultiplier.ToolTip;
                            txtMinResponseTimeToolTip.Text = _setControlDefaultSettings.GFIMinResponseTime.ToolTip;
                            txtInrushMinTripMultiplierToolTip.Text = _setControlDefaultSettings.GFIInrushMinTripMultiplier.ToolTip;
                            txtInrushActiveTimeToolTip.Text = _setControlDefaultSettings.GFIInrushActiveTime.ToolTip;
                            txtInstantaneousTripToolTip.Text = _setControlDefaultSettings.GFIInstantTrip.ToolTip;
                            txtTimeDelayToolTip.Text = _setControlDefaultSettings.GFITimeDelay.ToolTip;
                        }
                        break;
                    // The MVI types change no tooltip here.
                    case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                        break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
                        if (btnPhaseTCC.IsChecked == true)
                        {
                            lblTimeDelayToolTip.Content = _clsResources.FindResourceString("Main:lblTimeDelay");
                            txtMinTripToolTip.Text = _setControlDefaultSettings.MinTrip.ToolTip;
                            txtAdderToolTip.Text = _setControlDefaultSettings.Adder.ToolTip;
                            txtMultiplierToolTip.Text = _setControlDefaultSettings.Multiplier.ToolTip;
                            txtMinResponseTimeToolTip.Text = _setControlDefaultSettings.MinResponseTime.ToolTip;
                            txtInrushMinTripMultiplierToolTip.Text = _setControlDefaultSettings.InrushMinTripMultiplier.ToolTip;
                            txtInrushActiveTimeToolTip.Text = _setControlDefaultSettings.InrushActiveTime.ToolTip;
                            // On V3 the instantaneous-trip tooltip is a format string filled with
                            // the min-trip value typed in the form. Text that is not an integer
                            // throws FormatException, and the tooltips after this line keep their
                            // old values.
                            txtInstantaneousTripToolTip.Text = string.Format(_setControlDefaultSettings.InstantTrip.ToolTip, int.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, _cicCultureInfo));
                            txtTimeDelayToolTip.Text = _setControlDefaultSettings.OCTimeDelay.ToolTip;
                        }
                        else
                        {
                            lblTimeDelayToolTip.Content = _clsResources.FindResourceString("Main:lblGroundFaultTimeDelay");
                            txtMinTripToolTip.Text = _setControlDefaultSettings.GFIMinTrip.ToolTip;
                            txtAdderToolTip.Text = _setControlDefaultSettings.GFIAdder.ToolTip;
                            txtMultiplierToolTip.Text = _setControlDefaultSettings.GFIMultiplier.ToolTip;
                            txtMinResponseTimeToolTip.Text = _setControlDefaultSettings.GFIMinResponseTime.ToolTip;
                            txtInrushMinTripMultiplierToolTip.Text = _setControlDefaultSettings.GFIInrushMinTripMultiplier.ToolTip;
                            txtInrushActiveTimeToolTip.Text = _setControlDefaultSettings.GFIInrushActiveTime.ToolTip;
                            // The ground tooltip shows the larger of the typed min trip and
                            // GFIInstantTrip.Minimum. For example, with a minimum of 100, a min
                            // trip of 50 shows 100 and a min trip of 150 shows 150.
                            if (int.Parse(txtMinTrip.Text.Trim(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >=
                                int.Parse(_setControlDefaultSettings.GFIInstantTrip.Minimum, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture))
                            {
                                txtInstantaneousTripToolTip.Text = string.Format(_setControlDefaultSettings.GFIInstantTrip.ToolTip, int.Parse(txtMinTrip.Text.Trim(), NumberStyles.Number, _cicCultureInfo));
                            }
                            else
                            {
                                txtInstantaneousTripToolTip.Text = string.Format(_setControlDefaultSettings.GFIInstantTrip.ToolTip, int.Parse(_setControlDefaultSettings.GFIInstantTrip.Minimum, NumberStyles.Number, _cicCultureInfo));
                            }
                            txtTimeDelayToolTip.Text = _setControlDefaultSettings.GFITimeDelay.ToolTip;
                        }
                        break;
                    case clsBRARIMEXBase.ControlTypes.UNKNOWN:
                        // UNKNOWN and unlisted types throw. The catch logs the exception and
                        // leaves the tooltips as they were.
                        throw new Exception("SetToolTips: Unknown Control type");
                    default:
                        throw new Exception("SetToolTips: Invalid Control type");
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        /// <summary>
        /// Set the new password on the device
        /// </summary>
        private void SetupPassword(string strPassword)
        {
            // The logging instance is taken before the try, so it is also available to the log
            // calls made on the failure path.
            clsLogging logging = clsLogging.Instance(ref _sfkState);

            try
            {
                // The main form is hidden while the modal password dialog is open and shown again
                // after the dialog work finishes or fails.
                this.Hide();
                // The main window is hidden before this line, and a new password dialog is built
                // for each call.
                _frmSetPassword = new frmSetPassword(ref _sfkState, ref _clsResources);
                logging.LogMessage("frmMain - SetupPassword: SetNewPassword: Showing Set Password window ... ");
                // The current password is preloaded into the dialog, so the value read back after
                // the dialog closes can be compared with it to see whether the user changed it.
                _frmSetPassword.Password = strPassword;
                _frmSetPassword.ShowDialog();

                // DialogResult is a nullable bool, and only true counts as accepted. False or null
                // takes the cancel path.
                if (_frmSetPassword.DialogResult == true)
                {
                    logging.LogMessage("SetNewPassword: User closed Set Password window ... ");
                    // The new password is sent only when it differs from the old one. On the send
                    // path this method does not touch the state, the command flag or the controls.
                    if (_frmSetPassword.Password != strPassword)
                    {
                        logging.LogMessage("frmMain - SetupPassword: SetNewPassword: User changed password. Sending new password to control ... ");
                        _Controller.SetUnitPassword(_frmSetPassword.Password);
                    }
                    else
                    {
                        // An unchanged password shows an error box and resets the state, the flag
                        // and the controls, just like a cancel.
                        System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:PasswordNotChanged"), _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Error);
                        logging.LogMessage("frmMain - SetupPassword: SetNewPassword: User did not change password");
                        _steState = STATE.STATE_NONE;
                        DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
                        _blnSetupPasswordCanExecute = true;
                        _blnCommunicating = false;
                        HandleControls(true);
                    }
                }
                else
                {
                    // Cancel restores the Ready status and re-enables the password command.
                    logging.LogMessage("frmMain - SetupPassword: SetNewPassword: Set Password Cancelled");
                    _steState = STATE.STATE_NONE;
                    DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
                    _blnSetupPasswordCanExecute = true;
                    _blnCommunicating = false;
                    HandleControls(true);
                }

                // The window is shown again on every path that does not throw. The catch has its
                // own call to Show.
                this.Show();
            }
            catch (Exception ex)
            {
                // The failure path resets the same fields as the cancel path but does not display
                // the Ready message.
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
                _steState = STATE.STATE_NONE;
                _blnSetupPasswordCanExecute = true;
                _blnCommunicating = false;
                HandleControls(true);
                this.Show();
            }
        }

        /// <summary>
        /// Shortens a path for display by keeping its root, its first folder and its last two
        /// parts. There is no try block here, so a null path throws out of this method.
        /// </summary>
        private string ShortenPath(string strPath)
        {
            // Group 1 is a drive such as "C:" or a single backslash, group 2 is the first folder
            // with its slashes, the greedy .* takes the middle, and group 3 is the last folder and
            // the file.
            string pattern = @"^(\w+:|\\)(\\[^\\]+\\).*(\\[^\\]+\\[^\\]+)$";
            string replacement = @"$1$2...$3";
            String strTmp = string.Empty;

            // Paths of 60 characters or fewer are returned unchanged.
            if (strPath.Length > 60)
            {
                // A long path that does not match the pattern, such as one with fewer than three
                // folders after the root, is also returned unchanged.
                if (System.Text.RegularExpressions.Regex.IsMatch(strPath, pattern))
                {
                    // For example,
                    // "C:\Data\Projects\Customers\Region\Archive\Settings\Backup\curve.set" is 67
                    // characters and becomes "C:\Data\...\Backup\curve.set".
                    strTmp = System.Text.RegularExpressions.Regex.Replace(strPath, pattern, replacement);
                }
                else
                {
                    strTmp = strPath;
                }
            }
            else
            {
                strTmp = strPath;
            }

            return strTmp;
        }

        /// <summary>
        /// This can be used to update the form when the data is read 
        /// from the device or from a settings file
        /// </summary>
        /// <param name="blnUpdateDefaults"></param>
        private void UpdateForm(bool blnUpdateDefaults)
        {
            // Refreshes the form after settings are read from the device or from a file. The steps
            // run in a fixed order: curves, then the optional defaults, then the tooltips.
            try
            {
                // If FillCurves throws, the later steps are skipped, because all three steps share
                // this one catch.
                FillCurves();

                // Neeeds to be called after the FillCurves method call
                if (blnUpdateDefaults)
                {
                    LoadDefaultSettings();
                }
                // The tooltips are set last, so on V3 units they use whatever value txtMinTrip
                // holds once the earlier steps have finished.
                SetToolTips();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        #endregion
    }
}
