using ESetIII.Classes.BaseClasses;
using ESetIII.Classes.Curves;
using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using VelriZa.ErrorHandling;
using VelriZa.State;

namespace ESetIII.Classes.Controls
{
    /// <summary>
    /// Device driver for the three-phase 452 control. Every operation is a chain of single-byte
    /// commands and replies. _steState records which reply is expected next, and ProcessData routes
    /// each reply to the matching Handle method.
    /// </summary>
    public sealed class clsBRARIMEXThreePhase452 : clsBRARIMEXBase
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sfkState">Reference to the current state</param>
        /// <param name="clsResource">Reference to the resource object</param>
        /// <param name="clsComm">Reference to the communications object</param>
        /// <param name="typ">Brarimex type</param>
        /// <param name="aryDefaultSettings">Default Settings</param>
        /// <param name="aryCurvesSettings">Curve files</param>
        public clsBRARIMEXThreePhase452(ref clsState sfkState,
                                    ref clsResources clsResource,
                                    ref clsCommunications clsComm,
                                    ControlTypes typ,
                                    ArrayList aryDefaultSettings,
                                    ArrayList aryCurvesSettings)
            : base(ref sfkState,
                    ref clsResource,
                    ref clsComm,
                    typ,
                    aryDefaultSettings,
                    aryCurvesSettings)
        { }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the data received event from communications
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void Communications_DataReceived(byte[] bytData)
        {
            // Runs on the communications thread for each reply. Handlers are detached first, so a
            // second reply cannot arrive at a handler that is still processing. Each Handle method
            // re-attaches them just before it sends the next command.
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - Communications_DataReceived: Data Received ... ");
                // Detaching must come before ProcessData, because the handler that ProcessData
                // reaches calls AddEventHandlers again. Reversing the order would leave no
                // subscription for the next reply.
                RemoveEventHandlers();
                ProcessData(bytData);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// A transport error ends the current operation. Handlers are detached and nothing
        /// re-attaches them, so later replies are ignored until a public method starts a new
        /// operation.
        /// </summary>
        private void Communications_ErrorOccurred(string strMessage)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - Communications_ErrorOccurred: Error Occurred ... ");
                RemoveEventHandlers();
                // Observers are notified on pool threads so the communications thread is not
                // blocked by the UI. Because of this, the status message and the error message may
                // reach observers in either order.
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, strMessage);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Handled the same way as ErrorOccurred. The operation is abandoned and the handlers stay
        /// detached.
        /// </summary>
        private void Communications_ErrorReceived(string strMessage)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - Communications_ErrorReceived: Error Received ... ");
                RemoveEventHandlers();
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, strMessage);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Subscribed only when the control reports invalid settings. It unsubscribes itself first
        /// so that one report produces one reconnect command.
        /// </summary>
        private void Communications_InvalidSettings()
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - Communications_InvalidSettings: Invalid Settings Received ... ");
                // Only this subscription is removed. The data and error handlers attached by the
                // caller stay in place, so the reply to the connection command below is still
                // routed through ProcessData under the current _steState.
                _clsComm.InvalidSettingsReceived -= Communications_InvalidSettings;

                bytMessage = new byte[1];
                bytMessage[0] = 0xAA;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - Communications_InvalidSettings: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytMessage,
                                2,
                                false);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Always raises and logs an exception; no device action is taken in this case.
        /// </summary>
        private void Communications_NoFirmware()
        {
            try
            {
                throw new Exception("clsBRARIMEXThreePhase452 - Communications_NoFirmware: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// A timeout is reported to observers as both a status message and an error. Handlers are
        /// detached, so a reply that arrives late is ignored.
        /// </summary>
        private void Communications_TimeoutOccurred()
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - Communications_TimeoutOccurred: Timeout Occurred ... ");
                RemoveEventHandlers();
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:TimeoutOccurred"));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:TimeoutOccurred"));
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        #endregion

        #region Public Method(s)

        /// <summary>
        /// One-shot read. The reply is decoded by HandleReadAmps, which reads bytes 0 to 5 as three
        /// little-endian 16-bit values.
        /// </summary>
        public override void ReadAmps()
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                // State is set before the send so that ProcessData picks the right handler even
                // when the reply comes back quickly.
                _steState = STATE.STATE_READ_AMPS;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadAmps: Read Amps ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingAmps"));
                // Handlers must be attached before Send, or a fast reply could arrive with no
                // subscriber.
                AddEventHandlers();

                bytMessage = new byte[1];
                bytMessage[0] = 0xB2;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadAmps: Sending Read Amps Command ... ");
                _clsComm.Send(bytMessage,
                                7,
                                true);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// The reply is decoded by HandleReadAmpCalibration, which reads bytes 0 to 11.
        /// </summary>
        public override void ReadAmpCalibration()
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_READ_AMP_CALIBRATION;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadAmpCalibration: Read Amp Calibration ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingAmpCalibration"));
                AddEventHandlers();

                bytMessage = new byte[1];
                bytMessage[0] = 0xB3;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadAmpCalibration: Sending Read Amp Calibration Command ... ");
                _clsComm.Send(bytMessage, 
                                13, 
                                true);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// The reply is decoded by HandleReadSettings. It handles a reply shorter than 38 bytes by
        /// filling the curve parameters with "-1".
        /// </summary>
        public override void ReadCalibrationSettings()
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                // This state is shared with reading the live settings: HandleReadSettings rebuilds
                // _clsSettings from the reply.
                _steState = STATE.STATE_READ_SETTINGS;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadCalibrationSettings: Read Settings ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingSettings"));
                AddEventHandlers();

                bytMessage = new byte[1];
                bytMessage[0] = 0xB4;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadCalibrationSettings: Sending Read Settings Command ... ");
                _clsComm.Send(bytMessage, 
                                38, 
                                true);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Two-step operation. The connection command goes first, and HandleReadFaultDataConnect
        /// sends the fault request only after the control replies 0xAB.
        /// </summary>
        public override void ReadFaultData()
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_READ_FAULT_DATA_CONNECT;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadFaultData: Reading Fault Data ... ");
                AddEventHandlers();

                bytMessage = new byte[1];
                bytMessage[0] = 0xAA;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadFaultData: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytMessage,
                                5,
                                false);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Refuses to talk to a control already flagged with invalid settings. Observers get the
        /// error and nothing is sent.
        /// </summary>
        public override void ReadFirmwareVersion()
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                // In this case the early return leaves _steState and the handlers untouched.
                if (_ustStatus == UNIT_STATUS.INVALID_SETTINGS)
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:InvalidSettings"));
                    return;
                }

                _steState = STATE.STATE_READ_FIRMWARE;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadFirmwareVersion: Reading Firmware Version ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingFirmwareVersion"));
                AddEventHandlers();

                bytMessage = new byte[1];
                bytMessage[0] = 0xAA;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadFirmwareVersion: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytMessage, 
                                5, 
                                false);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Connects first; HandleReadPasswordConnect then sends the read command.
        /// </summary>
        public override void ReadPassword()
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_READ_PASSWORD_CONNECT;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadPassword: Reading Password ... ");
                AddEventHandlers();

                bytMessage = new byte[1];
                bytMessage[0] = 0xAA;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ReadPassword: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                // The 3 second wait gives the communications layer time to raise InvalidSettings
                // before deciding between a reconnect and a normal connect.
                Thread.Sleep(3000);
                // When invalid settings are already flagged, nothing is sent here.
                // Communications_InvalidSettings sends the connection command once the
                // communications layer raises InvalidSettingsReceived.
                if(_clsComm.InvalidSettings == true)
                {
                    _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                }
                else
                {
                    _clsComm.Send(bytMessage, 
                                    5, 
                                    false);
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Connects first; HandleResetFaultCounterConnect then sends the reset command.
        /// </summary>
        public override void ResetFaultCounter()
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_RESET_FAULT_COUNTER_CONNECT;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ResetFaultCounter: Resetting Fault Counter ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                _clsResources.FindResourceString("Communications:ResettingtFaultCounter"));
                AddEventHandlers();

                bytMessage = new byte[1];
                bytMessage[0] = 0xAA;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ResetFaultCounter: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytMessage, 
                                5, 
                                false);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Lazily builds defaults only when nothing was read from the device. The first RELAY entry
        /// in the default settings wins, and if no entry is RELAY the object keeps only its control
        /// type.
        /// </summary>
        public override clsSettings RetrieveUserSetting()
        {
            try
            {
                if (_clsSettings == null)
                {
                    _clsSettings = new clsSettings();
                    // Settings read back from the device are stamped with this same control type.
                    _clsSettings.ControlType = ControlTypes.THREE_PHASE_V2;

                    foreach (clsControlSettings tmp in _aryDefaultSettings)
                    {
                        if (tmp.CurveType == clsBRARIMEXCurveBase.CurveTypes.RELAY)
                        {
                            _clsSettings.CurveType = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                            _clsSettings.CurveNumber = tmp.CurveNumber;
                            _clsSettings.MinimumTrip = tmp.MinTrip.Default;
                            _clsSettings.Adder = tmp.Adder.Default;
                            _clsSettings.Multiplier = tmp.Multiplier.Default;
                            _clsSettings.MinimumResponseTime = tmp.MinResponseTime.Default;
                            _clsSettings.InrushMinimumTripMultiplier = tmp.InrushMinTripMultiplier.Default;
                            _clsSettings.InrushActiveTime = tmp.InrushActiveTime.Default;
                            _clsSettings.InstantaneousTrip = tmp.InstantTrip.Default;
                            _clsSettings.OCTimeDelay = tmp.OCTimeDelay.Default;
                            _clsSettings.OCDisabled = false;
                            _clsSettings.GFICurveType = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                            // The ground curve reuses the phase curve number from the same default
                            // entry.
                            _clsSettings.GFICurveNumber = tmp.CurveNumber;
                            _clsSettings.GFIMinimumTrip = tmp.GFIMinTrip.Default;
                            _clsSettings.GFIAdder = tmp.GFIAdder.Default;
                            _clsSettings.GFIMultiplier = tmp.GFIMultiplier.Default;
                            _clsSettings.GFIMinimumResponseTime = tmp.GFIMinResponseTime.Default;
                            _clsSettings.GFIInrushMinimumTripMultiplier = tmp.GFIInrushMinTripMultiplier.Default;
                            _clsSettings.GFIInrushActiveTime = tmp.GFIInrushActiveTime.Default;
                            _clsSettings.GFIInstantaneousTrip = tmp.GFIInstantTrip.Default;
                            _clsSettings.GFITimeDelay = tmp.GFITimeDelay.Default;
                            // The ground curve is not uploaded by default; the operator has to
                            // enable it explicitly.
                            _clsSettings.UploadGroundCurve = false;

                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            // On an exception the partly filled object is still returned.
            return _clsSettings;
        }

        /// <summary>
        /// Stores the phase and value for BuildAmpCalibrationMessage, which runs later when the
        /// start-of-record reply arrives. The fields must not change while the sequence is in
        /// progress.
        /// </summary>
        public override void WriteAmpCalibration(CALIBRATIONS phase,
                                                    byte bytValue)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_WRITE_AMP_CALIBRATION_CONNECT;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WriteAmpCalibration: Writing Amp Calibration ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                _clsResources.FindResourceString("Communications:WrittingAmpCalibration"));
                AddEventHandlers();

                _phsAmpCalibrationPhase = phase;
                _bytAmpCalibrationValue = bytValue;

                bytMessage = new byte[1];
                bytMessage[0] = 0xC2;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WriteAmpCalibration: Sending Write Amp Calibration Command ... ");
                _clsComm.Send(bytMessage, 
                                1, 
                                false);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Prepares a converted copy of the settings and curve data, then starts the sequence:
        /// connect, erase, reconnect, write command, optional phase curve, optional ground curve,
        /// three settings groups, end of record. If curve generation fails, nothing is sent.
        /// </summary>
        public override void WriteCalibrationSettings(clsSettings cls)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            bool blnRetVal = true;
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WriteCalibrationSettings: Writing Calibration Settings ... ");

                /* Create a COPY of the settings so we can add the calculated values to the struct without
                 * reflecting the changes in the data the user is interacting with */
                _clsUploadSettings = new clsSettings(cls);

                // Indexes are reset to -1 so the range checks below can tell whether a curve was
                // found. The upload cursors and byte counter restart at zero, and the settings
                // groups restart at GROUP_1.
                _intCurveIndex = -1;
                _strCurveFilename = string.Empty;
                _intGroundCurveIndex = -1;
                _strGroundCurveFilename = string.Empty;
                _intCurveCurrentIndex = 0;
                _intGroundCurveCurrentIndex = 0;
                _intBytesUploaded = 0;
                _ussState = UPLOAD_SETTINGS_STATE.GROUP_1;

                if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                {
                    /* Housekeeping */
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WriteCalibrationSettings: Generating over current curve file ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:GeneratingCurveData"));
                    // Matching ignores case in the name but requires the same curve type. The
                    // first match wins.
                    for (int i = 0; i < _aryCurves.Count; i++)
                    {
                        if (((clsBRARIMEXCurveBase)_aryCurves[i]).Name.ToLower() == _clsUploadSettings.CurveName.ToLower() &&
                                ((clsBRARIMEXCurveBase)_aryCurves[i]).CurveType == _clsUploadSettings.CurveType)
                        {
                            _intCurveIndex = i;
                            break;
                        }
                    }
                    if (_intCurveIndex >= 0 && _intCurveIndex < _aryCurves.Count)
                    {
                        /* The curve file is in the array list of curves, open it and load the data */
                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveData();
                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).SetValues(_clsUploadSettings);
                        // Order matters: SetValues must run before the file is generated, and
                        // GetValues copies the values the curve computed back into the upload
                        // copy.
                        _strCurveFilename = ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).CreateUploadCurveFile(true);
                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).GetValues(ref _clsUploadSettings);
                        if (!((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveHEXUploadData(_strCurveFilename))
                        {
                            clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WriteCalibrationSettings: There was an error loading curve HEX data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                            blnRetVal = false;
                        }
                    }
                    else
                    {
                        clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WriteCalibrationSettings: The curve index was larger than the array. " +
                                                    "Index: " + _intCurveIndex.ToString() +
                                                    " Curve Name: " + _clsUploadSettings.CurveName.ToLower() +
                                                    " Curve Type: " + clsBRARIMEXCurveBase.GetCurveTypeString(_clsUploadSettings.CurveType));
                        ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                        blnRetVal = false;
                    }
                }
                else
                {
                    // A disabled phase curve still sends group 1. These placeholders keep its byte
                    // parses from failing: with divisor 1 and scaler 1, the minimum-trip byte is
                    // 30.
                    _clsUploadSettings.CurveNumber = 0;
                    _clsUploadSettings.Divisor = "1";
                    _clsUploadSettings.MinimumTrip = "30";
                    _clsUploadSettings.Scaler = "1";
                }

                if (blnRetVal)
                {
                    if (_clsUploadSettings.UploadGroundCurve == true)
                    {
                        /* Housekeeping */
                        clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WriteCalibrationSettings: Generating ground curve file ... ");
                        ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:GeneratingGroundCurveData"));
                        for (int i = 0; i < _aryCurves.Count; i++)
                        {
                            // Unlike the phase lookup, the ground lookup also requires the GROUND
                            // setting type.
                            if (((clsBRARIMEXCurveBase)_aryCurves[i]).Name.ToLower() == _clsUploadSettings.GFICurveName.ToLower() &&
                                    ((clsBRARIMEXCurveBase)_aryCurves[i]).CurveType == _clsUploadSettings.GFICurveType &&
                                    ((clsBRARIMEXCurveBase)_aryCurves[i]).SettingType == clsControlSetting.SettingTypes.GROUND)
                            {
                                _intGroundCurveIndex = i;
                                break;
                            }
                        }
                        if (_intGroundCurveIndex >= 0 && _intGroundCurveIndex < _aryCurves.Count)
                        {
                            /* The curve file is in the array list of curves, open it and load the data */
                            ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).LoadCurveData();
                            ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).SetValues(_clsUploadSettings);
                            // The two GRN_TIME types build the ground file from the settings
                            // alone. All other types reuse the phase curve's generated data; with
                            // the phase curve disabled the ground curve's own points give the times.
                            if (_typInternalControlType == CONTROL_TYPES.PHASE_3_452_GRN_TIME ||
                                    _typInternalControlType == CONTROL_TYPES.PHASE_3_452_GRN_TIME_V2)
                            {
                                _strGroundCurveFilename = ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).CreateUploadGrndCurveFile(true, true);
                            }
                            else
                            {
                                ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).LastGeneratedData = _intCurveIndex >= 0 ? ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LastGeneratedData : null;
                                // The ground minimum trip is scaled by 0.1 for this generator. For
                                // example, "30" becomes 3.0. The time dial is fixed at 10000.
                                double mintrip = 0.1 * double.Parse(_clsUploadSettings.GFIMinimumTrip,
                                                                        NumberStyles.Number,
                                                                        CultureInfo.InvariantCulture);
                                double timedial = 10000;
                                double multiplier = double.Parse(_clsUploadSettings.GFIMultiplier,
                                                                    NumberStyles.Number,
                                                                    CultureInfo.InvariantCulture);
                                double adder = double.Parse(_clsUploadSettings.GFIAdder,
                                                                NumberStyles.Number,
                                                                CultureInfo.InvariantCulture);
                                _strGroundCurveFilename = ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).CreateUploadGrndCurveFileOCTime(mintrip, 
                                                                                                                                                timedial, 
                                                                                                                                                multiplier, 
                                                                                                                                                adder, 
                                                                                                                                                true);
                            }
                            ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).GetValues(ref _clsUploadSettings);
                            if (!((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).LoadGroundCurveHEXUploadData(_strGroundCurveFilename))
                            {
                                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WriteCalibrationSettings: There was an error loading ground curve HEX data ... ");
                                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ErrorLoadingGroundCurveData"));
                                blnRetVal = false;
                            }
                        }
                        else
                        {
                            clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WriteCalibrationSettings: The ground curve index was larger than the array. " +
                                                        "Index: " + _intGroundCurveIndex.ToString() +
                                                        " Curve Name: " + _clsUploadSettings.GFICurveName.ToLower() +
                                                        " Curve Type: " + clsBRARIMEXCurveBase.GetCurveTypeString(_clsUploadSettings.GFICurveType));
                            ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ErrorLoadingGroundCurveData"));
                            blnRetVal = false;
                        }
                    }
                    else
                    {
                        // Used when the ground curve is not uploaded, so the group 2 and group 3
                        // byte parses still have values. The curve is RELAY number 2 with minimum
                        // trip 30 and zero delay.
                        _clsUploadSettings.GFICurveType = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                        _clsUploadSettings.GFICurveNumber = 2;
                        _clsUploadSettings.GFIDivisor = "1";
                        _clsUploadSettings.GFIMinimumTrip = "30";
                        _clsUploadSettings.GFITimeDelay = "0";
                        _clsUploadSettings.GFIScaler = "1";
                    }
                }

                /* Convert times to milliseconds */
                _clsUploadSettings.OCTimeDelay = (float.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture) * 1000).ToString("###0");
                // Seconds are converted to milliseconds, so "0.25" becomes "250". Group 2 writes
                // these as 16-bit values, so the result must fit in a short.
                _clsUploadSettings.GFITimeDelay = (float.Parse(_clsUploadSettings.GFITimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture) * 1000).ToString("###0");
                // Inrush time is sent in tenths of a second, so "1.5" becomes "15".
                // HandleReadSettings divides by 10 on the way back.
                _clsUploadSettings.InrushActiveTime = (float.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture) * 10).ToString("###0");
                _clsUploadSettings.GFIInrushActiveTime = (float.Parse(_clsUploadSettings.GFIInrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture) * 10).ToString("###0");

                /* Determine instantaneous settings */
                _clsUploadSettings.InstantaneousTrip = _clsUploadSettings.InstantaneousTrip == _clsResources.FindResourceString("Constant:Disabled") ? "0" : _clsUploadSettings.InstantaneousTrip;
                // The localized Disabled text maps to 0, which is the value the instantaneous-trip
                // bytes carry for disabled.
                _clsUploadSettings.GFIInstantaneousTrip = _clsUploadSettings.GFIInstantaneousTrip == _clsResources.FindResourceString("Constant:Disabled") ? "0" : _clsUploadSettings.GFIInstantaneousTrip;

                /* Convert time current curve values to centiseconds */
                _clsUploadSettings.Adder = (float.Parse(_clsUploadSettings.Adder, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.GFIAdder = (float.Parse(_clsUploadSettings.GFIAdder, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.Multiplier = (float.Parse(_clsUploadSettings.Multiplier, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.GFIMultiplier = (float.Parse(_clsUploadSettings.GFIMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.MinimumResponseTime = (float.Parse(_clsUploadSettings.MinimumResponseTime, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.GFIMinimumResponseTime = (float.Parse(_clsUploadSettings.GFIMinimumResponseTime, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");

                // The log shows the values after conversion, as they will be sent.
                clsEventLog.LogSettings(_clsUploadSettings, ControlTypes.THREE_PHASE_V2);

                /* Start the upload process by establishing communications with the control */
                if (blnRetVal)
                {
                    _steState = STATE.STATE_WRITE_SETTINGS_CONNECT;

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WriteCalibrationSettings: Sending Establishing Connection Command ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                    _clsResources.FindResourceString("Communications:EstablishConnection"));
                    AddEventHandlers();
                    // The same 3 second wait as in ReadPassword, so the communications layer can
                    // flag invalid settings before the connection command is sent.
                    Thread.Sleep(3000);
                    if (_clsComm.InvalidSettings == true)
                    {
                        _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                    }
                    else
                    {
                        bytMessage = new byte[1];
                        bytMessage[0] = 0xAA;
                        _clsComm.Send(bytMessage,
                                        5,
                                        false);
                    }
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// The value is stored for BuildEndOfRecordMessage. An empty string clears the password,
        /// which is then sent as eight 0xFF bytes.
        /// </summary>
        public override void WritePassword(string strPassword)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_WRITE_PASSWORD_CONNECT;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WritePassword: Writing Password ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:WrittingPassword"));

                _strPassword = strPassword;
                AddEventHandlers();

                bytMessage = new byte[1];
                bytMessage[0] = 0xC8;

                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - WritePassword: Sending Write Password Command ... ");
                _clsComm.Send(bytMessage, 
                                1, 
                                false);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }
        #endregion

        #region Private Method(s)

        /// <summary>
        /// Method that attaches the event handlers
        /// </summary>
        private void AddEventHandlers()
        {
            // Each call adds one more subscription to each event. Callers rely on a
            // RemoveEventHandlers call having run before each AddEventHandlers call, so that every
            // reply is handled once.
            try
            {
                _clsComm.DataReceived += Communications_DataReceived;
                _clsComm.ErrorOccurred += Communications_ErrorOccurred;
                _clsComm.ErrorReceived += Communications_ErrorReceived;
                _clsComm.TimeoutOccurred += Communications_TimeoutOccurred;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that build the amp calibration message
        /// </summary>
        /// <returns>The complete message to send</returns>
        private byte[] BuildAmpCalibrationMessage()
        {
            // Layout: 0x3A, then the bytes summed for the checksum (bytes 1 to 5), then the
            // checksum. Bytes 2 and 3 select the phase and byte 5 carries the value.
            byte[] bytMessage = null;
            byte bytChecksum = 0;

            try
            {
                // 7 bytes, description of message in programmers manual
                bytMessage = new byte[7];
                bytMessage[0] = 0x3A;
                bytMessage[1] = 0x01;

                switch (_phsAmpCalibrationPhase)
                {
                    case CALIBRATIONS.PHASE_A:
                        bytMessage[2] = 0x00;
                        bytMessage[3] = 0x0E;
                        break;
                    case CALIBRATIONS.PHASE_B:
                        bytMessage[2] = 0x00;
                        bytMessage[3] = 0x0F;
                        break;
                    case CALIBRATIONS.PHASE_C:
                        bytMessage[2] = 0x00;
                        bytMessage[3] = 0x10;
                        break;
                    default:
                        // Any value other than the three phases throws. The catch then returns
                        // null, which HandleWriteAmpCalibrationStartRecord passes to Send.
                        throw new Exception("clsBRARIMEXThreePhase452 - BuildAmpCalibrationMessage: Invalid Phase");
                }

                bytMessage[4] = 0x00;
                bytMessage[5] = _bytAmpCalibrationValue;

                // Calculate checksum
                for (int i = 1; i < bytMessage.Length - 1; i++)
                {
                    bytChecksum += bytMessage[i];
                }
                // The checksum is the two's complement of the byte sum, so bytes 1 through 6 add
                // to 0 modulo 256. For example, a sum of 0x25 gives a checksum of 0xDB.
                bytChecksum = (byte)(~bytChecksum + 1 & 0xFF);

                bytMessage[6] = bytChecksum;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return bytMessage;
        }

        /// <summary>
        /// Method that builds the end of record message
        /// </summary>
        /// <returns>The complete message to send</returns>
        private byte[] BuildEndOfRecordMessage()
        {
            // Layout: 0x3A, four header bytes, eight password bytes at offsets 5 to 12, then the
            // checksum at offset 13.
            byte[] bytMessage = null;
            byte[] bytPassword = null;
            byte bytChecksum = 0;

            try
            {
                // 14 bytes, description of message in programmers manual
                bytMessage = new byte[14];
                bytMessage[0] = 0x3A;
                bytMessage[1] = 0x08;
                bytMessage[2] = 0x00;
                bytMessage[3] = 0xDB;
                bytMessage[4] = 0x00;

                /* Password is 8 bytes */
                if (_strPassword != string.Empty)
                {
                    // ASCII encoding maps each character to one byte, so an 8-character password
                    // fills offsets 5 to 12 exactly.
                    bytPassword = new ASCIIEncoding().GetBytes(_strPassword);
                    Buffer.BlockCopy(bytPassword, 0, bytMessage, 5, bytPassword.Length);
                }
                else
                {
                    // No password is encoded as all 0xFF. HandleReadPassword treats a 0xFF byte as
                    // the end of the password.
                    for (int i = 0; i < PASSWORD_LENGTH; i++)
                    {
                        bytMessage[i + 5] = 0xFF;
                    }
                }

                // Calculate checksum
                for (int i = 1; i < bytMessage.Length - 1; i++)
                {
                    bytChecksum += bytMessage[i];
                }
                bytChecksum = (byte)(~bytChecksum + 1 & 0xFF);

                bytMessage[13] = bytChecksum;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }

            return bytMessage;
        }

        /// <summary>
        /// Method that handles the read amps state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleReadAmps(byte[] bytData)
        {
            // Reply bytes are little-endian pairs. For example, 0x34 followed by 0x12 gives
            // 0x1234, which is 4660.
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadAmps: Read Amps State ... ");
                clsAmpData ampData = new clsAmpData(ref _sfkState,
                                                    ControlTypes.THREE_PHASE_V2,
                                                    (ushort)(bytData[1] * 256 + bytData[0]),
                                                    (ushort)(bytData[3] * 256 + bytData[2]),
                                                    (ushort)(bytData[5] * 256 + bytData[4]),
                                                    0,
                                                    _blnReverseFaultEnabled);
                ThreadPool.QueueUserWorkItem(NotifyObserversReadAmpDataComplete, ampData);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the read amp calibration state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleReadAmpCalibration(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadAmpCalibration: Read Amp Calibration State ... ");
                // The six calibration bytes 6 to 11 are passed through unchanged after the three
                // current values.
                clsAmpData ampData = new clsAmpData(ref _sfkState,
                                                    ControlTypes.THREE_PHASE_V2,
                                                    (ushort)(bytData[1] * 256 + bytData[0]),
                                                    (ushort)(bytData[3] * 256 + bytData[2]),
                                                    (ushort)(bytData[5] * 256 + bytData[4]),
                                                    0,
                                                    0,
                                                    _blnReverseFaultEnabled,
                                                    (byte)bytData[6],
                                                    (byte)bytData[7],
                                                    (byte)bytData[8],
                                                    (byte)bytData[9],
                                                    (byte)bytData[10],
                                                    (byte)bytData[11]);
                ThreadPool.QueueUserWorkItem(NotifyObserversReadAmpDataComplete, ampData);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the read fault data connect state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleReadFaultDataConnect(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadFaultDataConnect: Read Fault Data Connect State ... ");
                // On the first byte, 0xAB proceeds and 0xAC is a control error. The memory-error
                // check looks at the second byte instead, so it is reached only when the first
                // byte is neither of those values.
                if (bytData[0] == 0xAB)
                {
                    // The state must change before the request is sent, so the fault reply is
                    // routed to HandleReadFaultData rather than back to this method.
                    _steState = STATE.STATE_READ_FAULT_DATA;

                    AddEventHandlers();

                    bytMessage = new byte[1];
                    bytMessage[0] = 0xB7;

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadFaultDataConnect: Sending Request for fault data ... ");
                    _clsComm.Send(bytMessage,
                                    10,
                                    true);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadFaultDataConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadFaultDataConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the read fault data state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleReadFaultData(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadFaultData: Read Fault Data State ... ");
                // Four little-endian 16-bit values come from bytes 0 to 7, and byte 8 is passed on
                // as a single value.
                clsFaultData filFaults = new clsFaultData(ref _sfkState,
                                                            ControlTypes.THREE_PHASE_V2,
                                                            bytData[1] * 256 + bytData[0],
                                                            bytData[3] * 256 + bytData[2],
                                                            bytData[5] * 256 + bytData[4],
                                                            bytData[7] * 256 + bytData[6],
                                                            bytData[8],
                                                            _blnReverseFaultEnabled);

                ThreadPool.QueueUserWorkItem(NotifyObserversReadFaultDataComplete, filFaults);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the read firmware state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleReadFirmware(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadFirmware: Read Firmware State ... ");
                // Byte 2 is the major part and byte 1 the minor part. For example, bytes 3 and 5
                // give (300 + 5) / 100 = "3.05".
                _strFirmwareVersion = (((bytData[2] * 100F) + bytData[1]) / 100F).ToString("f2");
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadFirmware: Firmware is: " + _strFirmwareVersion);

                // The state is reset before observers are told, so any reply that comes later is
                // not routed as firmware data.
                ResetState();
                ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                _clsResources.FindResourceString("Communications:FirmwareVersion").Replace("FIRMWARE_VERSION", _strFirmwareVersion));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayFirmware, _strFirmwareVersion);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the reset fault counter connect state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleResetFaultCounterConnect(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleResetFaultCounterConnect: Reset Fault Counter Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_RESET_FAULT_COUNTER;

                    AddEventHandlers();

                    bytMessage = new byte[1];
                    bytMessage[0] = 0xCF;

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleResetFaultCounterConnect: Sending Reset Fault Counter Command ... ");
                    _clsComm.Send(bytMessage,
                                    1,
                                    false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleResetFaultCounterConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleResetFaultCounterConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the reset fault counter state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleResetFaultCounter(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleResetFaultCounter: Reset Fault Counter State ... ");
                // The reset command is sent a second time after the control echoes it. Observers
                // are told it completed without waiting for the reply to that send.
                if (bytData[0] == 0xCF)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleResetFaultCounter: Reset Fault Counter was successful");

                    bytMessage = new byte[1];
                    bytMessage[0] = 0xCF;

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleResetFaultCounter: Sending Reset Fault Counter Command ... ");
                    _clsComm.Send(bytMessage, 1, false);

                    ThreadPool.QueueUserWorkItem(NotifyObserversResetFaultCounterComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the read password connect state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleReadPasswordConnect(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadPasswordConnect: Read Password Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_READ_PASSWORD;

                    AddEventHandlers();

                    bytMessage = new byte[1];
                    bytMessage[0] = 0xB8;

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadPasswordConnect: Sending Read Password Command ... ");
                    _clsComm.Send(bytMessage,
                                    9,
                                    false);
                }
                else if (bytData[0] == 0xA6)
                {
                    /* Control has invalid settings so it entered into falut mode again */
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadPasswordConnect: Invalid Settings received. Send connect command again ... ");
                    AddEventHandlers();
                    _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadPasswordConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadPasswordConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the read password state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleReadPassword(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytPassword = null;
            int intCounter = 0;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadPassword: Read Password State ... ");

                /* We request 8 bytes, the device returns 9 it's not clear why */
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadPassword: Checking if password is set ... ");
                // The last byte is excluded because the control returns 9 bytes for an 8-byte
                // request. Counting stops at the first 0xFF.
                for (int i = 0; i < bytData.Length - 1; i++)
                {
                    if (bytData[i] == 255)
                    {
                        break;
                    }
                    else
                    {
                        intCounter++;
                    }
                }
                // The password counts as set only when all 8 bytes come before any 0xFF. Fewer
                // bytes count as not set.
                if (intCounter == PASSWORD_LENGTH)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadPassword: Password is set ... ");
                    _blnUsePassword = true;

                    bytPassword = new byte[bytData.Length - 1];
                    // All bytes except the last are copied, so the password string is always 8
                    // characters.
                    Buffer.BlockCopy(bytData, 0, bytPassword, 0, bytPassword.Length);
                    _strCurrentPassword = Encoding.ASCII.GetString(bytPassword).TrimEnd('\0');
                }
                else
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadPassword: Password is not set ... ");
                    _blnUsePassword = false;
                    _strCurrentPassword = string.Empty;
                }

                ThreadPool.QueueUserWorkItem(NotifyObserversGetPasswordComplete);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that Handles the read settings state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleReadSettings(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleReadSettings: Read Settings State ... ");
                // A fresh object replaces the cached settings, so RetrieveUserSetting returns the
                // device values from then on.
                _clsSettings = new clsSettings();
                _clsSettings.ControlType = ControlTypes.THREE_PHASE_V2;
                _clsSettings.CurveNumber = bytData[1];
                if (_clsSettings.CurveNumber < 0)
                {
                    _clsSettings.CurveNumber = 0;
                }
                _clsSettings.InrushMinimumTripMultiplier = bytData[3].ToString();
                // Tenths of a second are converted to seconds. For example, 15 becomes "1.5".
                _clsSettings.InrushActiveTime = (((bytData[4] + (bytData[5] * 256)) / 10F)).ToString(CultureInfo.InvariantCulture);
                _clsSettings.CurveType = DetermineCurveType(bytData[6]);
                _clsSettings.Divisor = bytData[7].ToString();
                _clsSettings.Scaler = bytData[8].ToString();
                // A scaler of 0 is replaced by 1 so the division below never divides by zero.
                if (byte.Parse(_clsSettings.Scaler, NumberStyles.Number, CultureInfo.InvariantCulture) == 0)
                {
                    _clsSettings.Scaler = "1";
                }
                // The minimum trip is raw / scaler * divisor. For example, raw 60 with scaler 2
                // and divisor 1 gives 30.
                _clsSettings.MinimumTrip = (bytData[9] /
                                                (float)byte.Parse(_clsSettings.Scaler, NumberStyles.Number, CultureInfo.InvariantCulture) *
                                                byte.Parse(_clsSettings.Divisor, NumberStyles.Number, CultureInfo.InvariantCulture)).ToString();
                if (_clsSettings.CurveType == clsBRARIMEXCurveBase.CurveTypes.FUSE)
                {
                    // For fuse curves the value is divided by 2.2. The 1e-05 guards truncation
                    // against float error, so 66 gives 30 and not 29.
                    _clsSettings.MinimumTrip = Math.Truncate(float.Parse(_clsSettings.MinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture) / 2.2 + 1e-05).ToString();
                }
                _clsSettings.GFITimeDelay = (((bytData[10] + (bytData[11] * 256)) / 1000F)).ToString(CultureInfo.InvariantCulture);
                _clsSettings.OCTimeDelay = (((bytData[12] + (bytData[13] * 256)) / 1000F)).ToString(CultureInfo.InvariantCulture);
                _clsSettings.InstantaneousTrip = (bytData[16] + (bytData[17] * 256)).ToString();
                // The bits of byte 18 match the config byte in upload group 2: 1 is ground
                // enabled, 2 is overcurrent enabled, 4 is reverse fault data.
                _clsSettings.GFIDisabled = (bytData[18] & 1) == 0;
                _clsSettings.UploadGroundCurve = !_clsSettings.GFIDisabled;
                _clsSettings.OCDisabled = (bytData[18] & 2) == 0;
                // With overcurrent disabled the curve type becomes DISABLED.
                // WriteCalibrationSettings then skips the phase curve and sends placeholders.
                if (_clsSettings.OCDisabled == true)
                {
                    _clsSettings.CurveType = clsBRARIMEXCurveBase.CurveTypes.DISABLED;
                    _clsSettings.CurveNumber = 0;
                }
                _clsSettings.ReverseFaultData = (bytData[18] & 4) > 0;
                // The cached flag is passed to later amp and fault decodes.
                _blnReverseFaultEnabled = _clsSettings.ReverseFaultData;
                // The ground formula divides the raw value by byte 21, the scaler, and multiplies
                // it by byte 20, the divisor. A zero or negative result is replaced by "1".
                _clsSettings.GFIMinimumTrip = (bytData[19] / (float)bytData[21] * bytData[20]).ToString();
                if (float.Parse(_clsSettings.GFIMinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture) <= 0)
                {
                    _clsSettings.GFIMinimumTrip = "1";
                }
                _clsSettings.GFIScaler = bytData[21].ToString();
                _clsSettings.GFIDivisor = bytData[20].ToString();
                _clsSettings.GFIInstantaneousTrip = (bytData[22] + (bytData[23] * 256)).ToString();
                _clsSettings.GFIInrushMinimumTripMultiplier = bytData[24].ToString();
                if (int.Parse(_clsSettings.GFIInrushMinimumTripMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture) <= 0)
                {
                    _clsSettings.GFIInrushMinimumTripMultiplier = "1";
                }
                _clsSettings.GFIInrushActiveTime = (((bytData[25] + (bytData[26] * 256)) / 10F)).ToString(CultureInfo.InvariantCulture);
                _clsSettings.GFICurveNumber = bytData[27];

                // Only replies of 38 bytes or more carry the ground curve type and the curve
                // parameters in bytes 28 to 36.
                if (bytData.Length >= 38)
                {
                    _clsSettings.GFICurveType = DetermineCurveType(bytData[28]);
                    // A disabled ground curve is shown as RELAY 2, matching the defaults that
                    // WriteCalibrationSettings sends when no ground curve is uploaded.
                    if (_clsSettings.GFICurveType == clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                    {
                        _clsSettings.GFICurveType = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                        _clsSettings.GFICurveNumber = 2;
                    } 
                    // Values in hundredths are converted back to the units the user enters. For
                    // example, 35 becomes "0.35".
                    _clsSettings.GFIAdder = ((bytData[29] + (bytData[30] * 256)) / 100F).ToString(CultureInfo.InvariantCulture);
                    _clsSettings.GFIMultiplier = (bytData[31] / 100F).ToString(CultureInfo.InvariantCulture);
                    _clsSettings.GFIMinimumResponseTime = (bytData[32] / 100F).ToString(CultureInfo.InvariantCulture);
                    _clsSettings.Adder = ((bytData[33] + (bytData[34] * 256)) / 100F).ToString(CultureInfo.InvariantCulture);
                    _clsSettings.Multiplier = (bytData[35] / 100F).ToString(CultureInfo.InvariantCulture);
                    _clsSettings.MinimumResponseTime = (bytData[36] / 100F).ToString(CultureInfo.InvariantCulture);
                    if (_clsSettings.GFICurveType == clsBRARIMEXCurveBase.CurveTypes.FUSE)
                    {
                        _clsSettings.GFIMinimumTrip = Math.Truncate(float.Parse(_clsSettings.GFIMinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture) / 2.2 + 1e-05).ToString();
                    }
                }
                else
                {
                    // "-1" marks parameters the shorter reply did not contain.
                    _clsSettings.GFICurveNumber = -1;
                    _clsSettings.GFIAdder = "-1";
                    _clsSettings.GFIMultiplier = "-1";
                    _clsSettings.GFIMinimumResponseTime = "-1";
                    _clsSettings.Adder = "-1";
                    _clsSettings.Multiplier = "-1";
                    _clsSettings.MinimumResponseTime = "-1";
                }

                ThreadPool.QueueUserWorkItem(NotifyObserversReadSettingsComplete);
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the write amp calibration connect state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleWriteAmpCalibrationConnect(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationConnect: Write Amp Calibration Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    // Calibration write sequence: connect, start of record, value message, end of
                    // record.
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_START_OF_RECORD;

                    AddEventHandlers();

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationConnect: Sending Amp Calibration Start Of Record ... ");
                    _clsComm.Send(_clsComm.START_OF_RECORD,
                                    2,
                                    false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }

            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the write amp calibration start record state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleWriteAmpCalibrationStartRecord(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record State ... ");
                // Both bytes must match: 0xAB followed by 0xA9.
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record was successful ... ");
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION;

                    AddEventHandlers();

                    bytMessage = BuildAmpCalibrationMessage();

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationStartRecord: Sending New Amp Calibration Value ... ");
                    _clsComm.Send(bytMessage,
                                    2,
                                    false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationStartRecord: WriteAmp Calibration Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the write amp calibration state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleWriteAmpCalibration(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibration: Write Amp Calibration State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibration: Write Amp Calibration Value was successful ... ");
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD;

                    AddEventHandlers();

                    // The message built here is not used. The end-of-record constant is what gets
                    // sent.
                    BuildEndOfRecordMessage();

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibration: Sending Amp Calibration End Of Record ... ");
                    _clsComm.Send(_clsComm.END_OF_RECORD,
                                    1,
                                    false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the write amp calibration end record state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleWriteAmpCalibrationEndRecord(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record State ... ");
                if (bytData[0] == 0xAB)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was successful ... ");

                    // The delay comes from the CalibrationRestartDelay app setting and is parsed
                    // as milliseconds. A missing key throws here, before observers are told the
                    // write completed.
                    Thread.Sleep(int.Parse(ConfigurationManager.AppSettings["CalibrationRestartDelay"].ToString(), 
                                                       NumberStyles.Number, 
                                                       CultureInfo.InvariantCulture));
                    ThreadPool.QueueUserWorkItem(NotifyObserversWriteAmpCalibrationComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the write password connect state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleWritePasswordConnect(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordConnect: Write Password Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_WRITE_PASSWORD_START_OF_RECORD;

                    AddEventHandlers();

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordConnect: Sending Password Start Of Record ... ");
                    _clsComm.Send(_clsComm.START_OF_RECORD,
                                    2,
                                    false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the write password start of record state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleWritePasswordStartRecord(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordStartRecord: Write Password Start Of Record State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordStartRecord: Write Password Start Of Record was successful ... ");
                    _steState = STATE.STATE_WRITE_PASSWORD;

                    AddEventHandlers();

                    // The password travels in the data message built by BuildEndOfRecordMessage.
                    // The end of record itself is sent as the fixed constant in
                    // HandleWritePassword.
                    bytMessage = BuildEndOfRecordMessage();

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordStartRecord: Sending New Password ... ");
                    _clsComm.Send(bytMessage,
                                    2,
                                    false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordStartRecord: Write Password Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordStartRecord: Write Password Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the write password state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleWritePassword(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePassword: Write Password State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePassword: Write Password was successful ... ");
                    _steState = STATE.STATE_WRITE_PASSWORD_END_OF_RECORD;

                    AddEventHandlers();

                    BuildEndOfRecordMessage();

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePassword: Sending Password End OF Record ... ");
                    _clsComm.Send(_clsComm.END_OF_RECORD,
                                    1,
                                    false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePassword: Write New Password was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePassword: Write New Password was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that handles the write password end of record state
        /// </summary>
        /// <param name="bytData">Data received from device</param>
        private void HandleWritePasswordEndRecord(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordEndRecord: Write Password End Of Record State ... ");
                if (bytData[0] == 0xAB)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordEndRecord: Write Password End Of Record was successful ... ");

                    if (_strPassword != string.Empty)
                    {
                        _blnUsePassword = true;
                        _strCurrentPassword = _strPassword;
                    }
                    else
                    {
                        _blnUsePassword = false;
                        _strCurrentPassword = string.Empty;
                    }
                    ThreadPool.QueueUserWorkItem(NotifyObserversSetPasswordComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordEndRecord: Write Password End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWritePasswordEndRecord: Write Password End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// First reply of the settings write. On 0xAB it sends the erase command.
        /// </summary>
        private void HandleWriteSettingsConnect(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsConnect: Write Settings Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_ERASE_SETTINGS;

                    AddEventHandlers();

                    bytMessage = new byte[1];
                    bytMessage[0] = 0xC1;

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsConnect: Sending Erase Settings Command ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                    _clsResources.FindResourceString("Communications:ErasingSettings"));
                    _clsComm.Send(bytMessage,
                                    1,
                                    false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// An echoed 0xC1 makes it send the erase again and stay in this state. A 0xA6 reply moves
        /// on to a reconnect before the write command.
        /// </summary>
        private void HandleEraseSettings(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleEraseSettings: Erase Settings State ... ");
                if (bytData[0] == 0xC1)
                {
                    AddEventHandlers();

                    bytMessage = new byte[1];
                    bytMessage[0] = 0xC1;

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleEraseSettings: Sending Erase Settings Command Again ... ");
                    _clsComm.Send(bytMessage, 
                                    1, 
                                    false);
                }
                else if (bytData[0] == 0xA6)
                {
                    // Control has invalid settings so it entered into falut mode again
                    _steState = STATE.STATE_WRITE_SETTINGS_RECONNECT;

                    AddEventHandlers();

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleEraseSettings: Reconnecting ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, 
                                                    _clsResources.FindResourceString("Communications:EstablishConnection"));
                    bytMessage = new byte[1];
                    bytMessage[0] = 0xAA;

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleEraseSettings: Sending Establishing Connection Command ... ");
                    _clsComm.Send(bytMessage, 
                                    2, 
                                    false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleEraseSettings: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleEraseSettings: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// After the reconnect, the write settings command is sent. The next reply decides whether
        /// a curve or the settings go first.
        /// </summary>
        private void HandleWriteSettingsReconnect(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsReconnect: Write Settings Reconnect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_WRITE_SETTINGS_COMMAND;

                    AddEventHandlers();

                    bytMessage = new byte[1];
                    bytMessage[0] = 0xA4;

                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));

                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsReconnect: Sending Write Settings Command ... ");
                    _clsComm.Send(bytMessage,
                                    1,
                                    false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsReconnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsReconnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Relies on _intCurveIndex set by WriteCalibrationSettings whenever the curve type is not
        /// DISABLED.
        /// </summary>
        private void HandleWriteSettingsCommand(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            int intTotalCurveBytes = 0;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsCommand: Write Settings Command State ... ");
                if (bytData[0] == 0xAB)
                {
                    // Wrote the settings command, start with the curve if one needs to be uploaded
                    if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                    {
                        _steState = STATE.STATE_UPLOAD_CURVE;

                        // The total byte count sizes the progress display. _intBytesUploaded
                        // counts up toward it.
                        intTotalCurveBytes = ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).TotalCurveBytes;
                        ThreadPool.QueueUserWorkItem(NotifyObserversDisplayCurveProgress, intTotalCurveBytes);

                        AddEventHandlers();

                        ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingCurveData"));

                        clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsCommand: Sending Start Of Record ... ");
                        _clsComm.Send(_clsComm.START_OF_CURVE_RECORD,
                                        2,
                                        false);
                    }
                    else
                    {
                        _steState = STATE.STATE_UPLOAD_SETTINGS;

                        AddEventHandlers();

                        // upload settings
                        clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsCommand: Sending Upload Settings Start Command  ... ");
                        _clsComm.Send(_clsComm.START_OF_RECORD,
                                        2,
                                        false);
                    }
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsCommand: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsCommand: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers,
                                                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Sends one line of curve data per acknowledgement. An empty line means the curve is
        /// finished, and the sequence moves to the ground curve or the settings.
        /// </summary>
        private void HandleWriteSettingsUploadCurve(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            string strHexData = string.Empty;
            byte[] bytMessage = null;
            int intIndex = 0;
            int intTotalBytes = 0;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Writing Curve Data ... ");
                if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    // Progress is reported before the count is increased, so each update reflects
                    // the lines the control has already acknowledged.
                    ThreadPool.QueueUserWorkItem(NotifyObserversUpdateProgress, _intBytesUploaded);
                    strHexData = ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).GetUploadCurveData(_intCurveCurrentIndex);
                    // The cursor advances even on the final empty line. A new upload must reset
                    // it, which WriteCalibrationSettings does.
                    _intCurveCurrentIndex++;
                    if (strHexData != string.Empty)
                    {
                        AddEventHandlers();

                        _intBytesUploaded += (strHexData.Length / 2);

                        // Two hex characters make one byte, so a line of "3A0100" gives 3 bytes.
                        bytMessage = new byte[strHexData.Length / 2];

                        intIndex = 0;
                        for (int i = 0; i < strHexData.Length; i += 2)
                        {
                            bytMessage[intIndex] = byte.Parse(strHexData.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            intIndex++;
                        }

                        /* Send Next Part of Curve File */
                        clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Sending next line of curve data... ");
                        _clsComm.Send(bytMessage,
                                        2,
                                        false);
                    }
                    else
                    {
                        /* Close the progress bar */
                        NotifyObserversCloseProgress();

                        /* We are at end of curve file, check if we need to upload the ground curve, if not upload the settings */
                        if (_clsUploadSettings.UploadGroundCurve == true)
                        {
                            /* Upload the ground curve */
                            _steState = STATE.STATE_UPLOAD_GROUND_CURVE;

                            /* Reset the bytes counter */
                            _intBytesUploaded = 0;

                            intTotalBytes = ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).TotalGroundCurveBytes;
                            ThreadPool.QueueUserWorkItem(NotifyObserversDisplayGroundCurveProgress, intTotalBytes);

                            AddEventHandlers();

                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingGroundCurveData"));

                            clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Sending Start Of Record ... ");
                            _clsComm.Send(_clsComm.START_OF_CURVE_RECORD,
                                            2,
                                            false);
                        }
                        else
                        {
                            _steState = STATE.STATE_UPLOAD_SETTINGS;

                            AddEventHandlers();

                            /* Upload the settings */
                            clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Sending Upload Settings Start Command  ... ");
                            _clsComm.Send(_clsComm.START_OF_RECORD,
                                            2,
                                            false);
                        }
                    }
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Same line-by-line protocol as the phase curve, using the ground cursor and data. When
        /// the line is empty, the settings upload starts.
        /// </summary>
        private void HandleWriteSettingsUploadGroundCurve(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            string strHexData = string.Empty;
            byte[] bytMessage = null;
            int intIndex = 0;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadGroundCurve: Writing Curve Data ... ");
                if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadGroundCurve: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadGroundCurve: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadGroundCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadGroundCurve: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    ThreadPool.QueueUserWorkItem(NotifyObserversUpdateProgress, _intBytesUploaded);
                    strHexData = ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).GetUploadGroundCurveData(_intGroundCurveCurrentIndex);
                    _intGroundCurveCurrentIndex++;
                    if (strHexData != string.Empty)
                    {
                        AddEventHandlers();

                        _intBytesUploaded += (strHexData.Length / 2);

                        bytMessage = new byte[strHexData.Length / 2];

                        intIndex = 0;
                        for (int i = 0; i < strHexData.Length; i += 2)
                        {
                            bytMessage[intIndex] = byte.Parse(strHexData.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            intIndex++;
                        }

                        /* Send Next Part of Curve File */
                        clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadGroundCurve: Sending next line of ground curve data... ");
                        _clsComm.Send(bytMessage,
                                        2,
                                        false);
                    }
                    else
                    {
                        /* Close the progress bar */
                        NotifyObserversCloseProgress();

                        /* We are at end of curve file, upload the settings */
                        _steState = STATE.STATE_UPLOAD_SETTINGS;

                        AddEventHandlers();

                        /* Upload the settings */
                        clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Sending Upload Settings Start Command  ... ");
                        _clsComm.Send(_clsComm.START_OF_RECORD,
                                        2,
                                        false);
                    }
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Each acknowledgement sends the next settings group: group 1, group 2, group 3, then end
        /// of record. _ussState moves forward before each send, so the next reply picks the
        /// following group.
        /// </summary>
        private void HandleWriteSettingsUploadUploadSettings(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);
            byte[] bytMessage = null;
            byte bytChecksum = 0;
            int intConfig = 0;

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Writing Curve Data ... ");
                if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    // The checksum starts at 0 and only one group is built per call, so each
                    // message's checksum covers only its own bytes.
                    AddEventHandlers();

                    switch (_ussState)
                    {
                        case UPLOAD_SETTINGS_STATE.GROUP_1:
                            bytMessage = new byte[15];
                            bytMessage[0] = 0x3A;
                            bytMessage[1] = 0x09;
                            bytMessage[2] = 0x00;
                            bytMessage[3] = 0x96;
                            bytMessage[4] = 0x00;
                            bytMessage[5] = (byte)_clsUploadSettings.CurveNumber;
                            bytMessage[6] = 0x00;
                            bytMessage[7] = byte.Parse(_clsUploadSettings.InrushMinimumTripMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture);
                            // 16-bit values go low byte first, then high byte, the same order
                            // HandleReadSettings decodes.
                            bytMessage[8] = (byte)short.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[9] = (byte)(short.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[10] = DetermineCurveID(_clsUploadSettings.CurveType);
                            // A divisor or scaler below 1 is sent as 1. Values above 255 fail to
                            // parse as a byte.
                            bytMessage[11] = int.Parse(_clsUploadSettings.Divisor, NumberStyles.Number, CultureInfo.InvariantCulture) < 1 ? (byte)1 : byte.Parse(_clsUploadSettings.Divisor, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[12] = int.Parse(_clsUploadSettings.Scaler, NumberStyles.Number, CultureInfo.InvariantCulture) < 1 ? (byte)1 : byte.Parse(_clsUploadSettings.Scaler, NumberStyles.Number, CultureInfo.InvariantCulture);
                            // The minimum trip must already be a whole number from 0 to 255. A
                            // decimal string fails to parse as a byte.
                            bytMessage[13] = byte.Parse(_clsUploadSettings.MinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture);

                            for (int i = 1; i < bytMessage.Length - 1; i++)
                            {
                                bytChecksum += bytMessage[i];
                            }
                            bytChecksum = (byte)(~bytChecksum + 1 & 0xFF);

                            bytMessage[14] = bytChecksum;

                            _ussState = UPLOAD_SETTINGS_STATE.GROUP_2;

                            clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Sending Group 1 Data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytMessage,
                                            2,
                                            false);
                            break;
                        case UPLOAD_SETTINGS_STATE.GROUP_2:
                            if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                            {
                                // These bits must match the decode of byte 18 in
                                // HandleReadSettings: 0x02 for overcurrent, 0x01 for ground, 0x04
                                // for reverse fault data.
                                intConfig |= 0x02;
                            }
                            if (_clsUploadSettings.UploadGroundCurve == true)
                            {
                                intConfig |= 0x01;
                            }
                            if (_clsUploadSettings.ReverseFaultData == true)
                            {
                                intConfig |= 0x04;
                            }

                            bytMessage = new byte[24];
                            bytMessage[0] = 0x3A;
                            bytMessage[1] = 0x12;
                            bytMessage[2] = 0x00;
                            bytMessage[3] = 0x9F;
                            bytMessage[4] = 0x00;
                            // The delays are already in milliseconds from
                            // WriteCalibrationSettings. For example, 250 is sent as 0xFA, 0x00.
                            bytMessage[5] = (byte)short.Parse(_clsUploadSettings.GFITimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[6] = (byte)(short.Parse(_clsUploadSettings.GFITimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[7] = (byte)short.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[8] = (byte)(short.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[9] = 0x00;
                            bytMessage[10] = 0x00;
                            bytMessage[11] = (byte)short.Parse(_clsUploadSettings.InstantaneousTrip, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[12] = (byte)(short.Parse(_clsUploadSettings.InstantaneousTrip, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[13] = (byte)intConfig;
                            bytMessage[14] = byte.Parse(_clsUploadSettings.GFIMinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[15] = int.Parse(_clsUploadSettings.GFIDivisor, NumberStyles.Number, CultureInfo.InvariantCulture) < 1 ? (byte)1 : byte.Parse(_clsUploadSettings.GFIDivisor, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[16] = int.Parse(_clsUploadSettings.GFIScaler, NumberStyles.Number, CultureInfo.InvariantCulture) < 1 ? (byte)1 : byte.Parse(_clsUploadSettings.GFIScaler, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[17] = (byte)short.Parse(_clsUploadSettings.GFIInstantaneousTrip, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[18] = (byte)(short.Parse(_clsUploadSettings.GFIInstantaneousTrip, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[19] = byte.Parse(_clsUploadSettings.GFIInrushMinimumTripMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[20] = (byte)short.Parse(_clsUploadSettings.GFIInrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[21] = (byte)(short.Parse(_clsUploadSettings.GFIInrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[22] = (byte)_clsUploadSettings.GFICurveNumber;

                            for (int i = 1; i < bytMessage.Length - 1; i++)
                            {
                                bytChecksum += bytMessage[i];
                            }
                            bytChecksum = (byte)(~bytChecksum + 1 & 0xFF);
                            bytMessage[bytMessage.Length - 1] = bytChecksum;

                            _ussState = UPLOAD_SETTINGS_STATE.GROUP_3;

                            clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Sending Group 2 Data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytMessage,
                                            2,
                                            false);
                            break;
                        case UPLOAD_SETTINGS_STATE.GROUP_3:
                            bytMessage = new byte[15];
                            bytMessage[0] = 0x3A;
                            bytMessage[1] = 0x09;
                            bytMessage[2] = 0x00;
                            bytMessage[3] = 0xB1;
                            bytMessage[4] = 0x00;
                            bytMessage[5] = DetermineCurveID(_clsUploadSettings.GFICurveType);
                            // The adders were scaled by 100 beforehand and go out as 16-bit
                            // values. The multipliers and response times go out as single bytes.
                            bytMessage[6] = (byte)short.Parse(_clsUploadSettings.GFIAdder, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[7] = (byte)(short.Parse(_clsUploadSettings.GFIAdder, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[8] = (byte)short.Parse(_clsUploadSettings.GFIMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[9] = (byte)short.Parse(_clsUploadSettings.GFIMinimumResponseTime, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[10] = (byte)short.Parse(_clsUploadSettings.Adder, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[11] = (byte)(short.Parse(_clsUploadSettings.Adder, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[12] = (byte)short.Parse(_clsUploadSettings.Multiplier, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[13] = (byte)short.Parse(_clsUploadSettings.MinimumResponseTime, NumberStyles.Number, CultureInfo.InvariantCulture);
                            for (int i = 1; i < bytMessage.Length - 1; i++)
                            {
                                bytChecksum += bytMessage[i];
                            }
                            bytChecksum = (byte)(~bytChecksum + 1 & 0xFF);
                            bytMessage[bytMessage.Length - 1] = bytChecksum;

                            _ussState = UPLOAD_SETTINGS_STATE.COMPLETE;

                            clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Sending Group 3 Data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytMessage,
                                            2,
                                            false);
                            break;
                        // The last acknowledgement sends end of record and moves to the complete
                        // state, so the final reply goes to HandleWriteSettingsComplete.
                        case UPLOAD_SETTINGS_STATE.COMPLETE:
                            _steState = STATE.STATE_WRITE_SETTINGS_COMPLETE;
                            _ussState = UPLOAD_SETTINGS_STATE.NONE;

                            clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Sending End Of Record ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(_clsComm.END_OF_RECORD,
                                            1,
                                            false);
                            break;
                    } // END OF SWITCH
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadUploadSettings: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// The settings write counts as finished only when the end of record is acknowledged with
        /// 0xAB.
        /// </summary>
        private void HandleWriteSettingsComplete(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsComplete: Writing Curve Data ... ");
                if (bytData[0] == 0xAB)
                {
                    ThreadPool.QueueUserWorkItem(NotifyObserversWriteSettingsComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsComplete: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsComplete: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsComplete: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsComplete: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError,
                                                    _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else
                {
                    clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsComplete: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, 
                                                    _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that processes the data after a command is received from device
        /// </summary>
        /// <param name="bytData">Received from device</param>
        private void ProcessData(byte[] bytData)
        {
            clsLogging clsEventLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsEventLog.LogMessage("clsBRARIMEXThreePhase452 - ProcessData: Processing Data ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ProcessingData"));

                // Any state without a case, including the state set after a firmware read, throws
                // and is logged. The reply is then dropped.
                switch (_steState)
                {
                    case STATE.STATE_READ_AMPS:
                        {
                            HandleReadAmps(bytData);
                            break;
                        }
                    case STATE.STATE_READ_AMP_CALIBRATION:
                        {
                            HandleReadAmpCalibration(bytData);
                            break;
                        }
                    case STATE.STATE_READ_FAULT_DATA_CONNECT:
                        {
                            HandleReadFaultDataConnect(bytData);
                            break;
                        }
                    case STATE.STATE_READ_FAULT_DATA:
                        {
                            HandleReadFaultData(bytData);
                            break;
                        }
                    case STATE.STATE_RESET_FAULT_COUNTER_CONNECT:
                        {
                            HandleResetFaultCounterConnect(bytData);
                            break;
                        }
                    case STATE.STATE_RESET_FAULT_COUNTER:
                        {
                            HandleResetFaultCounter(bytData);
                            break;
                        }
                    case STATE.STATE_READ_FIRMWARE:
                        {
                            HandleReadFirmware(bytData);
                            break;
                        }
                    case STATE.STATE_READ_PASSWORD_CONNECT:
                        {
                            HandleReadPasswordConnect(bytData);
                            break;
                        }
                    case STATE.STATE_READ_PASSWORD:
                        {
                            HandleReadPassword(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_AMP_CALIBRATION_CONNECT:
                        {
                            HandleWriteAmpCalibrationConnect(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_AMP_CALIBRATION_START_OF_RECORD:
                        {
                            HandleWriteAmpCalibrationStartRecord(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_AMP_CALIBRATION:
                        {
                            HandleWriteAmpCalibration(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD:
                        {
                            HandleWriteAmpCalibrationEndRecord(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_PASSWORD_CONNECT:
                        {
                            HandleWritePasswordConnect(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_PASSWORD_START_OF_RECORD:
                        {
                            HandleWritePasswordStartRecord(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_PASSWORD:
                        {
                            HandleWritePassword(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_PASSWORD_END_OF_RECORD:
                        {
                            HandleWritePasswordEndRecord(bytData);
                            break;
                        }
                    case STATE.STATE_READ_SETTINGS:
                        {
                            HandleReadSettings(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_SETTINGS_CONNECT:
                        {
                            HandleWriteSettingsConnect(bytData);
                            break;
                        }
                    case STATE.STATE_ERASE_SETTINGS:
                        {
                            HandleEraseSettings(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_SETTINGS_RECONNECT:
                        {
                            HandleWriteSettingsReconnect(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_SETTINGS_COMMAND:
                        {
                            HandleWriteSettingsCommand(bytData);
                            break;
                        }
                    case STATE.STATE_UPLOAD_CURVE:
                        {
                            HandleWriteSettingsUploadCurve(bytData);
                            break;
                        }
                    case STATE.STATE_UPLOAD_GROUND_CURVE:
                        {
                            HandleWriteSettingsUploadGroundCurve(bytData);
                            break;
                        }
                    case STATE.STATE_UPLOAD_SETTINGS:
                        {
                            HandleWriteSettingsUploadUploadSettings(bytData);
                            break;
                        }
                    case STATE.STATE_WRITE_SETTINGS_COMPLETE:
                        {
                            HandleWriteSettingsComplete(bytData);
                            break;
                        }
                    default:
                        {
                            throw new Exception("clsBRARIMEXThreePhase452 - ProcessData: Invalid State");
                        }

                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        /// <summary>
        /// Method that detaches the event handlers
        /// </summary>
        private void RemoveEventHandlers()
        {
            try
            {
                // Removing a handler that is not subscribed does nothing, so calling this twice is
                // harmless.
                _clsComm.DataReceived -= Communications_DataReceived;
                _clsComm.ErrorOccurred -= Communications_ErrorOccurred;
                _clsComm.ErrorReceived -= Communications_ErrorReceived;
                _clsComm.TimeoutOccurred -= Communications_TimeoutOccurred;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
            }
        }

        #endregion
    }
}
