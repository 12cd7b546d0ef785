/*
 * Turns view-interface callbacks, which may arrive on a thread other than the UI thread, into
 * window updates, and builds the settings object that is sent to the control. The non-empty
 * callbacks check Dispatcher access first; when called from another thread they re-invoke
 * themselves synchronously through the Dispatcher, so their bodies run on the UI thread. They
 * share _steState, _blnCommunicating and the per-command flags: _steState picks what
 * GetPasswordComplete does next, and the completion and failure paths return it to STATE_NONE,
 * clear _blnCommunicating and re-enable controls with HandleControls(true). For a settings write
 * on an MVI control, GetPasswordComplete first resolves a curve file and then hands _clsSettings
 * to the controller's upload on a thread-pool thread. BuildSettings copies the form fields into a
 * new clsSettings in a layout chosen by the current control type.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using ESetIII.Classes;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.IO;
using ESetIII.Classes.BaseClasses;
using ESetIII.Interfaces;
using Microsoft.Win32.SafeHandles;
using System.Runtime.ConstrainedExecution;
using System.Windows.Resources;
using System.Windows.Markup;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using VelriZa.ErrorHandling;
using System.Threading;
using System.Globalization;
using C1.WPF.FlexGrid;

namespace ESetIII
{
    /// <summary>
    /// The main View for editing TS8 control settings
    /// </summary>
    public partial class frmMain : Window, IView
    {
        #region Properties

        /// <summary>
        /// Read-only view of the _blnDisposed field; this property never changes it.
        /// </summary>
        public bool Disposed { get { return _blnDisposed; } }
        /// <summary>
        /// The status the constructor left: anything but OK means the window must not be shown.
        /// </summary>
        public STATUS Status { get { return _stsStatus; } }
        /// <summary>
        /// These six properties expose the combo-box data objects held in private fields, so
        /// outside code can read them but cannot replace them.
        /// </summary>
        public clsComboBoxData clsMinTrip { get { return _clsMinTrip; } }
        public clsComboBoxData clsIRMinTrip { get { return _clsIRMinTrip; } }
        public clsComboBoxData clsIRActiveTime { get { return _clsIRActiveTime; } }
        public clsComboBoxData clsGFIMinTrip { get { return _clsGFIMinTrip; } }
        public clsComboBoxData clsGFITimeDelay { get { return _clsGFITimeDelay; } }
        public clsComboBoxData clsOCTimeDelay { get { return _clsOCTimeDelay; } }

        #endregion

        #region Delegates

        #endregion

        #region IView

        /// <summary>
        /// send down the received password after an authorization request
        /// </summary>
        /// <param name="strPassword">the received password</param>
        public void GetPasswordComplete(string strPassword)
        {
            // Fetched before the try block so that the logging object is already available on both
            // the Dispatcher path and the direct path.
            clsLogging clsTrace = clsLogging.Instance(ref _sfkState);

            try
            {
                // When the call comes from a worker thread, Dispatcher.Invoke runs this same
                // method on the UI thread and blocks the caller until it returns. Without this,
                // the message boxes and control changes below would be made from the wrong thread.
                if (!Dispatcher.CheckAccess())
                {
                    // The finally block at the end then also runs on the calling thread after the
                    // UI-thread call has finished. Setting the prompt fields to null a second time
                    // does no harm.
                    Dispatcher.Invoke(new dlgGetPasswordComplete(GetPasswordComplete), new object[] { strPassword });
                }

                else
                {
                    clsTrace.LogMessage("frmMain - GetPasswordComplete: Password received from control ... ");

                    // A password that fails verification cancels whatever command is pending. The
                    // four lines below are the usual return to idle: clear the command, set the
                    // state to STATE_NONE, mark communication as ended, and re-enable the window's
                    // controls.
                    if (!VerifyPassword(strPassword))
                    {
                        ResetCommand();
                        _steState = STATE.STATE_NONE;
                        _blnCommunicating = false;
                        HandleControls(true);
                    }
                    else
                    {
                        // _steState holds the command that asked for the password. Only the three
                        // states below are handled; any other state throws into the catch block
                        // below.
                        switch (_steState)
                        {
                            // The password that was just verified is passed on, so SetupPassword
                            // receives the value the control reported.
                            case STATE.STATE_SETUP_PASSWORD:
                                SetupPassword(strPassword);
                                break;
                            case STATE.STATE_RESET_FAULT_COUNTER:
                                // The user must confirm before the reset is sent. Only Yes reaches
                                // the controller. Any other answer, such as closing the box,
                                // returns the window to idle.
                                MessageBoxResult mbrFault = MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:ResetFaultCounterConfirm"), _clsResources.FindResourceString("MessageBoxTitle:ResetFaultCounter"), MessageBoxButton.YesNo, MessageBoxImage.Question);
                                if (mbrFault == MessageBoxResult.Yes)
                                {
                                    // After this call, _steState and _blnCommunicating keep their
                                    // current values. ResetFaultCounterComplete is the method in
                                    // this window that returns them to idle.
                                    _Controller.ResetFaultCounter();
                                }
                                else
                                {
                                    ResetCommand();
                                    _steState = STATE.STATE_NONE;
                                    _blnCommunicating = false;
                                    HandleControls(true);
                                }

                                break;
                            case STATE.STATE_WRITE_SETTINGS:
                                // Starts as true so that non-MVI controls, which need no curve
                                // file, go straight to the upload.
                                bool isValidCurveFile = true;
                                // Only the single-phase and three-phase MVI control types need a
                                // curve time file supplied with the upload.
                                if (_Model.GetControlType() == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _Model.GetControlType() == clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                                {
                                    // Get default curve file (relative to executing directory)
                                    HandleControls(false);
                                    clsTrace.LogMessage("frmMain - WriteSettings: getting default hex file name ... ");

                                    string strCurveFile = null;
                                    string strCurveType = null;
                                    // Finds the curve whose Name matches the selected curve value
                                    // and whose kind matches the Fuse/Relay radio button. A curve
                                    // with the right name but the other kind is skipped. If
                                    // nothing matches, both strings stay null.
                                    foreach (clsBRARIMEXCurveBase cls in _Model.GetCurves(clsControlSetting.SettingTypes.ALL))
                                    {
                                        if (object.Equals(cboCurve.SelectedValue, cls.Name))
                                        {
                                            if ((cls.CurveType == clsBRARIMEXCurveBase.CurveTypes.FUSE && optFuse.IsChecked == true)
                                             || (cls.CurveType == clsBRARIMEXCurveBase.CurveTypes.RELAY && optRelay.IsChecked == true))
                                            {
                                                // The "d2" format pads the number to at least two
                                                // digits. For example, curve number 7 gives
                                                // "TIME_07.HEX" and 123 gives "TIME_123.HEX".
                                                strCurveFile = "TIME_" + cls.Number.ToString("d2") + ".HEX";

                                                // This text is used as a folder name, so the Fuse
                                                // and Relay files are kept in separate subfolders.
                                                strCurveType = (cls.CurveType == clsBRARIMEXCurveBase.CurveTypes.FUSE) ? "Fuse" : "Relay";

                                                // The first matching curve wins, and the loop stops
                                                // there.
                                                break;
                                            }
                                        }
                                    }

                                    bool isDefaultCurveFilePresent = false;
                                    string strFullCurveFilePath = null;
                                    if (strCurveFile != null)
                                    {
                                        // Builds a path from the running executable's folder. For
                                        // example, a fuse curve numbered 7 resolves to <exe
                                        // folder>\CurveData\Fuse\TIME_07.HEX.
                                        strFullCurveFilePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName), "CurveData", strCurveType, strCurveFile);
                                        // A missing file is not an error here. The code falls back
                                        // to asking the user.
                                        isDefaultCurveFilePresent = File.Exists(strFullCurveFilePath);
                                    }

                                    if (isDefaultCurveFilePresent)
                                    {
                                        // The file found under CurveData is used without asking
                                        // the user, and it is stored on _clsSettings, the object
                                        // that is uploaded.
                                        _clsSettings.CurveFile = strFullCurveFilePath;
                                    }
                                    else
                                    {
                                        // Show dialog to select curve file
                                        clsTrace.LogMessage("frmMain - WriteSettings: Prompting user for curve file ... ");

                                        // Opened when no curve matched or the expected file is
                                        // missing. The filter only shows files named TIME_*.hex,
                                        // and the dialog starts in the executable's folder.
                                        OpenFileDialog dlgSelectFile = new OpenFileDialog();
                                        dlgSelectFile.Title = "Select curve time file";
                                        dlgSelectFile.DefaultExt = ".hex";
                                        dlgSelectFile.Filter = "Curve time files (TIME_*.hex)|TIME_*.hex";
                                        dlgSelectFile.InitialDirectory = System.IO.Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);

                                        // When a curve matched but its file was not found, the
                                        // expected name is offered as the default file name. When
                                        // no curve matched, the name box is left empty.
                                        if (strCurveFile != null)
                                        {
                                            dlgSelectFile.FileName = strCurveFile;
                                        }

                                        // ShowDialog returns a nullable bool. Only true means a
                                        // file was accepted; false or null counts as a cancel.
                                        bool? mboolShow = dlgSelectFile.ShowDialog();

                                        if (mboolShow == true)
                                        {
                                            _clsSettings.CurveFile = dlgSelectFile.FileName;
                                        }
                                        else
                                        {
                                            // Cancelling the dialog stops the write. The else
                                            // branch below then returns the window to idle.
                                            isValidCurveFile = false;
                                        }
                                    }
                                }

                                if (isValidCurveFile)
                                {
                                    // The upload runs on a thread-pool thread with _clsSettings as
                                    // its state argument, so the UI thread stays free during the
                                    // transfer. _steState stays STATE_WRITE_SETTINGS and
                                    // _blnCommunicating is left unchanged here.
                                    // WriteSettingsComplete and SetControlType are the methods
                                    // here that clear them.
                                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(_Controller.UploadCalibrationSettings), _clsSettings);
                                }
                                else
                                {
                                    ResetCommand();
                                    _steState = STATE.STATE_NONE;
                                    _blnCommunicating = false;
                                    HandleControls(true);
                                }
                                break;
                            default:
                                // The message names the method, so the error log shows where the
                                // unexpected state was found.
                                throw new Exception("GetPasswordComplete: Invalid State");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is first written to the event log and then passed to the shared error
                // handler. The state is not reset in this catch block.
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                // This runs whether the password was accepted, rejected or caused an exception, so
                // neither prompt window is held after the password has arrived.
                if (_frmPasswordPrompt != null)
                    _frmPasswordPrompt = null;
                if (_frmSetPassword != null)
                    _frmSetPassword = null;
            }
        }

        /// <summary>
        /// Process the amp calibration received report
        /// </summary>
        /// <param name="cls">the amp calibration report</param>
        public void ReceiveAmpData(clsAmpData cls)
        {
        }

        /// <summary>
        /// process the ResetFaultCounterComplete command
        /// </summary>
        public void ResetFaultCounterComplete()
        {
            // This runs when a fault-counter reset has finished. It must run on the UI thread,
            // because it shows a message box and changes controls.
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    // An empty argument array is passed because the delegate takes no parameters.
                    Dispatcher.Invoke(new dlgComplete(ResetFaultCounterComplete), new object[] { });
                }
                else
                {
                    // Returns the state to idle and sets the reset flag back to true, so the reset
                    // command is available again.
                    _steState = STATE.STATE_NONE;
                    _blnResetFaultCounterCanExecute = true;

                    // The success box is modal, so the status text and the re-enabled controls
                    // only appear after the user closes it.
                    MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:ResetFaultCounterSuccess"), _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
                    _blnCommunicating = false;
                    HandleControls(true);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Sets the control type.
        /// </summary>
        /// <param name="typ">Control type of the connected TS8.</param>
        /// <param name="status">Unit status of the connected TS8.</param>
        public void SetControlType(clsBRARIMEXBase.ControlTypes typ, clsBRARIMEXBase.UNIT_STATUS status)
        {
            // strHeader holds the "control detected" message with its CONTROL_TYPE placeholder
            // replaced by the localized name of the detected type.
            string strHeader = string.Empty;
            clsLogging clsTrace = clsLogging.Instance(ref _sfkState);
            bool isValidControlType = false;
            // Set only when the reported type differs from _typCurrent. It tells the code below
            // whether a pending write should be dropped.
            bool p_3_need_set_control_type_mode = false;

            try
            {
                // The method shows message boxes and changes menu items, so a call from another
                // thread is re-run on the UI thread with the same type and status.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new dlgSetControlType(SetControlType), new object[] { typ, status });
                }
                else
                {
                    clsTrace.LogMessage("frmMain - SetControlType: Setting Control Type ... ");
                    // If the reported type equals the current one, the dialogs and menu switching
                    // are skipped, but the internal model is still set and HandleState still runs
                    // below.
                    if(_typCurrent != typ)
                    {

                        p_3_need_set_control_type_mode = true;
                        switch (typ)
                        {
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                                // Each known type follows the same steps: tell the user, tick its
                                // menu item, then call the menu's Click handler directly with null
                                // event arguments. This reuses the same path a user's menu click
                                // would take.
                                strHeader = _clsResources.FindResourceString("MessageBoxMessage:ControlDetected").Replace("CONTROL_TYPE", _clsResources.FindResourceString("Constant:SinglePhase"));
                                MessageBox.Show(this, strHeader, _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                mniSinglePhase.IsChecked = true;
                                MenuItem_Click(mniSinglePhase, null);
                                isValidControlType = true;
                                break;
                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                                strHeader = _clsResources.FindResourceString("MessageBoxMessage:ControlDetected").Replace("CONTROL_TYPE", _clsResources.FindResourceString("Constant:ThreePhase"));
                                MessageBox.Show(this, strHeader, _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                mniThreePhase.IsChecked = true;
                                MenuItem_Click(mniThreePhase, null);
                                isValidControlType = true;
                                break;
                            case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
                                strHeader = _clsResources.FindResourceString("MessageBoxMessage:ControlDetected").Replace("CONTROL_TYPE", _clsResources.FindResourceString("Constant:SinglePhaseV2"));
                                MessageBox.Show(this, strHeader, _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                mniSinglePhaseV2.IsChecked = true;
                                MenuItem_Click(mniSinglePhaseV2, null);
                                isValidControlType = true;
                                break;
                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
                                strHeader = _clsResources.FindResourceString("MessageBoxMessage:ControlDetected").Replace("CONTROL_TYPE", _clsResources.FindResourceString("Constant:ThreePhaseV2"));
                                MessageBox.Show(this, strHeader, _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                mniThreePhaseV2.IsChecked = true;
                                MenuItem_Click(mniThreePhaseV2, null);
                                isValidControlType = true;
                                break;
                            case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
                                // A three-phase V3 control is only accepted when Type3Controls is
                                // set in the application-specific state. Otherwise it is handled
                                // as an unknown control.
                                if (((clsApplicationSpecificState)_sfkState.ApplicationSpecific).Type3Controls)
                                {
                                    strHeader = _clsResources.FindResourceString("MessageBoxMessage:ControlDetected").Replace("CONTROL_TYPE", _clsResources.FindResourceString("Constant:ThreePhaseV3"));
                                    MessageBox.Show(this, strHeader, _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                    mniThreePhaseV3.IsChecked = true;
                                    MenuItem_Click(mniThreePhaseV3, null);
                                }
                                else
                                {
                                    HandleUnknowControlType(status);
                                }
                                // The V3 case is marked valid whether it was accepted or passed to
                                // HandleUnknowControlType, so the steps after the switch run in
                                // both cases.
                                isValidControlType = true;
                                break;
                            case clsBRARIMEXBase.ControlTypes.UNKNOWN:
                                // An unknown control is passed to HandleUnknowControlType with the
                                // reported unit status, and the method then continues as for a
                                // known type.
                                HandleUnknowControlType(status);
                                isValidControlType = true;
                                break;
                            default:
                                // Any enum value not listed above throws into the catch block,
                                // which resets the window to idle.
                                throw new Exception("SetControlType: Invalid Control type");
                        }
                    }
                    else
                    {
                        clsTrace.LogMessage("frmMain - SetControlType: Control Type doesn't need to be changed ");
                        isValidControlType = true;
                    }
                    
                    if (isValidControlType)
                    {
                        // The model is refreshed after any menu switching above, whether or not
                        // the type changed.
                        _Controller.SetInternalModel();
                        // If the control type changed while a write was pending, the write is
                        // dropped. The window goes back to idle as it would after a finished
                        // upload, but without the completion message.
                        if (p_3_need_set_control_type_mode && _steState == STATE.STATE_WRITE_SETTINGS)
                        {
                            _steState = STATE.STATE_NONE;
                            _blnUploadSettingsCanExecute = true;

                            DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
                            _blnCommunicating = false;
                            HandleControls(true);

                            // The same three-phase V2/V3 step that WriteSettingsComplete runs
                            // after an upload.
                            if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 || _typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                            {
                                HandleThreePhaseV2Controls();
                            }
                            // Tells WPF to re-query its commands' CanExecute, so command-bound
                            // controls reflect the changed upload flag.
                            CommandManager.InvalidateRequerySuggested();
                        }
                        // Runs on every valid path, including when the type did not change.
                        HandleState();
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other callbacks, this catch also returns the window to idle, so a
                // failed type switch does not leave the window stuck in communicating mode.
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
                ResetCommand();
                _steState = STATE.STATE_NONE;
                _blnCommunicating = false;
                HandleControls(true);
            }
        }

        /// <summary>
        /// process the SetPasswordCommand complete
        /// </summary>
        public void SetPasswordComplete()
        {
            // This runs when the set-password command has finished. It follows the same Dispatcher
            // pattern as the other completion callbacks.
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new dlgComplete(SetPasswordComplete), new object[] { });
                }
                else
                {
                    // Returns the state to idle and sets the setup-password flag back to true, so
                    // that command can run again.
                    _steState = STATE.STATE_NONE;
                    _blnSetupPasswordCanExecute = true;

                    // As in the other completion callbacks, the modal message box appears before
                    // the status text is updated and the controls are re-enabled.
                    MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:PasswordSet"), _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
                    _blnCommunicating = false;
                    HandleControls(true);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                // Drops the password prompt window even if showing the message failed. Unlike
                // GetPasswordComplete, it does not touch _frmSetPassword.
                if (_frmPasswordPrompt != null)
                    _frmPasswordPrompt = null;
            }
        }

        /// <summary>
        /// handles updating the progress bar and status messages
        /// </summary>
        /// <param name="intBytesProccessed">the current progress bar position</param>
        public void UpdateProgress(int intBytesProccessed)
        {
        }

        /// <summary>
        /// called when write calibration loop has completed
        /// </summary>
        public void WriteAmpCalibrationComplete()
        {
        }

        /// <summary>
        /// process the writesettings complete
        /// </summary>
        public void WriteSettingsComplete()
        {
            // This runs after a settings upload has finished. It returns the window to idle and
            // shows the user that the upload is complete.
            try
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new dlgComplete(WriteSettingsComplete), new object[] { });
                }
                else
                {
                    _steState = STATE.STATE_NONE;
                    // Setting _blnUploadSettingsCanExecute back to true makes the upload command
                    // available again.
                    _blnUploadSettingsCanExecute = true;

                    MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:UploadSettingsComplete"), _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
                    _blnCommunicating = false;
                    HandleControls(true);

                    // The three-phase V2 and V3 controls need an extra handling step after the
                    // general re-enable done by HandleControls(true).
                    if (_typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2 || _typCurrent == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3)
                    {
                        HandleThreePhaseV2Controls();
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Builds a new clsSettings from the form fields for the control type in _typCurrent. If
        /// any step throws, the error is logged and the partly filled object is still returned.
        /// Fields set before the failure keep their values, and the rest keep their defaults. For
        /// the UNKNOWN type, only ControlType is set.
        /// </summary>
        private clsSettings BuildSettings()
        {
            clsSettings cls = new clsSettings();
            clsSettings clsLegacy = null;

            try
            {
                // ControlType is set before the switch, so even a failed build records which type
                // it was built for.
                cls.ControlType = _typCurrent;
                switch (_typCurrent)
                {
                    case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                        // Legacy values are looked up from the selected curve name and curve type.
                        // They supply the adder, multiplier and minimum response time that the MVI
                        // form has no fields for.
                        clsLegacy = _Controller.GetLegacyValues(cboCurve.SelectedItem.ToString(), DetermineSelectedCurveType());

                        //if curve type is custom, set defaults to values from cls
                        if (DetermineSelectedCurveType() == clsBRARIMEXCurveBase.CurveTypes.CUSTOM)
                        {
                            // A custom curve takes its minimum trip from the legacy values instead
                            // of from the minimum-trip combo box.
                            cls.MinimumTrip = clsLegacy.MinimumTrip;
                        }
                        else
                        {
                            cls.MinimumTrip = cboMinTrip.SelectedValue.ToString();
                        }

                        //for legacy take these values from Legacy cls
                        cls.Adder = clsLegacy.Adder;
                        // For MVI controls these two values, and the minimum response time below,
                        // always come from the legacy lookup and never from the form.
                        cls.Multiplier = clsLegacy.Multiplier;
                        cls.MinimumResponseTime = clsLegacy.MinimumResponseTime;



                        // The combo boxes hold string values directly. If a combo box has no
                        // selection, SelectedValue is null and ToString throws into the catch
                        // block.
                        cls.InrushMinimumTripMultiplier = cboInrushMinTripMultiplier.SelectedValue.ToString();
                        cls.InrushActiveTime = cboInrushActiveTime.SelectedValue.ToString();
                        // MVI controls have no instantaneous-trip field on the form, so "0" is
                        // written.
                        cls.InstantaneousTrip = "0";
                        cls.OCTimeDelay = cboOCTimeDelay.SelectedValue.ToString();
                        cls.CurveName = cboCurve.SelectedItem.ToString();
                        cls.CurveNumber = DetermineCurveNumber();
                        cls.CurveType = DetermineSelectedCurveType();
                        cls.Divisor = "0";
                        cls.Scaler = "0";
                        // The checkbox blocks the ground curve, so it is inverted. If the box is
                        // ticked, the ground curve is not uploaded.
                        cls.UploadGroundCurve = !chkBlockGroundCurve.IsChecked.Value;

                        // A single-phase MVI control has no ground settings, so every ground field
                        // is set to zero, empty or NONE.
                        cls.GFIMinimumTrip = "0";
                        cls.GFIAdder = "0";
                        cls.GFIMultiplier = "0";
                        cls.GFIMinimumResponseTime = "0";
                        cls.GFIInrushMinimumTripMultiplier = "0";
                        cls.GFIInrushActiveTime = "0";
                        cls.GFIInstantaneousTrip = "0";
                        cls.GFITimeDelay = "0";
                        cls.GFICurveName = "";
                        cls.GFICurveNumber = 0;
                        cls.GFICurveType = clsBRARIMEXCurveBase.CurveTypes.NONE;
                        cls.GFIDivisor = "0";
                        cls.GFIScaler = "0";
                        cls.ReverseFaultData = false;
                        break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
                        // Follows the same steps as the single-phase MVI case. The only difference
                        // is that the ground minimum trip and ground time delay are taken from
                        // their combo boxes.
                        clsLegacy = _Controller.GetLegacyValues(cboCurve.SelectedItem.ToString(), DetermineSelectedCurveType());

                        //if curve type is custom, set defaults to values from cls
                        if (DetermineSelectedCurveType() == clsBRARIMEXCurveBase.CurveTypes.CUSTOM)
                        {
                            cls.MinimumTrip = clsLegacy.MinimumTrip;
                        }
                        else
                        {
                            cls.MinimumTrip = cboMinTrip.SelectedValue.ToString();
                        }

                        //for legacy take these values from Legacy cls
                        cls.Adder = clsLegacy.Adder;
                        cls.Multiplier = clsLegacy.Multiplier;
                        cls.MinimumResponseTime = clsLegacy.MinimumResponseTime;


                        cls.InrushMinimumTripMultiplier = cboInrushMinTripMultiplier.SelectedValue.ToString();
                        cls.InrushActiveTime = cboInrushActiveTime.SelectedValue.ToString();
                        cls.InstantaneousTrip = "0";
                        cls.OCTimeDelay = cboOCTimeDelay.SelectedValue.ToString();
                        cls.CurveName = cboCurve.SelectedItem.ToString();
                        cls.CurveNumber = DetermineCurveNumber();
                        cls.CurveType = DetermineSelectedCurveType();
                        cls.Divisor = "0";
                        cls.Scaler = "0";
                        cls.UploadGroundCurve = !chkBlockGroundCurve.IsChecked.Value;

                        //For legacy we have to set GFI
                        cls.GFIMinimumTrip = cboGFIPercentMinTrip.SelectedValue.ToString();
                        cls.GFIAdder = "0";
                        cls.GFIMultiplier = "0";
                        cls.GFIMinimumResponseTime = "0";
                        cls.GFIInrushMinimumTripMultiplier = "0";
                        cls.GFIInrushActiveTime = "0";
                        cls.GFIInstantaneousTrip = "0";
                        cls.GFITimeDelay = cboGFITimeDelay.SelectedValue.ToString();
                        cls.GFICurveName = "";
                        cls.GFICurveNumber = 0;
                        cls.GFICurveType = clsBRARIMEXCurveBase.CurveTypes.NONE;
                        cls.GFIDivisor = "0";
                        cls.GFIScaler = "0";
                        cls.ReverseFaultData = false;
                        break;
                    case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
                        // V2 values are typed in. Parsing uses _cicCultureInfo with
                        // NumberStyles.Number, so separators follow that culture, and the result
                        // is written with the invariant culture that the upload parses. Text that
                        // does not parse throws into the catch block.
                        cls.MinimumTrip = double.Parse(txtMinTrip.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // Each text box is trimmed, parsed and rewritten in invariant form. For
                        // example, under a culture that uses a comma as the decimal separator,
                        // "2,5" is read as 2.5 and stored as "2.5".
                        cls.Adder = double.Parse(txtAdder.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        cls.Multiplier = double.Parse(txtMultiplier.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        cls.MinimumResponseTime = double.Parse(txtMinResponseTime.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        cls.InrushMinimumTripMultiplier = double.Parse(txtInrushMinTripMultiplier.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        cls.InrushActiveTime = double.Parse(txtInrushActiveTime.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // The untrimmed text is compared case-insensitively with the localized
                        // "Disabled" word, and a match stores "0". Any other text is parsed as an
                        // integer. NumberStyles.Number allows separators and a decimal point, so
                        // in the en-US culture "1,200" gives 1200 and "5.0" gives 5, but "5.5"
                        // throws an OverflowException.
                        cls.InstantaneousTrip = txtInstantaneousTrip.Text.ToLower() == _clsResources.FindResourceString("Constant:Disabled").ToLower() ? "0" : int.Parse(txtInstantaneousTrip.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString();
                        cls.OCTimeDelay = double.Parse(txtTimeDelay.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                        // Single-phase V2 reads the selected curve without a null check. If no
                        // curve is selected, this line throws into the catch block.
                        cls.CurveName = cboCurve.SelectedItem.ToString();
                        cls.CurveNumber = DetermineCurveNumber();
                        cls.CurveType = DetermineSelectedCurveType();
                        cls.Divisor = "0";
                        cls.Scaler = "0";
                        cls.UploadGroundCurve = !chkBlockGroundCurve.IsChecked.Value;

                        // Single-phase V2 has no ground settings, so every ground field is set to
                        // zero, empty or NONE.
                        cls.GFIMinimumTrip = "0";
                        cls.GFIAdder = "0";
                        cls.GFIMultiplier = "0";
                        cls.GFIMinimumResponseTime = "0";
                        cls.GFIInrushMinimumTripMultiplier = "0";
                        cls.GFIInrushActiveTime = "0";
                        cls.GFIInstantaneousTrip = "0";
                        cls.GFITimeDelay = "0";
                        cls.GFICurveName = "";
                        cls.GFICurveNumber = 0;
                        cls.GFICurveType = clsBRARIMEXCurveBase.CurveTypes.NONE;
                        cls.GFIDivisor = "0";
                        cls.GFIScaler = "0";
                        cls.ReverseFaultData = false;
                        break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
                        // The same text boxes edit either the phase settings or the ground
                        // settings, depending on _smdCurrentMode. The set being edited comes from
                        // the form, and the other set is copied from _clsSettings so that its
                        // earlier values are kept.
                        if (_smdCurrentMode == SettingsMode.PHASE)
                        {
                            cls.MinimumTrip = double.Parse(txtMinTrip.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.Adder = double.Parse(txtAdder.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.Multiplier = double.Parse(txtMultiplier.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.MinimumResponseTime = double.Parse(txtMinResponseTime.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.InrushMinimumTripMultiplier = double.Parse(txtInrushMinTripMultiplier.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.InrushActiveTime = double.Parse(txtInrushActiveTime.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.InstantaneousTrip = txtInstantaneousTrip.Text.ToLower() == _clsResources.FindResourceString("Constant:Disabled").ToLower() ? "0" : int.Parse(txtInstantaneousTrip.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString();
                            cls.OCTimeDelay = double.Parse(txtTimeDelay.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);

                            // Here a missing curve selection is allowed. It is stored as an empty
                            // name with number -1.
                            if (cboCurve.SelectedItem != null)
                            {
                                cls.CurveName = cboCurve.SelectedItem.ToString();
                                cls.CurveNumber = DetermineCurveNumber();
                            }
                            else
                            {
                                cls.CurveName = "";
                                cls.CurveNumber = -1;
                            }

                            // The curve type is still taken from the radio buttons, even when no
                            // curve is selected.
                            cls.CurveType = DetermineSelectedCurveType();
                            cls.Divisor = "0";
                            cls.Scaler = "0";

                            // The ground fields are not on screen in phase mode, so they are
                            // copied unchanged from _clsSettings.
                            cls.GFIMinimumTrip = _clsSettings.GFIMinimumTrip;
                            cls.GFIAdder = _clsSettings.GFIAdder;
                            cls.GFIMultiplier = _clsSettings.GFIMultiplier;
                            cls.GFIMinimumResponseTime = _clsSettings.GFIMinimumResponseTime;
                            cls.GFIInrushMinimumTripMultiplier = _clsSettings.GFIInrushMinimumTripMultiplier;
                            cls.GFIInrushActiveTime = _clsSettings.GFIInrushActiveTime;
                            cls.GFIInstantaneousTrip = _clsSettings.GFIInstantaneousTrip;
                            cls.GFITimeDelay = _clsSettings.GFITimeDelay;
                            cls.GFICurveName = _clsSettings.GFICurveName;
                            cls.GFICurveNumber = _clsSettings.GFICurveNumber;
                            cls.GFICurveType = _clsSettings.GFICurveType;
                            cls.GFIDivisor = _clsSettings.GFIDivisor;
                            cls.GFIScaler = _clsSettings.GFIScaler;
                        }
                        else
                        {
                            // In the other mode the phase fields are copied from _clsSettings, and
                            // the form values are written to the ground fields below.
                            cls.MinimumTrip = _clsSettings.MinimumTrip;
                            cls.Adder = _clsSettings.Adder;
                            cls.Multiplier = _clsSettings.Multiplier;
                            cls.MinimumResponseTime = _clsSettings.MinimumResponseTime;
                            cls.InrushMinimumTripMultiplier = _clsSettings.InrushMinimumTripMultiplier;
                            cls.InrushActiveTime = _clsSettings.InrushActiveTime;
                            cls.InstantaneousTrip = _clsSettings.InstantaneousTrip;
                            cls.OCTimeDelay = _clsSettings.OCTimeDelay;
                            cls.CurveName = _clsSettings.CurveName;
                            cls.CurveNumber = _clsSettings.CurveNumber;
                            cls.CurveType = _clsSettings.CurveType;
                            cls.Divisor = _clsSettings.Divisor;
                            cls.Scaler = _clsSettings.Scaler;

                            // The form values are parsed the same way as in phase mode, but they
                            // are stored in the ground fields.
                            cls.GFIMinimumTrip = double.Parse(txtMinTrip.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.GFIAdder = double.Parse(txtAdder.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.GFIMultiplier = double.Parse(txtMultiplier.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.GFIMinimumResponseTime = double.Parse(txtMinResponseTime.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.GFIInrushMinimumTripMultiplier = double.Parse(txtInrushMinTripMultiplier.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.GFIInrushActiveTime = double.Parse(txtInrushActiveTime.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);
                            cls.GFIInstantaneousTrip = txtInstantaneousTrip.Text.ToLower() == _clsResources.FindResourceString("Constant:Disabled").ToLower() ? "0" : int.Parse(txtInstantaneousTrip.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString();
                            cls.GFITimeDelay = double.Parse(txtTimeDelay.Text.Trim(), System.Globalization.NumberStyles.Number, _cicCultureInfo).ToString(System.Globalization.CultureInfo.InvariantCulture);

                            // With no curve selected, the ground curve is stored as an empty name,
                            // number -1 and type NONE. Unlike phase mode, the type is not taken
                            // from the radio buttons.
                            if (cboCurve.SelectedItem != null)
                            {
                                cls.GFICurveName = cboCurve.SelectedItem.ToString();
                                cls.GFICurveNumber = DetermineCurveNumber();
                                cls.GFICurveType = DetermineSelectedCurveType();
                            }
                            else
                            {
                                cls.GFICurveName = "";
                                cls.GFICurveNumber = -1;
                                cls.GFICurveType = clsBRARIMEXCurveBase.CurveTypes.NONE;
                            }

                            cls.GFIDivisor = "0";
                            cls.GFIScaler = "0";
                        }

                        // Reverse fault data and ground-curve upload are set after the mode
                        // branch, so both modes use these two form values.
                        cls.ReverseFaultData = mniCom_ReverseFaultIndication.IsChecked;
                        cls.UploadGroundCurve = !chkBlockGroundCurve.IsChecked.Value;
                        break;
                    case clsBRARIMEXBase.ControlTypes.UNKNOWN:
                        // UNKNOWN and any unlisted type throw. The catch block below logs the
                        // error, and the method returns an object with only ControlType set.
                        throw new Exception("BuildSettings: Unknown Control type");
                    default:
                        throw new Exception("BuildSettings: Invalid Control type");
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and passed to the shared handler, not rethrown, so
                // callers always get an object back and cannot tell from it that the build failed.
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            // A new object is returned on every call. _clsSettings is only read here and is never
            // changed.
            return cls;
        }

        #endregion
    }
}
