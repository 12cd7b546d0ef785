/*
 * Runs the settings, firmware, fault-data and file commands of the main window, and tracks which
 * command is in progress. The device commands share one start sequence: record the command in
 * _steState, set _blnCommunicating, call HandleControls(false), then ask _Controller to
 * auto-detect the control type. HandleState later branches on that recorded state to take the
 * command's next device step. HandleUnknowControlType either continues a firmware upload or ends
 * the command when the type cannot be told. The file commands copy values between the form,
 * _clsSettings and the controller, and keep the window title and dirty flag in step with the file.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Resources;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;

using ESetIII.Interfaces;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using ESetIII.Classes.Exceptions;

using VelriZa.ErrorHandling;

using System.IO.Ports;
using Microsoft.Win32;
using System.Configuration;
using C1.WPF.FlexGrid;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace ESetIII
{
    /// <summary>
    /// Interaction logic for frmMain.xaml
    /// </summary>
    public partial class frmMain : Window, IView
    {
        /// <summary>
        /// Starts a settings read with the shared start sequence. Returns true once detection has
        /// been requested, and false if any step throws. The device step itself happens in the
        /// STATE_READ_SETTINGS case of HandleState.
        /// </summary>
        private bool HandleReadSettings()
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                // Set before detection starts, because HandleState and HandleUnknowControlType
                // both choose their branch from this value.
                _steState = STATE.STATE_READ_SETTINGS;
                _blnCommunicating = true;
                // Matches the HandleControls(true) that HandleUnknowControlType calls, together
                // with clearing _blnCommunicating, when it ends a command.
                HandleControls(false);

                oLogging.LogMessage("frmMain - HandleReadSettings: Handling Read Settings ... ");
                _Controller.AutoDetectControlType();

                oReturn = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return oReturn;
        }

        /// <summary>
        /// Starts a reset of the fault counter with the shared start sequence. In HandleState the
        /// reset goes on by clearing _blnResetFaultCounterCanExecute and asking the controller for
        /// the unit password.
        /// </summary>
        private bool HandleResetFaultCounter()
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                _steState = STATE.STATE_RESET_FAULT_COUNTER;
                _blnCommunicating = true;
                HandleControls(false);

                oLogging.LogMessage("frmMain - HandleResetFaultCounter: Handling Reset Fault Counter Command ... ");
                _Controller.AutoDetectControlType();

                oReturn = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return oReturn;
        }

        /// <summary>
        /// Writes the form's settings to the file already in use. If no .st3 file is known yet, it
        /// hands the whole job to HandleSaveAs and returns that method's result.
        /// </summary>
        private bool HandleSave()
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);
            clsSettings oUserSettings = null;

            try
            {
                _steState = STATE.STATE_SAVE_USER_SETTINGS;
                oLogging.LogMessage("frmMain - HandleSave: Handling Save Command ... ");

                // False when nothing has been opened, nothing has been saved, or a factory file
                // was opened. In each case there is no path to write to, so the user has to choose
                // one.
                if (_blnSettingsLoaded == false)
                    oReturn = HandleSaveAs();
                else
                {
                    oUserSettings = BuildSettings();

                    // On THREE_PHASE_V2 and V3 the form edits either the phase side or the ground
                    // side at a time, as _smdCurrentMode says, so only that side is copied. All
                    // other types copy ALL.
                    if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 || _typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                    {
                        if (_smdCurrentMode == SettingsMode.PHASE)
                            SaveSettings(oUserSettings, SettingsMode.PHASE);
                        else
                            SaveSettings(oUserSettings, SettingsMode.GROUND);
                    }
                    else
                        SaveSettings(oUserSettings, SettingsMode.ALL);

                    // The field _clsSettings is passed here, not oUserSettings. The values built
                    // above reach the controller only through the SaveSettings call.
                    _Controller.SaveUserSettings(_clsSettings);
                    ClearDirty();

                    _blnSettingsLoaded = true;
                    // Rewriting the title also drops the " *" that MarkDirty appends. For example,
                    // "ESetIII - plant.st3 *" becomes "ESetIII - plant.st3".
                    Title = "ESetIII - " + ShortenPath(_Controller.GetUserSettingFile());

                    oReturn = true;
                    oLogging.LogMessage("frmMain - HandleSave: Settings saved to " + _Controller.GetUserSettingFile());
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
            finally
            {
                // Resets the state whether the save worked, threw, or was passed on to
                // HandleSaveAs, which resets it as well.
                _steState = STATE.STATE_NONE;
            }

            return oReturn;
        }

        /// <summary>
        /// Asks for a target file, remembers its folder, then saves the same way as HandleSave but
        /// to the chosen file. Cancelling the dialog is logged, and the method still returns true.
        /// </summary>
        private bool HandleSaveAs()
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);
            clsSettings oUserSettings = null;
            SaveFileDialog dlgSaveUserSettings = null;
            string strSettingsPath = string.Empty;

            try
            {
                _steState = STATE.STATE_SAVE_AS_USER_SETTINGS;
                oLogging.LogMessage("frmMain - HandleSaveAs: Handling Save As Command ... ");

                dlgSaveUserSettings = new SaveFileDialog();

                // The dialog opens in the folder used for the last save. Only when none has been
                // stored does it fall back to the settingsDirectory entry in the application
                // config.
                if (!string.IsNullOrEmpty(Properties.Settings.Default.LastSavePath))
                    strSettingsPath = Properties.Settings.Default.LastSavePath;
                else
                {
                    strSettingsPath = ConfigurationManager.AppSettings["settingsDirectory"];

                    // When the path contains "~", its first character is dropped and the rest is
                    // appended to the common documents folder. For example, "~\ESetIII\Settings"
                    // becomes the CommonDocuments path followed by "\ESetIII\Settings".
                    if (strSettingsPath.Contains("~"))
                        strSettingsPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + strSettingsPath.Substring(1, strSettingsPath.Length - 1);
                }

                dlgSaveUserSettings.Title = "Save settings to file";
                dlgSaveUserSettings.DefaultExt = ".st3";
                dlgSaveUserSettings.Filter = "ESetIII settings (.st3)|*.st3";
                dlgSaveUserSettings.InitialDirectory = strSettingsPath;

                // ShowDialog returns a nullable bool, so only an explicit true counts as
                // confirmed.
                if (dlgSaveUserSettings.ShowDialog() == true)
                {
                    // Stores the chosen folder in the user settings and saves them at once, so the
                    // next Save As starts there even after a restart.
                    Properties.Settings.Default.LastSavePath = Path.GetDirectoryName(dlgSaveUserSettings.FileName);
                    Properties.Settings.Default.Save();

                    oUserSettings = BuildSettings();

                    if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 || _typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                    {
                        if (_smdCurrentMode == SettingsMode.PHASE)
                            SaveSettings(oUserSettings, SettingsMode.PHASE);
                        else
                            SaveSettings(oUserSettings, SettingsMode.GROUND);
                    }
                    else
                        SaveSettings(oUserSettings, SettingsMode.ALL);

                    // The chosen file name is passed in. The title and log lines below are built
                    // from GetUserSettingFile after this call.
                    _Controller.SaveUserSettings(_clsSettings, dlgSaveUserSettings.FileName);
                    ClearDirty();

                    // From now on HandleSave writes straight to this file instead of opening the
                    // dialog again.
                    _blnSettingsLoaded = true;
                    Title = "ESetIII - " + ShortenPath(_Controller.GetUserSettingFile());
                    ClearDirty();

                    oReturn = true;
                    oLogging.LogMessage("frmMain - HandleSaveAs: Settings saved to " + _Controller.GetUserSettingFile());
                }
                else
                    oLogging.LogMessage("frmMain - HandleSaveAs: Settings save cancelled");

                // Reached on both confirm and cancel, so only an exception makes this method
                // return false.
                oReturn = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
            finally
            {
                // Drops the dialog reference whether the save completed or not.
                dlgSaveUserSettings = null;
                _steState = STATE.STATE_NONE;
            }

            return oReturn;
        }

        /// <summary>
        /// Hides the main window while a modal curve-selection window is shown. That window gets
        /// the control type, the setting type and the current curves. The main window is shown
        /// again afterwards.
        /// </summary>
        private bool HandleSelectCurves()
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                _steState = STATE.STATE_SELECT_CURVES;
                oLogging.LogMessage("frmMain - HandleSelectCurves: Displaying select curves window ... ");

                Hide();
                // The current _aryCurves is passed in as the starting selection, and Owner ties
                // the dialog to this window.
                _frmCurveSelect = new frmCurveSelect(ref _sfkState, _Controller, ref _clsResources, _typCurrent, DetermineSettingType(), _aryCurves);
                _frmCurveSelect.Owner = this;
                _frmCurveSelect.ShowDialog();
                // DialogResult is a nullable bool, so closing the window without confirming counts
                // the same as cancelling.
                if (_frmCurveSelect.DialogResult == true)
                {
                    // Only a confirmed dialog replaces _aryCurves. On cancel the previous
                    // selection stays as it was.
                    _aryCurves = _frmCurveSelect.SelectedCurves;
                    _Controller.SaveSelectedCurves(_aryCurves);
                    oLogging.LogMessage("frmMain - HandleSelectCurves: Save selected curves complete");
                    // FillCurves runs after the controller has saved the selection, so the form is
                    // refilled from the curves that were stored.
                    FillCurves();
                }
                else
                    oLogging.LogMessage("frmMain - HandleSelectCurves: Save selected curves cancelled");

                _frmCurveSelect = null;
                // If the dialog or the save throws, the catch shows the main window again.
                Show();

                oReturn = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
                Show();
            }
            finally
            {
                _steState = STATE.STATE_NONE;
            }

            return oReturn;
        }

        /// <summary>
        /// Starts password setup with the shared start sequence. It also puts up a status message
        /// that the control type is being checked.
        /// </summary>
        private bool HandleSetupPassword()
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                _steState = STATE.STATE_SETUP_PASSWORD;
                _blnCommunicating = true;
                HandleControls(false);

                DisplayStatusMessage(_clsResources.FindResourceString("Communications:CheckingControlTypeStatus"));
                oLogging.LogMessage("frmMain - HandleSetupPassword: Handling Setup Password Command ... ");
                _Controller.AutoDetectControlType();

                oReturn = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return oReturn;
        }

        /// <summary>
        /// Takes the next step of the command recorded in _steState. Most device cases first check
        /// GetUnitStatus and show the invalid-settings status and error instead of acting. Several
        /// cases also clear a CanExecute flag before acting, so a repeat call in the same state
        /// does nothing. States that need no device step are listed and ignored.
        /// </summary>
        private void HandleState()
        {
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                switch (_steState)
                {
                    case STATE.STATE_CALIBRATION:
                    case STATE.STATE_READ_AMPS:
                        // Calibration and amp reading share this case, so both take the same
                        // status check and the same read path.
                        if (_Controller.GetUnitStatus() == clsBRARIMEXBase.UNIT_STATUS.INVALID_SETTINGS)
                        {
                            DisplayStatusMessage(_clsResources.FindResourceString("Communications:InvalidSettingsStatus"));
                            DisplayError(_clsResources.FindResourceString("Communications:InvalidSettings"));
                        }
                        else
                        {
                            // Unlike the other guarded cases, this flag is only read here, never
                            // cleared, so repeated calls keep reading.
                            if (_blnReadAmpsCanExecute == false)
                                break;

                            // THREE_PHASE_V3 uses ReadAmpsWithGFI; every other type uses ReadAmps.
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                                ReadAmpsWithGFI();
                            else
                                ReadAmps();
                        }
                        break;
                    case STATE.STATE_READ_SETTINGS:
                        if (_Controller.GetUnitStatus() == clsBRARIMEXBase.UNIT_STATUS.INVALID_SETTINGS)
                        {
                            DisplayStatusMessage(_clsResources.FindResourceString("Communications:InvalidSettingsStatus"));
                            DisplayError(_clsResources.FindResourceString("Communications:InvalidSettings"));
                        }
                        else
                        {
                            // With a valid status, the read-settings command goes on by asking the
                            // controller for calibration settings.
                            _Controller.AquireCalibrationSettings();
                        }
                        break;
                    case STATE.STATE_RESET_FAULT_COUNTER:
                        if (_Controller.GetUnitStatus() == clsBRARIMEXBase.UNIT_STATUS.INVALID_SETTINGS)
                        {
                            DisplayStatusMessage(_clsResources.FindResourceString("Communications:InvalidSettingsStatus"));
                            DisplayError(_clsResources.FindResourceString("Communications:InvalidSettings"));
                        }
                        else
                        {
                            if (_blnResetFaultCounterCanExecute == false)
                                break;

                            // Cleared before the request, so a second HandleState call in this
                            // state does not ask for the password again.
                            _blnResetFaultCounterCanExecute = false;

                            _Controller.GetUnitPassword();
                        }
                        break;
                    case STATE.STATE_SETUP_PASSWORD:
                        if (_Controller.GetUnitStatus() == clsBRARIMEXBase.UNIT_STATUS.INVALID_SETTINGS)
                        {
                            DisplayStatusMessage(_clsResources.FindResourceString("Communications:InvalidSettingsStatus"));
                            DisplayError(_clsResources.FindResourceString("Communications:InvalidSettings"));
                        }
                        else
                        {
                            // Password setup goes ahead only for SINGLE_PHASE_V2, THREE_PHASE_V2
                            // and THREE_PHASE_V3. Any other type gets an error box, and the
                            // command is reset.
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
                                _typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 ||
                                _typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                            {
                                if (_blnSetupPasswordCanExecute == false)
                                    break;

                                _blnSetupPasswordCanExecute = false;

                                _Controller.GetUnitPassword();
                            }
                            else
                            {
                                MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:PasswordNotSupported"), _clsResources.FindResourceString("MessageBoxTitle:SystemSettingConfirmation"), MessageBoxButton.OK, MessageBoxImage.Error);
                                ResetCommand();
                            }
                        }
                        break;
                    case STATE.STATE_VIEW_FAULT_DATA:
                        if (_Controller.GetUnitStatus() == clsBRARIMEXBase.UNIT_STATUS.INVALID_SETTINGS)
                        {
                            DisplayStatusMessage(_clsResources.FindResourceString("Communications:InvalidSettingsStatus"));
                            DisplayError(_clsResources.FindResourceString("Communications:InvalidSettings"));
                        }
                        else
                        {
                            if (_blnViewFaultDataCanExecute == false)
                                break;

                            // Cleared before the controller call, so repeated calls in this state
                            // start at most one fault-data view.
                            _blnViewFaultDataCanExecute = false;

                            _Controller.ViewFaultData();
                        }
                        break;
                    case STATE.STATE_VIEW_FIRMWARE_VERSION:
                        if (_Controller.GetUnitStatus() == clsBRARIMEXBase.UNIT_STATUS.INVALID_SETTINGS)
                        {
                            DisplayStatusMessage(_clsResources.FindResourceString("Communications:InvalidSettingsStatus"));
                            DisplayError(_clsResources.FindResourceString("Communications:InvalidSettings"));
                        }
                        else
                        {
                            if (_blnViewFirmwareVersionCanExecute == false)
                                break;

                            // Cleared before the controller call, so repeated calls start at most
                            // one firmware-version view.
                            _blnViewFirmwareVersionCanExecute = false;

                            _Controller.ViewFirmware();
                        }
                        break;
                    case STATE.STATE_UPLOAD_FIRMWARE:
                        if (_Controller.GetUnitStatus() == clsBRARIMEXBase.UNIT_STATUS.INVALID_SETTINGS)
                        {
                            DisplayStatusMessage(_clsResources.FindResourceString("Communications:InvalidSettingsStatus"));
                            DisplayError(_clsResources.FindResourceString("Communications:InvalidSettings"));
                        }
                        else
                        {
                            if (_blnUploadFirmwareCanExecute == false)
                                break;

                            // Cleared before UploadFirmware runs. This case is also reached
                            // straight from HandleUnknowControlType after the user confirms an
                            // upload to an unknown type.
                            _blnUploadFirmwareCanExecute = false;

                            UploadFirmware();
                        }
                        break;
                    case STATE.STATE_WRITE_SETTINGS:
                        // Writing settings has no status check and no CanExecute guard. It goes
                        // straight to requesting the unit password.
                        _Controller.GetUnitPassword();
                        break;
                    // These states have no device step, so calling HandleState in them has no
                    // effect.
                    case STATE.STATE_NONE:
                    case STATE.STATE_CLOSING_APPLICATION:
                    case STATE.STATE_DISPLAY_ABOUT:
                    case STATE.STATE_OPEN_USER_SETTINGS:
                    case STATE.STATE_SAVE_USER_SETTINGS:
                    case STATE.STATE_SAVE_AS_USER_SETTINGS:
                    case STATE.STATE_SELECT_CURVES:
                        break;
                    default:
                        // Any state not listed above is turned into an exception, which the catch
                        // below logs and passes to error handling.
                        throw new Exception("HandleState: Invalid State");
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Switches the curve-editing controls between the phase and ground modes of three-phase
        /// V2/V3 controls. _blnHandleThreePhaseV2Controls is true only while this method runs. The
        /// finally resets it even when a step throws.
        /// </summary>
        private void HandleThreePhaseV2Controls()
        {
            try
            {
                _blnHandleThreePhaseV2Controls = true;

                if (_smdCurrentMode == SettingsMode.PHASE)
                {
                    optFuse.IsEnabled = true;
                    optRelay.IsEnabled = true;
                    optCustom.IsEnabled = true;
                    cboCurve.IsEnabled = true;   // must be done after setting option buttons!
                    spnMinTrip.IsEnabled = true;
                    txtMinTrip.IsEnabled = true;
                    spnAdder.IsEnabled = true;
                    txtAdder.IsEnabled = true;
                    spnMultiplier.IsEnabled = true;
                    txtMultiplier.IsEnabled = true;
                    spnMinResponseTime.IsEnabled = true;
                    txtMinResponseTime.IsEnabled = true;
                    spnMinTripMultiplier.IsEnabled = true;
                    txtInrushMinTripMultiplier.IsEnabled = true;
                    spnInrushActiveTime.IsEnabled = true;
                    txtInrushActiveTime.IsEnabled = true;
                    spnInstantaneousTrip.IsEnabled = true;
                    txtInstantaneousTrip.IsEnabled = true;
                    spnTimeDelay.IsEnabled = true;
                    txtTimeDelay.IsEnabled = true;

                    // In phase mode the ground-curve block checkbox is hidden and the Disabled
                    // option is shown. Ground mode does the reverse further below.
                    chkBlockGroundCurve.Visibility = Visibility.Hidden;
                    optDisabled.Visibility = Visibility.Visible;

                    lblTimeDelay.Content = _clsResources.FindResourceString("Main:lblTimeDelay");
                }
                else
                {
                    chkBlockGroundCurve.Visibility = Visibility.Visible;
                    optDisabled.Visibility = Visibility.Hidden;

                    // Disabled cannot be seen in ground mode. If it is checked, the method
                    // switches to Fuse and sets _typCurve to match, so the ground side never keeps
                    // a choice that is hidden from the user.
                    if (optDisabled.IsChecked == true)
                    {
                        optFuse.IsChecked = true;
                        _typCurve = clsBRARIMEXCurveBase.CurveTypes.FUSE;
                    }

                    // The checkbox handlers are called directly with null event args to apply the
                    // box's current state again. They therefore have to accept a null argument.
                    if (chkBlockGroundCurve.IsChecked == true)
                        CheckBox_Checked(chkBlockGroundCurve, null);
                    else
                        CheckBox_Unchecked(chkBlockGroundCurve, null);

                    lblTimeDelay.Content = _clsResources.FindResourceString("Main:lblGroundFaultTimeDelay");
                }
            }
            catch
            {
                // Exceptions go on to the caller unchanged. The try exists so that the finally can
                // reset the flag.
                throw;
            }
            finally
            {
                _blnHandleThreePhaseV2Controls = false;
            }
        }

        /// <summary>
        /// Starts a fault-data view with the shared start sequence. HandleState's
        /// STATE_VIEW_FAULT_DATA case then calls ViewFaultData, at most once per command.
        /// </summary>
        private bool HandleViewFaultData()
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                _steState = STATE.STATE_VIEW_FAULT_DATA;
                _blnCommunicating = true;
                HandleControls(false);

                oLogging.LogMessage("frmMain - HandleViewFaultData: Handling Viewing Fault Data Command ... ");
                _Controller.AutoDetectControlType();

                oReturn = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return oReturn;
        }

        /// <summary>
        /// Starts a firmware-version read with the shared start sequence and a status message.
        /// HandleState's STATE_VIEW_FIRMWARE_VERSION case then calls ViewFirmware.
        /// </summary>
        private bool HandleViewFirmwareVersion()
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                _steState = STATE.STATE_VIEW_FIRMWARE_VERSION;
                _blnCommunicating = true;
                HandleControls(false);

                DisplayStatusMessage(_clsResources.FindResourceString("Communications:CheckingControlTypeStatus"));
                oLogging.LogMessage("frmMain - HandleViewFirmwareVersion: Handling Reading Firmware Version Command ... ");
                _Controller.AutoDetectControlType();

                oReturn = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return oReturn;
        }

        /// <summary>
        /// Handles a control type that detection could not determine. During a firmware upload the
        /// user chooses whether to go on. Every other command is ended with a message picked from
        /// status.
        /// </summary>
        private bool HandleUnknowControlType(clsBRARIMEXBase.UNIT_STATUS status)
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                oLogging.LogMessage("frmMain - HandleUnknowControlType: Control Type is unknown ... ");

                if (_steState == STATE.STATE_UPLOAD_FIRMWARE)
                {
                    if (MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:ControlNotDeterminedConfirm"), _clsResources.FindResourceString("MessageBoxTitle:ConfirmFirmwareUpload"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // HandleState then runs its STATE_UPLOAD_FIRMWARE case at once. That case
                        // still checks the unit status and _blnUploadFirmwareCanExecute.
                        _Controller.SetModel(clsBRARIMEXBase.ControlTypes.UNKNOWN); // set this to unknown so that the proper curves and 
                                                                               // resource strings and be loaded
                        HandleState();
                    }
                    else
                    {
                        // Ending a command reverses the start sequence: reset the command, clear
                        // the state, clear _blnCommunicating, and enable the controls again.
                        ResetCommand();
                        _steState = STATE.STATE_NONE;
                        _blnCommunicating = false;
                        HandleControls(true);
                    }
                }
                else
                {
                    // NO_FIRMWARE and INVALID_SETTINGS each have their own status and error text.
                    // Any other status is reported as an unknown response.
                    if (status == clsBRARIMEXBase.UNIT_STATUS.NO_FIRMWARE ||
                        status == clsBRARIMEXBase.UNIT_STATUS.INVALID_SETTINGS)
                    {
                        oLogging.LogMessage("frmMain - HandleUnknowControlType: Displaying message ... ");

                        if (status == clsBRARIMEXBase.UNIT_STATUS.NO_FIRMWARE)
                        {
                            DisplayStatusMessage(_clsResources.FindResourceString("Communications:NoFirmwareStatus"));
                            DisplayError(_clsResources.FindResourceString("Communications:NoFirmware"));
                        }
                        else
                        {
                            DisplayStatusMessage(_clsResources.FindResourceString("Communications:InvalidSettingsStatus"));
                            DisplayError(_clsResources.FindResourceString("Communications:InvalidSettings"));
                        }
                    }
                    else
                    {
                        oLogging.LogMessage("frmMain - HandleUnknowControlType: Displaying message ... ");
                        DisplayStatusMessage(_clsResources.FindResourceString("Communications:UnknownResponse"));
                        DisplayError(_clsResources.FindResourceString("Communications:UnknownResponse"));
                    }

                    // Every non-upload path ends the command the same way, whichever message was
                    // shown.
                    ResetCommand();
                    _steState = STATE.STATE_NONE;
                    _blnCommunicating = false;
                    HandleControls(true);
                }

                oReturn = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return oReturn;
        }

        /// <summary>
        /// Asks for confirmation before starting the shared start sequence. On No, nothing changes
        /// and true is still returned.
        /// </summary>
        private bool HandleUploadFirmware()
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                if (MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:FirmwareUploadConfirm"), _clsResources.FindResourceString("MessageBoxTitle:ConfirmFirmwareUpload"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    _steState = STATE.STATE_UPLOAD_FIRMWARE;
                    _blnCommunicating = true;
                    HandleControls(false);

                    oLogging.LogMessage("frmMain - HandleUploadFirmware: Handling Uploading Firmware Command ... ");
                    _Controller.AutoDetectControlType();
                }

                oReturn = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return oReturn;
        }

        /// <summary>
        /// Writes the form's settings to the unit, but only when Validate passes. A failed
        /// validation returns false and leaves the state and controls as they were.
        /// </summary>
        private bool HandleWriteSettings()
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                if (Validate())
                {
                    // Runs before any state change, so an exception here leaves _steState and the
                    // controls untouched.
                    SaveCurrentSettings();

                    _steState = STATE.STATE_WRITE_SETTINGS;
                    _blnCommunicating = true;
                    HandleControls(false);

                    oLogging.LogMessage("frmMain - HandleWriteSettings: Handling Write Settings ... ");
                    _Controller.AutoDetectControlType();

                    oReturn = true;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return oReturn;
        }

        /// <summary>
        /// Fetches the control's default settings and then refreshes the editable fields against
        /// them. MVI types ask for defaults with CurveTypes.NONE, and V2/V3 types ask with the
        /// curve currently selected. Any type not listed leaves _setControlDefaultSettings as it
        /// was.
        /// </summary>
        private void LoadDefaultSettings()
        {
            try
            {
                // need to get the active curve before obtaining the default control settings
                switch (_typCurrent)
                {
                    case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                        _setControlDefaultSettings = _Controller.GetControlDefaultSettings(clsBRARIMEXCurveBase.CurveTypes.NONE);
                        break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                        _setControlDefaultSettings = _Controller.GetControlDefaultSettings(clsBRARIMEXCurveBase.CurveTypes.NONE);
                        break;
                    case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
                        _setControlDefaultSettings = _Controller.GetControlDefaultSettings(DetermineSelectedCurveType());       // get the default settings based on the loaded curve
                        break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
                        _setControlDefaultSettings = _Controller.GetControlDefaultSettings(DetermineSelectedCurveType());       // get the default settings based on the loaded curve
                        break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
                        _setControlDefaultSettings = _Controller.GetControlDefaultSettings(DetermineSelectedCurveType());       // get the default settings based on the loaded curve
                        break;
                }

                // for GFI on 3 phase V2 and V3 controls, the max min trip is allowed to go to 80% of the default Curve Min Trip setting
                if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 || _typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                {
                    if (_clsSettings != null)
                    {
                        // The GFI min-trip maximum is 80% of _clsSettings.MinimumTrip, parsed with
                        // the invariant culture and cut to a whole number. For example, "150"
                        // gives 120, "151" gives 120.8 and then 120, and "1,000" gives 800. With
                        // no _clsSettings, the previous maximum stays.
                        _setControlDefaultSettings.GFIMinTrip.Maximum = ((int)(double.Parse(_clsSettings.MinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture) * 0.8)).ToString();
                        // The tooltip is built from the same maximum, so the range shown to the
                        // user matches the limit.
                        _setControlDefaultSettings.GFIMinTrip.ToolTip = "Input = Amps, Range (1 to " + _setControlDefaultSettings.GFIMinTrip.Maximum + "), Default = 1";
                    }
                }

                // force update display
                TextBox_LostFocus(txtMinTrip, null);
                // Each field goes through its LostFocus handler with null event args, because no
                // real focus event exists here.
                TextBox_LostFocus(txtAdder, null);
                TextBox_LostFocus(txtMultiplier, null);
                TextBox_LostFocus(txtMinResponseTime, null);
                TextBox_LostFocus(txtInrushMinTripMultiplier, null);
                TextBox_LostFocus(txtInrushActiveTime, null);
                TextBox_LostFocus(txtInstantaneousTrip, null);
                TextBox_LostFocus(txtTimeDelay, null);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

        }

        /// <summary>
        /// Marks unsaved changes by setting _blnIsDirty and appending " *" to the title. Nothing
        /// happens while the form is loading, settings are loading or the control type is changing,
        /// so values set by code do not count as edits.
        /// </summary>
        private void MarkDirty()
        {
            try
            {
                if (_blnFormLoading == false && _blnUserSettingsLoading == false && _blnControlTypeChanging == false)
                {
                    _blnIsDirty = true;
                    // The EndsWith check keeps repeated calls from stacking markers. "ESetIII -
                    // plant.st3" becomes "ESetIII - plant.st3 *" once and then stays that way.
                    if (Title.EndsWith("*") == false)
                        Title += " *";
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Loads a settings file through the controller, switches the control type if the file's
        /// type differs, and puts every value on the form. .st3 files become the current save
        /// target. Any other file is treated as unsaved. A null result from the controller leaves
        /// the form unchanged and still returns true.
        /// </summary>
        private bool OpenUserSettingsFile(string file)
        {
            bool oReturn = false;
            clsLogging oLogging = clsLogging.Instance(ref _sfkState);
            clsSettings oUserSettings = null;
            string strFilenameOnly = string.Empty;

            try
            {
                _steState = STATE.STATE_OPEN_USER_SETTINGS;
                strFilenameOnly = Path.GetFileName(file);

                // Keeps MarkDirty quiet while the file's values are written into the form. The
                // finally clears it on every path.
                _blnUserSettingsLoading = true;

                oLogging.LogMessage("frmMain - HandleOpen: Settings opening from " + file + " ... ");
                oUserSettings = _Controller.LoadUserSettings(file);
                oLogging.LogMessage("frmMain - OpenUserSettingsFile: Settings opened successfully");

                if (oUserSettings != null)
                {
                    oLogging.LogMessage("frmMain - OpenUserSettingsFile: Loading user settings ...");

                    if (oUserSettings.ControlType != _typCurrent)
                    {
                        // The type switch runs before SaveSettings and DisplaySettings, so the
                        // values are applied after the form has taken the file's control type.
                        ChangeControlType(oUserSettings.ControlType);
                        _blnUserSettingsLoading = true;     // was set to false in the function above
                    }

                    // ALL copies both the phase and the ground sides whatever _smdCurrentMode is,
                    // unlike saving on three-phase V2/V3, which copies only one side.
                    SaveSettings(oUserSettings, SettingsMode.ALL);
                    DisplaySettings();

                    // ToLower makes the extension test ignore case, so "PLANT.ST3" also counts as
                    // a settings file.
                    if (strFilenameOnly.ToLower().EndsWith(".st3"))
                    {
                        Title = "ESetIII - " + ShortenPath(_Controller.GetUserSettingFile());
                        _blnSettingsLoaded = true;     // prevents HandleSaveAs() if a new curve is added to device
                    }
                    else
                    {
                        // for factory files, there is no save file so use this to clear filename
                        _blnFormLoading = false;
                        // Both loading flags are cleared here, ahead of the finally, because
                        // MarkDirty does nothing while either is true. The result is the title
                        // "ESetIII *" with _blnIsDirty set.
                        _blnUserSettingsLoading = false;
                        Title = "ESetIII";
                        MarkDirty();
                        _blnSettingsLoaded = false;    // prevents HandleSave() from saving file that does not exist
                    }

                    oLogging.LogMessage("frmMain - OpenUserSettingsFile: Loading of user settings complete");
                }

                oReturn = true;
            }
            catch (InvalidUserSettingsFileException ex)
            {
                // FILE_NAME in the resource text is replaced by the bare file name. For example,
                // "settings\plant.st3" is shown as "plant.st3". The error is logged but not passed
                // to HandleErrors.
                MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:InvalidUserSettingsFile").Replace("FILE_NAME", strFilenameOnly), _clsResources.FindResourceString("MessageBoxTitle:SettingsLoadError"), MessageBoxButton.OK, MessageBoxImage.Error);

                // No need to throw this exception, as there is no control communication issue, the setting file is invalid
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
            finally
            {
                // Runs on success and failure alike, so a bad file cannot leave MarkDirty switched
                // off or the state stuck.
                _blnUserSettingsLoading = false;
                _steState = STATE.STATE_NONE;
            }

            return oReturn;
        }
    }
}
