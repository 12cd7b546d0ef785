using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using VelriZa.ErrorHandling;
using VelriZa.State;
using ESetIII.Classes.BaseClasses;
using ESetIII.Properties;

namespace ESetIII.Classes.Controls
{
    public sealed class clsBRARIMEXSinglePhaseType3 : clsBRARIMEXBase
    {
        #region constructors

        public clsBRARIMEXSinglePhaseType3(ref clsState sfkState, ref clsResources clsResource, ref clsCommunications clsComm, ControlTypes typ, ArrayList aryDefaultSettings, ArrayList aryCurvesSettings)
            : base(ref sfkState, ref clsResource, ref clsComm, typ, aryDefaultSettings, aryCurvesSettings)
        {
        }

        #endregion

        #region eventhandlers

        /// <summary>
        /// Handlers are detached before processing. Each state handler re-attaches them just before
        /// its next Send, so exactly one subscription is active for each request and reply.
        /// </summary>
        private void Communications_DataReceived(byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - Communications_DataReceived: Data Received ... ");
                // This must run before ProcessData. The handlers re-subscribe inside ProcessData,
                // and detaching afterwards would drop that new subscription.
                RemoveEventHandlers();
                ProcessData(bytData);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void Communications_ErrorOccurred(String strMessage)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - Communications_ErrorOccurred: Error Occurred ... ");
                RemoveEventHandlers();
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, strMessage);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void Communications_ErrorReceived(String strMessage)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - Communications_ErrorReceived: Error Received ... ");
                RemoveEventHandlers();
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, strMessage);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// This handler unsubscribes itself first so that it fires once per
        /// InvalidSettingsReceived, then resends the connect command.
        /// </summary>
        private void Communications_InvalidSettings()
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - Communications_InvalidSettings: Invalid Settings Received ... ");
                _clsComm.InvalidSettingsReceived -= Communications_InvalidSettings;
                bytMessage = new Byte[1] { 0xAA };
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - Communications_InvalidSettings: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytMessage, 2, false);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void Communications_NoFirmware()
        {
            try
            {
                // This always throws. The catch logs the exception and reports it through the
                // common error handling.
                throw new Exception("clsBRARIMEXSinglePhaseType3 - Communications_NoFirmware: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void Communications_TimeoutOccurred()
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - Communications_TimeoutOccurred: Timeout Occurred ... ");
                RemoveEventHandlers();
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:TimeoutOccurred"));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:TimeoutOccurred"));
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        #endregion

        #region methods

        #region public methods

        public override void ReadAmps()
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_READ_AMPS;

                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadAmps: Read Amps ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingAmps"));
                AddEventHandlers();
                bytMessage = new Byte[1] { 0xB2 };
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadAmps: Sending Read Amps Command ... ");
                _clsComm.Send(bytMessage, 7, true);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public override void ReadAmpCalibration()
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_READ_AMP_CALIBRATION;

                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadAmpCalibration: Read Amp Calibration ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingAmpCalibration"));
                AddEventHandlers();
                bytMessage = new Byte[1] { 0xB3 };
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadAmpCalibration: Sending Read Amp Calibration Command ... ");
                _clsComm.Send(bytMessage, 13, true);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public override void ReadCalibrationSettings()
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_READ_SETTINGS;

                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadCalibrationSettings: Read Settings ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingSettings"));
                AddEventHandlers();
                bytMessage = new Byte[1] { 0xB4 };
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadCalibrationSettings: Sending Read Settings Command ... ");
                _clsComm.Send(bytMessage, 38, true);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public override void ReadFaultData()
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_READ_FAULT_DATA_CONNECT;

                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadFaultData: Reading Fault Data ... ");
                AddEventHandlers();
                bytMessage = new Byte[1] { 0xAA };
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadFaultData: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytMessage, 5, false);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public override void ReadFirmwareVersion()
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                // Firmware is not read while the unit reports invalid settings. The user is shown
                // an error instead.
                if (_ustStatus != UNIT_STATUS.INVALID_SETTINGS)
                {
                    _steState = STATE.STATE_READ_FIRMWARE;

                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadFirmwareVersion: Reading Firmware Version ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingFirmwareVersion"));
                    AddEventHandlers();
                    bytMessage = new Byte[1] { 0xAA };
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadFirmwareVersion: Sending Establishing Connection Command ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                    _clsComm.Send(bytMessage, 5, false);
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:InvalidSettings"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public override void ReadPassword()
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_READ_PASSWORD_CONNECT;

                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadPassword: Reading Password ... ");
                AddEventHandlers();
                bytMessage = new Byte[1] { 0xAA };
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ReadPassword: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                // The 3-second wait gives the communications layer time to set InvalidSettings
                // before it is checked.
                Thread.Sleep(3000);
                if (_clsComm.InvalidSettings)
                {
                    _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                }
                else
                {
                    _clsComm.Send(bytMessage, 5, false);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public override void ResetFaultCounter()
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_RESET_FAULT_COUNTER_CONNECT;

                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ResetFaultCounter: Resetting Fault Counter ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ResettingtFaultCounter"));
                AddEventHandlers();
                bytMessage = new Byte[1] { 0xAA };
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ResetFaultCounter: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytMessage, 5, false);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// The default settings are built once and cached. Later calls return the same object,
        /// including one that HandleReadSettings replaced. If no RELAY default exists, the returned
        /// object keeps clsSettings defaults.
        /// </summary>
        public override clsSettings RetrieveUserSetting()
        {
            try
            {
                if (_clsSettings == null)
                {
                    _clsSettings = new clsSettings();

                    _clsSettings.ControlType = ControlTypes.SINGLE_PHASE_V2;

                    foreach (clsControlSettings cls in _aryDefaultSettings)
                    {
                        if (cls.CurveType == clsBRARIMEXCurveBase.CurveTypes.RELAY)
                        {
                            _clsSettings.CurveType = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                            _clsSettings.CurveNumber = cls.CurveNumber;
                            _clsSettings.MinimumTrip = cls.MinTrip.Default;
                            _clsSettings.Adder = cls.Adder.Default;
                            _clsSettings.Multiplier = cls.Multiplier.Default;
                            _clsSettings.MinimumResponseTime = cls.MinResponseTime.Default;
                            _clsSettings.InrushMinimumTripMultiplier = cls.InrushMinTripMultiplier.Default;
                            _clsSettings.InrushActiveTime = cls.InrushActiveTime.Default;
                            _clsSettings.InstantaneousTrip = cls.InstantTrip.Default;
                            _clsSettings.OCTimeDelay = cls.OCTimeDelay.Default;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return _clsSettings;
        }


        /// <summary>
        /// The phase and value are stored here and used later by BuildAmpCalibrationMessage, after
        /// the control acknowledges start of record.
        /// </summary>
        public override void WriteAmpCalibration(CALIBRATIONS phase, Byte bytValue)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_WRITE_AMP_CALIBRATION_CONNECT;

                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - WriteAmpCalibration: Writing Amp Calibration ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:WrittingAmpCalibration"));
                AddEventHandlers();
                _phsAmpCalibrationPhase = phase;
                _bytAmpCalibrationValue = bytValue;
                bytMessage = new Byte[1] { 0xC2 };
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - WriteAmpCalibration: Sending Write Amp Calibration Command ... ");
                _clsComm.Send(bytMessage, 1, false);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public override void WriteCalibrationSettings(clsSettings cls)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Boolean blnUpload = true;
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - WriteCalibrationSettings: Writing Calibration Settings ... ");

                // The upload works on a copy, so the unit conversions below do not change the
                // settings object the caller passed in.
                _clsUploadSettings = new clsSettings(cls);
                // The value -1 means no curve matched. It is used as the guard at the range check
                // below.
                _intCurveIndex = -1;
                _strCurveFilename = String.Empty;
                _intCurveCurrentIndex = 0;
                _intBytesUploaded = 0;
                // The settings upload always starts at GROUP_1, then moves to GROUP_2, GROUP_3 and
                // COMPLETE, one step per acknowledged record.
                _ussState = UPLOAD_SETTINGS_STATE.GROUP_1;

                if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                {
                    sfkLogging.LogMessage(String.Format("clsBRARIMEXSinglePhaseType3 - WriteCalibrationSettings: Generating over current curve file ... "));
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:GeneratingCurveData"));
                    for (Int32 intIndex = 0; intIndex < _aryCurves.Count; intIndex++)
                    {
                        // Curve names are compared without regard to case, and the curve type must
                        // also match. The first match wins.
                        if (((clsBRARIMEXCurveBase)_aryCurves[intIndex]).Name.ToLower() == _clsUploadSettings.CurveName.ToLower() && ((clsBRARIMEXCurveBase)_aryCurves[intIndex]).CurveType == _clsUploadSettings.CurveType)
                        {
                            _intCurveIndex = intIndex;
                            break;
                        }
                    }

                    if (_intCurveIndex >= 0 && _intCurveIndex < _aryCurves.Count)
                    {
                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveData();
                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).SetValues(_clsUploadSettings);
                        // Order matters here: curve data is loaded and the settings are applied
                        // before the upload file is built. GetValues then copies the values the
                        // curve computed back into the upload copy. The later GROUP_1 record reads
                        // CurveNumber, Divisor, Scaler and MinimumTrip from that copy.
                        _strCurveFilename = ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).CreateUploadCurveFile(true);
                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).GetValues(ref _clsUploadSettings);

                        if (!((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveHEXUploadData(_strCurveFilename))
                        {
                            sfkLogging.LogMessage(String.Format("clsBRARIMEXSinglePhaseType3 - WriteCalibrationSettings: There was an error loading curve HEX data ... "));
                            ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                            blnUpload = false;
                        }
                    }
                    else
                    {
                        sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - WriteCalibrationSettings: The curve index was larger than the array. Index: " +
                              _intCurveIndex.ToString() + " Curve Name: " + _clsUploadSettings.CurveName.ToLower() + " Curve Type: " +
                              clsBRARIMEXCurveBase.GetCurveTypeString(_clsUploadSettings.CurveType));
                        ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                        blnUpload = false;
                    }
                }
                else
                {
                    // With the curve disabled, fixed values are written so that GROUP_1 still has
                    // parseable numbers for the curve number, divisor, scaler and minimum trip.
                    _clsUploadSettings.CurveNumber = 0;
                    _clsUploadSettings.Divisor = "1";
                    _clsUploadSettings.MinimumTrip = "30";
                    _clsUploadSettings.Scaler = "1";
                }

                //gfi curve will be buffered here for future release.
                _clsUploadSettings.GFICurveNumber = 0;
                _clsUploadSettings.GFIDivisor = "1";
                _clsUploadSettings.GFIScaler = "1";
                // The UI holds OCTimeDelay in seconds; the record carries it in thousandths.
                // Example: "0.25" becomes "250". HandleReadSettings divides by 1000 to reverse
                // this. This line runs once per WriteCalibrationSettings call on a fresh copy, so
                // the value is never scaled twice.
                _clsUploadSettings.OCTimeDelay = (Single.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture) * 1000).ToString("###0");
                // InrushActiveTime is scaled by 10 for the record. Example: "1.5" becomes "15".
                // HandleReadSettings divides by 10 to reverse this.
                _clsUploadSettings.InrushActiveTime = (Single.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture) * 10).ToString("###0");
                // A disabled instantaneous trip is sent as 0. Any other text must already be an
                // integer string, because GROUP_2 parses it with Int16.Parse.
                _clsUploadSettings.InstantaneousTrip = _clsUploadSettings.InstantaneousTrip == _clsResources.FindResourceString("Constant:Disabled") ? "0" : _clsUploadSettings.InstantaneousTrip;

                // Adder, Multiplier and MinimumResponseTime are sent in hundredths. Example: an
                // Adder of "1.5" becomes "150". HandleReadSettings divides by 100 to reverse this.
                _clsUploadSettings.Adder = (Single.Parse(_clsUploadSettings.Adder, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");
                // Multiplier goes into a single byte in GROUP_3. After scaling by 100 it must stay
                // within 0 to 255, so the UI value is at most 2.55.
                _clsUploadSettings.Multiplier = (Single.Parse(_clsUploadSettings.Multiplier, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");
                // MinimumResponseTime also goes into a single byte in GROUP_3, so the scaled value
                // must stay within 0 to 255.
                _clsUploadSettings.MinimumResponseTime = (Single.Parse(_clsUploadSettings.MinimumResponseTime, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");

                sfkLogging.LogSettings(_clsUploadSettings, ControlTypes.SINGLE_PHASE_V2);

                // If the curve could not be prepared, nothing is sent and the state is left
                // unchanged. The user has already been shown the error.
                if (blnUpload)
                {
                    _steState = STATE.STATE_WRITE_SETTINGS_CONNECT;
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - WriteCalibrationSettings: Sending Establishing Connection Command ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                    AddEventHandlers();
                    // The method waits 3 seconds before checking InvalidSettings, so the
                    // communications layer has time to raise that flag. If the flag is set, the
                    // connect command is sent later by Communications_InvalidSettings instead of
                    // here.
                    Thread.Sleep(3000);
                    if (_clsComm.InvalidSettings)
                    {
                        _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                    }
                    else
                    {
                        bytMessage = new Byte[1] { 0xAA };
                        _clsComm.Send(bytMessage, 5, false);
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public override void WritePassword(String strPassword)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                _steState = STATE.STATE_WRITE_PASSWORD_CONNECT;

                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - WritePassword: Writing Password ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:WrittingPassword"));
                _strPassword = strPassword;
                AddEventHandlers();
                bytMessage = new Byte[1] { 0xC8 };
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - WritePassword: Sending Write Password Command ... ");
                _clsComm.Send(bytMessage, 1, false);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        #endregion

        #region private methods

        private void AddEventHandlers()
        {
            try
            {
                _clsComm.DataReceived += Communications_DataReceived;
                _clsComm.ErrorOccurred += Communications_ErrorOccurred;
                _clsComm.ErrorReceived += Communications_ErrorReceived;
                _clsComm.TimeoutOccurred += Communications_TimeoutOccurred;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private Byte[] BuildAmpCalibrationMessage()
        {
            var bytReturn = new Byte[7];
            Byte bytCheckSum = 0x00;

            try
            {
                bytReturn[0] = 0x3a;
                bytReturn[1] = 0x01;

                // The phase selects the target address. Phases A, B and C map to 0x0E, 0x0F and
                // 0x10. Any other value throws, and the catch then returns the partly filled
                // array.
                switch (_phsAmpCalibrationPhase)
                {
                    case CALIBRATIONS.PHASE_A:
                        bytReturn[2] = 0x00;
                        bytReturn[3] = 0x0e;
                        break;
                    case CALIBRATIONS.PHASE_B:
                        bytReturn[2] = 0x00;
                        bytReturn[3] = 0x0f;
                        break;
                    case CALIBRATIONS.PHASE_C:
                        bytReturn[2] = 0x00;
                        bytReturn[3] = 0x10;
                        break;
                    default:
                        throw new Exception("clsBRARIMEXSinglePhaseType3 - BuildAmpCalibrationMessage: Invalid Phase");
                }

                bytReturn[4] = 0x00;
                bytReturn[5] = _bytAmpCalibrationValue;

                // The sum starts at index 1 and stops before the last slot. The leading 0x3A is
                // never summed, and the last slot is kept for the checksum itself.
                for (Int32 intI = 1; intI < bytReturn.Length - 1; intI++)
                {
                    bytCheckSum += bytReturn[intI];
                }
                // The checksum is the two's complement of the byte sum, so bytes 1 through 6 add
                // up to zero modulo 256. Example: bytes 01 00 0E 00 05 sum to 0x14, the checksum
                // is 0xEC, and 0x14 + 0xEC = 0x100. The leading 0x3A is not included in the sum.
                bytCheckSum = (Byte)((~bytCheckSum + 1) & 0xFF);
                bytReturn[6] = bytCheckSum;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return bytReturn;
        }

        private Byte[] BuildEndOfRecordMessage()
        {
            var bytUpload = new Byte[14];
            Byte[] bytPassword = null;
            Byte bytChcekSum = 0x00;

            try
            {
                bytUpload[0] = 0x3a;
                bytUpload[1] = 0x08;
                bytUpload[2] = 0x00;
                bytUpload[3] = 0xdb;
                bytUpload[4] = 0x00;

                // The password is copied as ASCII into bytes 5 through 12. A shorter password
                // leaves the remaining bytes at zero. An empty password fills all eight bytes with
                // 0xFF, the same marker HandleReadPassword treats as no password.
                if (_strPassword != String.Empty)
                {
                    bytPassword = new ASCIIEncoding().GetBytes(_strPassword);
                    Buffer.BlockCopy(bytPassword, 0, bytUpload, 5, bytPassword.Length);
                }
                else
                {
                    for (Int32 inti = 0; inti < PASSWORD_LENGTH; inti++)
                    {
                        bytUpload[inti + 5] = 0xff;
                    }
                }

                // Same two's-complement checksum over bytes 1 through 12, so those bytes plus byte
                // 13 add up to zero modulo 256.
                for (Int32 inti = 1; inti < bytUpload.Length - 1; inti++)
                {
                    bytChcekSum += bytUpload[inti];
                }
                bytChcekSum = (Byte)((~bytChcekSum + 1) & 0xFF);
                bytUpload[13] = bytChcekSum;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return bytUpload;
        }

        //bytData is the data without the acknowledge byte
        private void HandleReadAmps(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadAmps: Read Amps State ... ");
                // Each current is little-endian. Example: bytes 0x10 and 0x27 give 0x2710, which
                // is 10000.
                clsAmpData cls = new clsAmpData(ref _sfkState, ControlTypes.SINGLE_PHASE_V2, (UInt16)((bytData[1] * 256) + bytData[0]),
                    (UInt16)((bytData[3] * 256) + bytData[2]), (UInt16)((bytData[5] * 256) + bytData[4]), 0, _blnReverseFaultEnabled);

                ThreadPool.QueueUserWorkItem(NotifyObserversReadAmpDataComplete, cls);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleReadAmpCalibration(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadAmpCalibration: Read Amp Calibration State ... ");
                //handle amp calibration
                clsAmpData cls = new clsAmpData(ref _sfkState, ControlTypes.THREE_PHASE_V3, (UInt16)((bytData[1] * 256) + bytData[0]),
                   (UInt16)((bytData[3] * 256) + bytData[2]), (UInt16)((bytData[5] * 256) + bytData[4]), 0, 0, _blnReverseFaultEnabled, bytData[6], bytData[7], bytData[8], bytData[9], bytData[10], bytData[11]);

                ThreadPool.QueueUserWorkItem(NotifyObserversReadAmpDataComplete, cls);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleReadFaultDataConnect(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadFaultDataConnect: Read Fault Data Connect State ... ");
                // 0xAB accepts the connection and 0xAC is an error. 0xAE is checked in the second
                // byte, so replies with fewer than two bytes throw and end in the catch.
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_READ_FAULT_DATA;
                    AddEventHandlers();
                    bytMessage = new Byte[1] { 0xB7 };
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadFaultDataConnect: Sending Request for fault data ... ");
                    _clsComm.Send(bytMessage, 10, true);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadFaultDataConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadFaultDataConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        //bytData is the data without the acknowledge byte
        private void HandleReadFaultData(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadFaultData: Read Fault Data State ... ");
                // There are four little-endian 16-bit values followed by a single count byte at
                // index 8.
                clsFaultData cls = new clsFaultData(ref _sfkState, ControlTypes.SINGLE_PHASE_V2, (bytData[1] * 256) + bytData[0], (bytData[3] * 256) + bytData[2],
                    (bytData[5] * 256) + bytData[4], (bytData[7] * 256) + bytData[6], bytData[8], _blnReverseFaultEnabled);

                ThreadPool.QueueUserWorkItem(NotifyObserversReadFaultDataComplete, cls);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleReadFirmware(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadFirmware: Read Firmware State ... ");
                // Byte 2 is the major version and byte 1 is the minor version in hundredths.
                // Example: 3 and 5 give "3.05".
                _strFirmwareVersion = (((bytData[2] * 100f) + bytData[1]) / 100f).ToString("f2");
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadFirmware: Firmware is: " + _strFirmwareVersion);
                ResetState();
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:FirmwareVersion").Replace("FIRMWARE_VERSION", _strFirmwareVersion));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayFirmware, _strFirmwareVersion);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleResetFaultCounterConnect(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleResetFaultCounterConnect: Reset Fault Counter Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_RESET_FAULT_COUNTER;
                    AddEventHandlers();
                    bytMessage = new Byte[1] { 0xCF };
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleResetFaultCounterConnect: Sending Reset Fault Counter Command ... ");
                    _clsComm.Send(bytMessage, 1, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleResetFaultCounterConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleResetFaultCounterConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        //bytData is the data without the acknowledge byte
        private void HandleResetFaultCounter(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleResetFaultCounter: Reset Fault Counter State ... ");

                if (bytData[0] == 0xCF)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleResetFaultCounter: Reset Fault Counter was successful");
                    // The acknowledgement 0xCF is echoed back before completion is reported.
                    bytMessage = new Byte[1] { 0xCF };
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleResetFaultCounter: Sending Reset Fault Counter Command ... ");
                    _clsComm.Send(bytMessage, 1, false);
                    ThreadPool.QueueUserWorkItem(NotifyObserversResetFaultCounterComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleReadPasswordConnect(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadPasswordConnect: Read Password Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_READ_PASSWORD;
                    AddEventHandlers();
                    bytMessage = new Byte[1] { 0xB8 };
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadPasswordConnect: Sending Read Password Command ... ");
                    _clsComm.Send(bytMessage, 9, false);
                }
                else if (bytData[0] == 0xCB)
                {
                    // The reply 0xCB defers the connect retry to Communications_InvalidSettings.
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadPasswordConnect: Invalid Settings received. Send conenct command again ... ");
                    AddEventHandlers();
                    _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadPasswordConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadPasswordConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleReadPassword(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytTemp = null;
            Int32 intCount = 0;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadPassword: Read Password State ... ");

                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadPassword: Checking if password is set ... ");

                // The scan stops at the first 0xFF and never looks at the final byte. A count of 8
                // therefore means the first eight bytes contain no 0xFF.
                for (Int32 intIndex = 0; intIndex < bytData.Length - 1; intIndex++)
                {
                    if (bytData[intIndex] == 0xFF)
                    {
                        break;
                    }

                    intCount++;
                }

                if (intCount == PASSWORD_LENGTH)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadPassword: Password is set ... ");
                    _blnUsePassword = true;
                    // All but the last byte of the reply are decoded as ASCII to form the current
                    // password.
                    bytTemp = new Byte[bytData.Length - 1];
                    Buffer.BlockCopy(bytData, 0, bytTemp, 0, bytTemp.Length);
                    _strCurrentPassword = ASCIIEncoding.ASCII.GetString(bytTemp).TrimEnd('\0');
                }
                else
                {
                    // Any 0xFF inside the first eight bytes is treated as no password set.
                    _blnUsePassword = false;
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadPassword: Password is not set ... ");
                    _strCurrentPassword = String.Empty;
                }

                ThreadPool.QueueUserWorkItem(NotifyObserversGetPasswordComplete);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleReadSettings(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleReadSettings: Read Settings State ... ");
                _clsSettings = new clsSettings();
                _clsSettings.ControlType = ControlTypes.SINGLE_PHASE_V2;
                _clsSettings.CurveNumber = bytData[1];

                if (_clsSettings.CurveNumber < 0)
                {
                    _clsSettings.CurveNumber = 0;
                }

                // Reply layout used here: byte 1 is the curve number, byte 3 is the inrush
                // multiplier, bytes 4 and 5 are the inrush time in tenths (little-endian), byte 6
                // is the curve type, and bytes 7 and 8 are the divisor and scaler.
                _clsSettings.InrushMinimumTripMultiplier = bytData[3].ToString();
                // Little-endian 16-bit value. Example: bytes 0x0F and 0x00 give 15, and 15 / 10
                // gives "1.5".
                _clsSettings.InrushActiveTime = ((bytData[4] + bytData[5] * 256) / 10f).ToString(CultureInfo.InvariantCulture);
                _clsSettings.CurveType = DetermineCurveType(bytData[6]);
                _clsSettings.Divisor = bytData[7].ToString();
                _clsSettings.Scaler = bytData[8].ToString();

                // A scaler of zero is replaced with 1 so that the division below cannot divide by
                // zero.
                if (Byte.Parse(_clsSettings.Scaler, NumberStyles.Number, CultureInfo.InvariantCulture) == 0)
                {
                    _clsSettings.Scaler = "1";
                }

                // The byte is divided by the scaler in integer arithmetic before the cast, so any
                // remainder is dropped. Example: 45 / 2 gives 22, and with a divisor of 3 the
                // result is "66".
                _clsSettings.MinimumTrip = (((Single)(bytData[9] / Byte.Parse(_clsSettings.Scaler, NumberStyles.Number, CultureInfo.InvariantCulture)) * (Single)Byte.Parse(_clsSettings.Divisor, NumberStyles.Number, CultureInfo.InvariantCulture))).ToString();

                if (_clsSettings.CurveType == clsBRARIMEXCurveBase.CurveTypes.FUSE)
                {
                    // For FUSE curves the stored value is divided by 2.2. Example: 66 gives 30.
                    _clsSettings.MinimumTrip = (Single.Parse(_clsSettings.MinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture) / 2.2).ToString();
                }

                // Bytes 12 and 13 hold the overcurrent delay in thousandths, little-endian.
                // Example: 0xFA and 0x00 give 250, which becomes "0.25". This matches the ×1000
                // applied on upload.
                _clsSettings.OCTimeDelay = ((bytData[12] + bytData[13] * 256) / 1000f).ToString(CultureInfo.InvariantCulture);
                _clsSettings.InstantaneousTrip = (bytData[16] + bytData[17] * 256).ToString();
                // Bit 0x02 of the flags byte set means overcurrent is enabled. GROUP_2 sets the
                // same bit when the curve type is not DISABLED.
                _clsSettings.OCDisabled = (bytData[18] & 0x02) == 0;

                if (_clsSettings.OCDisabled)
                {
                    _clsSettings.CurveType = clsBRARIMEXCurveBase.CurveTypes.DISABLED;
                    _clsSettings.CurveNumber = 0;
                }

                // Bit 0x04 is reverse fault data. It is kept in _blnReverseFaultEnabled so that
                // later amp and fault reads can use it.
                _clsSettings.ReverseFaultData = (bytData[18] & 0x04) > 0;
                _blnReverseFaultEnabled = _clsSettings.ReverseFaultData;

                // Adder, multiplier and minimum response time are present only in replies of at
                // least 38 bytes. Shorter replies report "-1" for all three.
                if (bytData.Length >= 38)
                {
                    // Bytes 33 and 34 hold the Adder in hundredths, little-endian. Example: 150
                    // becomes "1.5".
                    _clsSettings.Adder = ((bytData[33] + bytData[34] * 256) / 100f).ToString(CultureInfo.InvariantCulture);
                    _clsSettings.Multiplier = (bytData[35] / 100f).ToString(CultureInfo.InvariantCulture);
                    _clsSettings.MinimumResponseTime = (bytData[36] / 100f).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    _clsSettings.Adder = "-1";
                    _clsSettings.Multiplier = "-1";
                    _clsSettings.MinimumResponseTime = "-1";
                }
                ThreadPool.QueueUserWorkItem(NotifyObserversReadSettingsComplete);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWriteAmpCalibrationConnect(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationConnect: Write Amp Calibration Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_START_OF_RECORD;
                    AddEventHandlers();
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationConnect: Sending Amp Calibration Start Of Record ... ");
                    _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWriteAmpCalibrationStartRecord(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record was successful ... ");
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION;
                    AddEventHandlers();
                    bytMessage = BuildAmpCalibrationMessage();
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationStartRecord: Sending New Amp Calibration Value ... ");
                    _clsComm.Send(bytMessage, 2, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationStartRecord: WriteAmp Calibration Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWriteAmpCalibration(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibration: Write Amp Calibration State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibration: Write Amp Calibration Value was successful ... ");
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD;
                    AddEventHandlers();
                    BuildEndOfRecordMessage();
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibration: Sending Amp Calibration End Of Record ... ");
                    _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWriteAmpCalibrationEndRecord(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record State ... ");
                if (bytData[0] == 0xAB)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was successful ... ");

                    //must sleep for a second or two in order for the control to recalculate the amp position in memory.
                    Thread.Sleep(Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["CalibrationRestartDelay"].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture));
                    ThreadPool.QueueUserWorkItem(NotifyObserversWriteAmpCalibrationComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWritePasswordConnect(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordConnect: Write Password Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_WRITE_PASSWORD_START_OF_RECORD;
                    AddEventHandlers();
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordConnect: Sending Password Start Of Record ... ");
                    _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWritePasswordStartRecord(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordStartRecord: Write Password Start Of Record State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordStartRecord: Write Password Start Of Record was successful ... ");
                    _steState = STATE.STATE_WRITE_PASSWORD;
                    AddEventHandlers();
                    // The password record is built by BuildEndOfRecordMessage from _strPassword,
                    // which was set in WritePassword.
                    bytMessage = BuildEndOfRecordMessage();
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordStartRecord: Sending New Password ... ");
                    _clsComm.Send(bytMessage, 2, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordStartRecord: Write Password Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordStartRecord: Write Password Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWritePassword(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePassword: Write Password State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePassword: Write Password was successful ... ");
                    _steState = STATE.STATE_WRITE_PASSWORD_END_OF_RECORD;
                    AddEventHandlers();
                    BuildEndOfRecordMessage();
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePassword: Sending Password End OF Record ... ");
                    _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePassword: Write New Password was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePassword: Write New Password was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWritePasswordEndRecord(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordEndRecord: Write Password End Of Record State ... ");
                if (bytData[0] == 0xAB)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordEndRecord: Write Password End Of Record was successful ... ");

                    if (_strPassword != String.Empty)
                    {
                        _blnUsePassword = true;
                        _strCurrentPassword = _strPassword;
                    }
                    else
                    {
                        _blnUsePassword = false;
                        _strCurrentPassword = String.Empty;
                    }

                    ThreadPool.QueueUserWorkItem(NotifyObserversSetPasswordComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordEndRecord: Write Password End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWritePasswordEndRecord: Write Password End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWriteSettingsConnect(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Write Settings Connect State ... ");

                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_ERASE_SETTINGS;
                    AddEventHandlers();
                    bytMessage = new Byte[1] { 0xC1 };
                    sfkLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Sending Erase Settings Command ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErasingSettings"));
                    _clsComm.Send(bytMessage, 1, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleEraseSettings(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleEraseSettings: Erase Settings State ... ");

                //this should not have to be send again, but just in case
                if (bytData[0] == 0xC1)
                {
                    AddEventHandlers();
                    bytMessage = new Byte[1] { 0xC1 };
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleEraseSettings: Sending Erase Settings Command Again ... ");
                    _clsComm.Send(bytMessage, 1, false);
                }
                else if (bytData[0] == 0xCB)
                {
                    _steState = STATE.STATE_WRITE_SETTINGS_RECONNECT;
                    AddEventHandlers();
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleEraseSettings: Reconnecting ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                    bytMessage = new Byte[1] { 0xAA };
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleEraseSettings: Sending Establishing Connection Command ... ");
                    _clsComm.Send(bytMessage, 2, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleEraseSettings: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleEraseSettings: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWriteSettingsReconnect(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Write Settings Reconnect State ... ");

                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_WRITE_SETTINGS_COMMAND;
                    AddEventHandlers();
                    bytMessage = new Byte[1] { 0xA4 };
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                    sfkLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Sending Write Settings Command ... ");
                    _clsComm.Send(bytMessage, 1, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWriteSettingsCommand(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Int32 intTotalCurveBytes = 0;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsCommand: Write Settings Command State ... ");
                if (bytData[0] == 0xAB)
                {
                    // The curve upload runs only when a curve is active. Once the curve is
                    // finished, the flow falls through to the same settings upload that a disabled
                    // curve starts directly.
                    if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                    {
                        _steState = STATE.STATE_UPLOAD_CURVE;
                        // _intCurveIndex was validated in WriteCalibrationSettings. This branch is
                        // reached only for a non-disabled curve whose upload was allowed to start.
                        intTotalCurveBytes = ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).TotalCurveBytes;
                        ThreadPool.QueueUserWorkItem(NotifyObserversDisplayCurveProgress, intTotalCurveBytes);
                        AddEventHandlers();
                        ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingCurveData"));
                        sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsCommand: Sending Start Of Record ... ");
                        _clsComm.Send(_clsComm.START_OF_CURVE_RECORD, 2, false);
                    }
                    else
                    {
                        _steState = STATE.STATE_UPLOAD_SETTINGS;
                        AddEventHandlers();
                        sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsCommand: Sending Upload Settings Start Command  ... ");
                        _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                    }
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsCommand: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsCommand: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWriteSettingsUploadCurve(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            String strCurrentLine = String.Empty;
            Byte[] bytMessage = null;
            Int32 intIndex = 0;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadCurve: Writing Curve Data ... ");

                // Error codes are tested on the first byte, before the 0xAB/0xA9 acknowledgement
                // pair.
                if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadCurve: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadCurve: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadCurve: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    //update the progress bar
                    ThreadPool.QueueUserWorkItem(NotifyObserversUpdateProgress, _intBytesUploaded);

                    //get the curve data
                    strCurrentLine = ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).GetUploadCurveData(_intCurveCurrentIndex);
                    _intCurveCurrentIndex++;

                    //this is not the last curve line
                    if (strCurrentLine != String.Empty)
                    {
                        AddEventHandlers();
                        // Each line is hex text, two characters per byte. Example: "3A01" gives
                        // 0x3A, 0x01 and adds 2 to the progress count.
                        _intBytesUploaded += (strCurrentLine.Length / 2);
                        bytMessage = new Byte[strCurrentLine.Length / 2];
                        intIndex = 0;

                        for (Int32 intI = 0; intI < strCurrentLine.Length; intI += 2)
                        {
                            bytMessage[intIndex] = Byte.Parse(strCurrentLine.Substring(intI, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            intIndex++;
                        }

                        sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadCurve: Sending next line of curve data... ");
                        _clsComm.Send(bytMessage, 2, false);
                    }
                    else
                    {
                        // After the last curve line, the settings records follow. The
                        // START_OF_RECORD reply is handled in the upload-settings state, where
                        // _ussState is still GROUP_1.
                        NotifyObserversCloseProgress();
                        _steState = STATE.STATE_UPLOAD_SETTINGS;
                        AddEventHandlers();
                        sfkLogging.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Sending Upload Settings Start Command  ... ");
                        _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                    }
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadCurve: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWriteSettingsUploadUploadSettings(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytMessage = null;
            // One accumulator is shared by all three groups. It starts at zero on each call
            // because each group is sent from a separate invocation of this method.
            Byte bytChcekSum = 0x00;
            Int32 intFlags = 0x00;

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Writing Curve Data ... ");

                if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    AddEventHandlers();

                    switch (_ussState)
                    {
                        case UPLOAD_SETTINGS_STATE.GROUP_1:
                            bytMessage = new Byte[15];
                            bytMessage[0] = 0x3A;
                            bytMessage[1] = 0x09;
                            bytMessage[2] = 0x00;
                            bytMessage[3] = 0x96;
                            bytMessage[4] = 0x00;
                            // The GROUP_1 record has fifteen bytes: 0x3A, a length byte, address
                            // bytes, record type 0x00, nine data bytes, and the checksum.
                            bytMessage[5] = (Byte)_clsUploadSettings.CurveNumber;
                            bytMessage[6] = 0x00;
                            // This value was not scaled in WriteCalibrationSettings, so it is sent
                            // as it stands.
                            bytMessage[7] = Byte.Parse(_clsUploadSettings.InrushMinimumTripMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture); //command data doesn't need remultiplied
                            // InrushActiveTime is already in tenths and is sent low byte first.
                            // Example: "15" gives 0x0F, 0x00.
                            bytMessage[8] = (Byte)Int16.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[9] = (Byte)(Int16.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[10] = DetermineCurveID(_clsUploadSettings.CurveType);
                            // A divisor or scaler below 1 is sent as 1. This keeps the control
                            // from receiving a zero divisor.
                            bytMessage[11] = Int32.Parse(_clsUploadSettings.Divisor, NumberStyles.Number, CultureInfo.InvariantCulture) < 1 ? (Byte)1 : Byte.Parse(_clsUploadSettings.Divisor, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[12] = Int32.Parse(_clsUploadSettings.Scaler, NumberStyles.Number, CultureInfo.InvariantCulture) < 1 ? (Byte)1 : Byte.Parse(_clsUploadSettings.Scaler, NumberStyles.Number, CultureInfo.InvariantCulture);
                            // MinimumTrip must already be an integer from 0 to 255 here.
                            // Byte.Parse throws on anything else, and the catch below then ends
                            // the upload.
                            bytMessage[13] = Byte.Parse(_clsUploadSettings.MinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture);

                            // GROUP_1 checksum runs over bytes 1 through 13 and is stored in byte
                            // 14. Any byte added to this record must fall inside that range, or
                            // the control sees a checksum that does not match.
                            for (Int32 inti = 1; inti < bytMessage.Length - 1; inti++)
                            {
                                bytChcekSum += bytMessage[inti];
                            }

                            // Example: if bytes 1 through 13 sum to 0x1A3, the Byte accumulator
                            // holds 0xA3 and the checksum is 0x5D, because 0xA3 + 0x5D = 0x100.
                            bytChcekSum = (Byte)((~bytChcekSum + 1) & 0xFF);
                            bytMessage[bytMessage.Length - 1] = bytChcekSum;
                            _ussState = UPLOAD_SETTINGS_STATE.GROUP_2;
                            sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Sending Group 1 Data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytMessage, 2, false);
                            break;
                        case UPLOAD_SETTINGS_STATE.GROUP_2:
                            // Flag bits in byte 13: 0x02 means overcurrent is enabled, 0x01 means
                            // ground curve, and 0x04 means reverse fault data. These are the same
                            // bits HandleReadSettings decodes.
                            if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                            {
                                intFlags |= 0x02;
                            }

                            if (_clsUploadSettings.UploadGroundCurve)
                            {
                                intFlags |= 0x01;
                            }

                            if (_clsUploadSettings.ReverseFaultData)
                            {
                                intFlags |= 0x04;
                            }

                            bytMessage = new Byte[24];
                            bytMessage[0] = 0x3A;
                            bytMessage[1] = 0x12;
                            bytMessage[2] = 0x00;
                            bytMessage[3] = 0x9F;
                            bytMessage[4] = 0x00;
                            bytMessage[5] = 0xFF;
                            bytMessage[6] = 0xFF;
                            // OCTimeDelay in thousandths, low byte first. Example: "250" gives
                            // 0xFA, 0x00. The value must fit Int16, so at most 32.767 seconds can
                            // be sent.
                            bytMessage[7] = (Byte)Int16.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[8] = (Byte)(Int16.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[9] = 0x00;
                            bytMessage[10] = 0x00;
                            // InstantaneousTrip is sent low byte first, matching bytes 16 and 17
                            // of the read reply.
                            bytMessage[11] = (Byte)Int16.Parse(_clsUploadSettings.InstantaneousTrip, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[12] = (Byte)(Int16.Parse(_clsUploadSettings.InstantaneousTrip, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[13] = (Byte)intFlags;
                            bytMessage[14] = 0xFF;
                            bytMessage[15] = 0xFF;
                            bytMessage[16] = 0xFF;
                            bytMessage[17] = 0xFF;
                            bytMessage[18] = 0xFF;
                            bytMessage[19] = 0xFF;
                            bytMessage[20] = 0xFF;
                            bytMessage[21] = 0xFF;
                            bytMessage[22] = 0xFF;

                            // GROUP_2 uses the same checksum rule over bytes 1 through 22. The
                            // 0xFF filler bytes count toward the sum.
                            for (Int32 inti = 1; inti < bytMessage.Length - 1; inti++)
                            {
                                bytChcekSum += bytMessage[inti];
                            }

                            bytChcekSum = (Byte)((~bytChcekSum + 1) & 0xFF);
                            bytMessage[bytMessage.Length - 1] = bytChcekSum;

                            _ussState = UPLOAD_SETTINGS_STATE.GROUP_3;
                            sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Sending Group 2 Data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytMessage, 2, false);
                            break;
                        case UPLOAD_SETTINGS_STATE.GROUP_3:
                            bytMessage = new Byte[15];
                            bytMessage[0] = 0x3A;
                            bytMessage[1] = 0x09;
                            bytMessage[2] = 0x00;
                            bytMessage[3] = 0xB1;
                            bytMessage[4] = 0x00;
                            bytMessage[5] = 0xFF;
                            bytMessage[6] = 0xFF;
                            bytMessage[7] = 0xFF;
                            bytMessage[8] = 0xFF;
                            bytMessage[9] = 0xFF;
                            // Adder in hundredths, low byte first. Example: "150" gives 0x96,
                            // 0x00.
                            bytMessage[10] = (Byte)Int16.Parse(_clsUploadSettings.Adder, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[11] = (Byte)(Int16.Parse(_clsUploadSettings.Adder, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytMessage[12] = (Byte)Int16.Parse(_clsUploadSettings.Multiplier, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytMessage[13] = (Byte)Int16.Parse(_clsUploadSettings.MinimumResponseTime, NumberStyles.Number, CultureInfo.InvariantCulture);

                            // GROUP_3 uses the same checksum rule over bytes 1 through 13.
                            for (Int32 inti = 1; inti < bytMessage.Length - 1; inti++)
                            {
                                bytChcekSum += bytMessage[inti];
                            }

                            bytChcekSum = (Byte)((~bytChcekSum + 1) & 0xFF);
                            bytMessage[bytMessage.Length - 1] = bytChcekSum;
                            _ussState = UPLOAD_SETTINGS_STATE.COMPLETE;

                            sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Sending Group 3 Data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytMessage, 2, false);
                            break;
                        // This state is reached only after the acknowledgement of GROUP_3. End of
                        // record is sent, and the final reply is then handled by
                        // HandleWriteSettingsComplete.
                        case UPLOAD_SETTINGS_STATE.COMPLETE:
                            _steState = STATE.STATE_WRITE_SETTINGS_COMPLETE;
                            _ussState = UPLOAD_SETTINGS_STATE.NONE;
                            //send end of record
                            sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Sending End Of Record ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                            break;
                        default:
                            break;
                    }
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsUploadUploadSettings: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void HandleWriteSettingsComplete(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsComplete: Writing Curve Data ... ");

                if (bytData[0] == 0xAB)
                {
                    ThreadPool.QueueUserWorkItem(NotifyObserversWriteSettingsComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsComplete: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsComplete: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsComplete: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsComplete: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else
                {
                    sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - HandleWriteSettingsComplete: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void ProcessData(Byte[] bytData)
        {
            var sfkLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                sfkLogging.LogMessage("clsBRARIMEXSinglePhaseType3 - ProcessData: Processing Data ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ProcessingData"));

                switch (_steState)
                {
                    case STATE.STATE_READ_AMPS:
                        HandleReadAmps(bytData);
                        break;
                    case STATE.STATE_READ_AMP_CALIBRATION:
                        HandleReadAmpCalibration(bytData);
                        break;
                    case STATE.STATE_READ_FAULT_DATA_CONNECT:
                        HandleReadFaultDataConnect(bytData);
                        break;
                    case STATE.STATE_READ_FAULT_DATA:
                        HandleReadFaultData(bytData);
                        break;
                    case STATE.STATE_RESET_FAULT_COUNTER_CONNECT:
                        HandleResetFaultCounterConnect(bytData);
                        break;
                    case STATE.STATE_RESET_FAULT_COUNTER:
                        HandleResetFaultCounter(bytData);
                        break;
                    case STATE.STATE_READ_FIRMWARE:
                        HandleReadFirmware(bytData);
                        break;
                    case STATE.STATE_READ_PASSWORD_CONNECT:
                        HandleReadPasswordConnect(bytData);
                        break;
                    case STATE.STATE_READ_PASSWORD:
                        HandleReadPassword(bytData);
                        break;
                    case STATE.STATE_WRITE_AMP_CALIBRATION_CONNECT:
                        HandleWriteAmpCalibrationConnect(bytData);
                        break;
                    case STATE.STATE_WRITE_AMP_CALIBRATION_START_OF_RECORD:
                        HandleWriteAmpCalibrationStartRecord(bytData);
                        break;
                    case STATE.STATE_WRITE_AMP_CALIBRATION:
                        HandleWriteAmpCalibration(bytData);
                        break;
                    case STATE.STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD:
                        HandleWriteAmpCalibrationEndRecord(bytData);
                        break;
                    case STATE.STATE_WRITE_PASSWORD_CONNECT:
                        HandleWritePasswordConnect(bytData);
                        break;
                    case STATE.STATE_WRITE_PASSWORD_START_OF_RECORD:
                        HandleWritePasswordStartRecord(bytData);
                        break;
                    case STATE.STATE_WRITE_PASSWORD:
                        HandleWritePassword(bytData);
                        break;
                    case STATE.STATE_WRITE_PASSWORD_END_OF_RECORD:
                        HandleWritePasswordEndRecord(bytData);
                        break;
                    case STATE.STATE_READ_SETTINGS:
                        HandleReadSettings(bytData);
                        break;
                    case STATE.STATE_WRITE_SETTINGS_CONNECT:
                        HandleWriteSettingsConnect(bytData);
                        break;
                    case STATE.STATE_ERASE_SETTINGS:
                        HandleEraseSettings(bytData);
                        break;
                    case STATE.STATE_WRITE_SETTINGS_RECONNECT:
                        HandleWriteSettingsReconnect(bytData);
                        break;
                    case STATE.STATE_WRITE_SETTINGS_COMMAND:
                        HandleWriteSettingsCommand(bytData);
                        break;
                    case STATE.STATE_UPLOAD_CURVE:
                        HandleWriteSettingsUploadCurve(bytData);
                        break;
                    case STATE.STATE_UPLOAD_SETTINGS:
                        HandleWriteSettingsUploadUploadSettings(bytData);
                        break;
                    case STATE.STATE_WRITE_SETTINGS_COMPLETE:
                        HandleWriteSettingsComplete(bytData);
                        break;
                    // Data that arrives in a state with no handler throws. The exception is logged
                    // and reported through the common error handling.
                    default:
                        throw new Exception("clsBRARIMEXSinglePhase - ProcessData: Invalid State");
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Removing a handler that is not subscribed has no effect, so this is safe to call from
        /// every error path.
        /// </summary>
        private void RemoveEventHandlers()
        {
            try
            {
                _clsComm.DataReceived -= Communications_DataReceived;
                _clsComm.ErrorOccurred -= Communications_ErrorOccurred;
                _clsComm.ErrorReceived -= Communications_ErrorReceived;
                _clsComm.TimeoutOccurred -= Communications_TimeoutOccurred;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        #endregion

        #endregion
    }
}
