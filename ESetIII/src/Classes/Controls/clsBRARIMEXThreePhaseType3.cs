using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Text;
using ESetIII.Classes.BaseClasses;
using VelriZa.ErrorHandling;

namespace ESetIII.Classes.Controls
{
    /// <summary>
    /// Driver for the three-phase type 3 control. Every operation is a chain of one-byte commands
    /// and replies: each public method sets _steState, subscribes to the comm events and sends a
    /// command. ProcessData then routes each reply to the Handle method for the current state, and
    /// that method either sends the next command or notifies observers.
    /// </summary>
    public sealed class clsBRARIMEXThreePhaseType3 : clsBRARIMEXBase
    {
        #region Constructor

        public clsBRARIMEXThreePhaseType3(ref VelriZa.State.clsState sfkState, ref clsResources clsResource,
            ref clsCommunications clsComm, ControlTypes typ, ArrayList aryDefaultSettings, ArrayList aryCurvesSettings)
            : base(ref sfkState, ref clsResource, ref clsComm, typ, aryDefaultSettings, aryCurvesSettings)
        {
        }

        #endregion //Constructor

        #region Interface Methods

        /// <summary>
        /// Requests the live phase and ground currents. The reply is handled by HandleReadAmps,
        /// which reads four little-endian 16-bit values, so the receive length of 9 must cover at
        /// least 8 data bytes.
        /// </summary>
        public override void ReadAmps()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                _steState = STATE.STATE_READ_AMPS;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ReadAmps: Read Amps ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingAmps"));
                AddEventHandlers();
                bytCommand = new byte[1];
                bytCommand[0] = 0xB2;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ReadAmps: Sending Read Amps Command ... ");
                // The third argument is true here and in the other direct reads, and false in the
                // connect-first flows. The receive length of 9 has to match the reply size that
                // HandleReadAmps indexes into.
                _clsComm.Send(bytCommand, 9, true);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Requests the current readings together with the per-phase calibration bytes.
        /// HandleReadAmpCalibration reads bytes 0 to 15, so the receive length must be at least 16.
        /// </summary>
        public override void ReadAmpCalibration()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                _steState = STATE.STATE_READ_AMP_CALIBRATION;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ReadAmpCalibration: Read Amp Calibration ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingAmpCalibration"));
                AddEventHandlers();
                bytCommand = new byte[1];
                bytCommand[0] = 0xB3;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ReadAmpCalibration: Sending Read Amp Calibration Command ... ");
                // The receive length of 17 covers the 16 data bytes read in
                // HandleReadAmpCalibration.
                _clsComm.Send(bytCommand, 17, true);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Requests the stored protection settings. HandleReadSettings reads the extended curve
        /// fields only when at least 38 bytes arrive, so lowering this length drops those fields to
        /// -1.
        /// </summary>
        public override void ReadCalibrationSettings()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                _steState = STATE.STATE_READ_SETTINGS;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ReadCalibrationSettings: Read Settings ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingSettings"));
                AddEventHandlers();
                bytCommand = new byte[1];
                bytCommand[0] = 0xB4;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ReadCalibrationSettings: Sending Read Settings Command ... ");
                // This length must stay at 38 or more. HandleReadSettings gates bytes 28 to 36 on
                // bytData.Length >= 38.
                _clsComm.Send(bytCommand, 38, true);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Fault data is read in two steps: a connect byte first, and then, once the control
        /// answers 0xAB, the request for fault data in HandleReadFaultDataConnect.
        /// </summary>
        public override void ReadFaultData()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                _steState = STATE.STATE_READ_FAULT_DATA_CONNECT;
                clsLog.LogMessage("clsBRARIMEXSinglePhase452 - ReadFaultData: Reading Fault Data ... ");
                AddEventHandlers();
                bytCommand = new byte[1];
                bytCommand[0] = 0xAA;
                clsLog.LogMessage("clsBRARIMEXSinglePhase452 - ReadFaultData: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                // Only the connect reply is expected here. The 260-byte fault record is requested
                // later.
                _clsComm.Send(bytCommand, 5, false);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Reading the firmware is refused while the unit is flagged with invalid settings.
        /// Otherwise it sends only the connect byte, and HandleReadFirmware parses that connect
        /// reply as the version.
        /// </summary>
        public override void ReadFirmwareVersion()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                // When the settings are invalid no command is sent and no handlers are attached,
                // so nothing reaches ProcessData.
                if (_ustStatus == UNIT_STATUS.INVALID_SETTINGS)
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:InvalidSettings"));
                }
                else
                {
                    _steState = STATE.STATE_READ_FIRMWARE;
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ReadFirmwareVersion: Reading Firmware Version ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ReadingFirmwareVersion"));
                    AddEventHandlers();
                    bytCommand = new byte[1];
                    bytCommand[0] = 0xAA;
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ReadFirmwareVersion: Sending Establishing Connection Command ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                    // The 5-byte connect reply carries the version. HandleReadFirmware reads bytes
                    // 1 and 2 of it.
                    _clsComm.Send(bytCommand, 5, false);
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Starts the read-password flow by handing HandleReadPasswordConnect a synthetic 0xAB.
        /// That branch sets the read state and sends the read-password command straight away, with
        /// no connect round trip.
        /// </summary>
        public override void ReadPassword()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                HandleReadPasswordConnect(new byte[] { 0xAB });
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Resets the fault counter in three steps: connect, send the reset command, then echo the
        /// reset byte back once the control confirms it.
        /// </summary>
        public override void ResetFaultCounter()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                _steState = STATE.STATE_RESET_FAULT_COUNTER_CONNECT;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ResetFaultCounter: Resetting Fault Counter ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ResettingtFaultCounter"));
                AddEventHandlers();
                bytCommand = new byte[1];
                bytCommand[0] = 0xAA;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ResetFaultCounter: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytCommand, 5, false);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Returns the cached settings. When none have been read yet, it builds defaults from the
        /// first RELAY entry in the default settings list. If there is no RELAY entry, a settings
        /// object comes back with only ControlType set.
        /// </summary>
        public override clsSettings RetrieveUserSetting()
        {
            try
            {
                if (_clsSettings == null)
                {
                    _clsSettings = new clsSettings();
                    _clsSettings.ControlType = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3;
                    foreach (clsControlSettings cls in _aryDefaultSettings)
                    {
                        // Only the first RELAY entry is used, because of the break below. The
                        // ground curve defaults to that same curve number.
                        if (cls.CurveType == ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.RELAY)
                        {
                            _clsSettings.CurveType = ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.RELAY;
                            _clsSettings.CurveNumber = cls.CurveNumber;
                            _clsSettings.MinimumTrip = cls.MinTrip.Default;
                            _clsSettings.Adder = cls.Adder.Default;
                            _clsSettings.Multiplier = cls.Multiplier.Default;
                            _clsSettings.MinimumResponseTime = cls.MinResponseTime.Default;
                            _clsSettings.InrushMinimumTripMultiplier = cls.InrushMinTripMultiplier.Default;
                            _clsSettings.InrushActiveTime = cls.InrushActiveTime.Default;
                            _clsSettings.InstantaneousTrip = cls.InstantTrip.Default;
                            _clsSettings.OCTimeDelay = cls.OCTimeDelay.Default;
                            _clsSettings.OCDisabled = false;
                            _clsSettings.GFICurveType = ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.RELAY;
                            _clsSettings.GFICurveNumber = cls.CurveNumber;
                            _clsSettings.GFIMinimumTrip = cls.GFIMinTrip.Default;
                            _clsSettings.GFIAdder = cls.GFIAdder.Default;
                            _clsSettings.GFIMultiplier = cls.GFIMultiplier.Default;
                            _clsSettings.GFIMinimumResponseTime = cls.GFIMinResponseTime.Default;
                            _clsSettings.GFIInrushMinimumTripMultiplier = cls.GFIInrushMinTripMultiplier.Default;
                            _clsSettings.GFIInrushActiveTime = cls.GFIInrushActiveTime.Default;
                            _clsSettings.GFIInstantaneousTrip = cls.GFIInstantTrip.Default;
                            _clsSettings.GFITimeDelay = cls.GFITimeDelay.Default;
                            _clsSettings.UploadGroundCurve = false;

                            break;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
            return _clsSettings;
        }

        /// <summary>
        /// Stores the phase and value for use later in BuildAmpCalibrationMessage, which runs after
        /// the control accepts start-of-record. These fields must stay set until that point.
        /// </summary>
        public override void WriteAmpCalibration(CALIBRATIONS phase, byte bytValue)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                _steState = STATE.STATE_WRITE_AMP_CALIBRATION_CONNECT;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - WriteAmpCalibration: Writing Amp Calibration ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:WrittingAmpCalibration"));
                AddEventHandlers();
                _phsAmpCalibrationPhase = phase;
                _bytAmpCalibrationValue = bytValue;
                bytCommand = new byte[1];
                bytCommand[0] = 0xC2;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - WriteAmpCalibration: Sending Write Amp Calibration Command ... ");
                // This sends a one-byte command and waits for a one-byte reply. The state was set
                // to ..._CONNECT, so HandleWriteAmpCalibrationConnect expects 0xAB.
                _clsComm.Send(bytCommand, 1, false);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Prepares an upload copy of the settings: it generates and loads the phase curve and the
        /// ground curve, converts the display units to the device's integer units, and then starts
        /// the connect, erase, reconnect, write and upload chain. Any curve failure blocks the
        /// connect step, but the unit conversion below still runs.
        /// </summary>
        public override void WriteCalibrationSettings(clsSettings cls)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            bool blnProceed = true;
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - WriteCalibrationSettings: Writing Calibration Settings ... ");

                // Works on a copy, so the caller's settings keep their display units.
                _clsUploadSettings = new clsSettings(cls);
                // The indices are reset to -1 so that a curve name that is not found fails the
                // range check below, instead of reusing a curve from an earlier upload.
                _intCurveIndex = -1;
                _strCurveFilename = string.Empty;
                _intGroundCurveIndex = -1;
                _strGroundCurveFilename = string.Empty;
                _intCurveCurrentIndex = 0;
                _intGroundCurveCurrentIndex = 0;
                _intBytesUploaded = 0;
                _ussState = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UPLOAD_SETTINGS_STATE.GROUP_1;
                if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - WriteCalibrationSettings: Generating over current curve file ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:GeneratingCurveData"));
                    for (int i = 0; i < _aryCurves.Count; i++)
                    {
                        // The name match ignores case and also requires the same curve type, so
                        // two curves that share a name but differ in type are not confused.
                        if (((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[i]).Name.ToLower() == _clsUploadSettings.CurveName.ToLower()
                          && ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[i]).CurveType == _clsUploadSettings.CurveType)
                        {
                            _intCurveIndex = i;
                            break;
                        }
                    }
                    if (_intCurveIndex >= 0 && _intCurveIndex < _aryCurves.Count)
                    {
                        ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveData();
                        ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).SetValues(_clsUploadSettings);
                        // The order matters here. SetValues must come before the curve file is
                        // created, and GetValues afterwards copies back whatever the curve
                        // adjusted into the upload settings.
                        _strCurveFilename = ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).CreateUploadCurveFileType3();
                        ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).GetValues(ref _clsUploadSettings);
                        if (!((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveHEXUploadData(_strCurveFilename))
                        {
                            clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - WriteCalibrationSettings: There was an error loading curve HEX data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                            blnProceed = false;
                        }
                    }
                    else
                    {
                        clsLog.LogMessage(string.Concat("clsBRARIMEXThreePhaseType3 - WriteCalibrationSettings: The curve index was larger than the array. Index: ",
                            _intCurveIndex.ToString(), " Curve Name: ", _clsUploadSettings.CurveName.ToLower(),
                            " Curve Type: ", ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.GetCurveTypeString(_clsUploadSettings.CurveType)));
                        ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                        blnProceed = false;
                    }
                }
                else
                {
                    // When overcurrent is disabled, fixed placeholder values are written, so that
                    // the group 1 parse in HandleWriteSettingsUploadUploadSettings still finds
                    // valid numbers.
                    _clsUploadSettings.CurveNumber = 0;
                    _clsUploadSettings.Divisor = "1";
                    _clsUploadSettings.MinimumTrip = "30";
                    _clsUploadSettings.Scaler = "1";
                }

                if (blnProceed)
                {
                    if (_clsUploadSettings.UploadGroundCurve)
                    {
                        clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - WriteCalibrationSettings: Generating ground curve file ... ");
                        ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:GeneratingGroundCurveData"));
                        for (int i = 0; i < _aryCurves.Count; i++)
                        {
                            // Unlike the phase search, this one also requires SettingType GROUND.
                            if (((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[i]).Name.ToLower() == _clsUploadSettings.GFICurveName.ToLower()
                              && ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[i]).CurveType == _clsUploadSettings.GFICurveType
                                  && ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[i]).SettingType == clsControlSetting.SettingTypes.GROUND)
                            {
                                _intGroundCurveIndex = i;
                                break;
                            }
                        }
                        if (_intGroundCurveIndex >= 0 && _intGroundCurveIndex < _aryCurves.Count)
                        {
                            ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).LoadCurveData();
                            ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).SetValues(_clsUploadSettings);
                            _strGroundCurveFilename = ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).CreateUploadGrndCurveFileType3();
                            ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).GetValues(ref _clsUploadSettings);
                            if (!((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).LoadGroundCurveHEXUploadData(_strGroundCurveFilename))
                            {
                                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - WriteCalibrationSettings: There was an error loading ground curve HEX data ... ");
                                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ErrorLoadingGroundCurveData"));
                                blnProceed = false;
                            }
                        }
                        else
                        {
                            clsLog.LogMessage(string.Concat("clsBRARIMEXThreePhaseType3 - WriteCalibrationSettings: The ground curve index was larger than the array. Index: ",
                                _intGroundCurveIndex.ToString(), " Curve Name: ", _clsUploadSettings.GFICurveName.ToLower(),
                                " Curve Type: ", ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.GetCurveTypeString(_clsUploadSettings.GFICurveType)));
                            ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ErrorLoadingGroundCurveData"));
                            blnProceed = false;
                        }
                    }
                    else
                    {
                        // When no ground curve is uploaded, the GFI curve is still sent as RELAY
                        // number 2 with placeholder values. This mirrors what HandleReadSettings
                        // does for a disabled GFI curve type.
                        _clsUploadSettings.GFICurveType = ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.RELAY;
                        _clsUploadSettings.GFICurveNumber = 2;
                        _clsUploadSettings.GFIDivisor = "1";
                        _clsUploadSettings.GFIMinimumTrip = "30";
                        _clsUploadSettings.GFITimeDelay = "0";
                        _clsUploadSettings.GFIScaler = "1";
                    }
                }

                // Converts seconds to the device's whole milliseconds. For example, "0.25" becomes
                // 250 and "1.5" becomes 1500. The result must fit a short for the byte split that
                // follows.
                _clsUploadSettings.OCTimeDelay = (float.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) * 1000).ToString("###0");
                _clsUploadSettings.GFITimeDelay = (float.Parse(_clsUploadSettings.GFITimeDelay, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) * 1000).ToString("###0");
                // Converts to tenths of a second. For example, "2.5" becomes 25, which
                // HandleReadSettings divides by 10 on read.
                _clsUploadSettings.InrushActiveTime = (float.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) * 10).ToString("###0");
                _clsUploadSettings.GFIInrushActiveTime = (float.Parse(_clsUploadSettings.GFIInrushActiveTime, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) * 10).ToString("###0");
                // The localized "Disabled" text is stored as 0 on the device.
                _clsUploadSettings.InstantaneousTrip = _clsUploadSettings.InstantaneousTrip == _clsResources.FindResourceString("Constant:Disabled") ? "0"
                    : _clsUploadSettings.InstantaneousTrip;
                _clsUploadSettings.GFIInstantaneousTrip = _clsUploadSettings.GFIInstantaneousTrip == _clsResources.FindResourceString("Constant:Disabled") ? "0"
                    : _clsUploadSettings.GFIInstantaneousTrip;
                // Converts to hundredths. For example, "1.25" becomes 125. Adder is sent as 16
                // bits, while Multiplier and MinimumResponseTime are truncated to one byte, so
                // those must not exceed 2.55.
                _clsUploadSettings.Adder = (float.Parse(_clsUploadSettings.Adder, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.GFIAdder = (float.Parse(_clsUploadSettings.GFIAdder, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.Multiplier = (float.Parse(_clsUploadSettings.Multiplier, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.GFIMultiplier = (float.Parse(_clsUploadSettings.GFIMultiplier, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.MinimumResponseTime = (float.Parse(_clsUploadSettings.MinimumResponseTime, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.GFIMinimumResponseTime = (float.Parse(_clsUploadSettings.GFIMinimumResponseTime, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                clsLog.LogSettings(_clsUploadSettings, ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3);
                if (blnProceed)
                {
                    _steState = STATE.STATE_WRITE_SETTINGS_CONNECT;
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - WriteCalibrationSettings: Sending Establishing Connection Command ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                    AddEventHandlers();
                    // This fixed pause comes before the InvalidSettings flag is checked. Without
                    // it, the flag may not reflect the control's state yet.
                    Thread.Sleep(3000);
                    if (_clsComm.InvalidSettings)
                    {
                        // When the control reports invalid settings, the connect byte is sent only
                        // after InvalidSettingsReceived fires, in Communications_InvalidSettings.
                        _clsComm.InvalidSettingsReceived += new clsCommunications.dlgInvalidSettings(Communications_InvalidSettings);
                    }
                    else
                    {
                        bytCommand = new byte[1];
                        bytCommand[0] = 0xAA;
                        _clsComm.Send(bytCommand, 5, false);
                    }
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Keeps the new password for BuildEndOfRecordMessage and for updating the cached password
        /// once the control accepts it. An empty string clears the password.
        /// </summary>
        public override void WritePassword(string strPassword)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                _steState = STATE.STATE_WRITE_PASSWORD_CONNECT;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - WritePassword: Writing Password ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:WrittingPassword"));
                _strPassword = strPassword;
                AddEventHandlers();
                bytCommand = new byte[1];
                bytCommand[0] = 0xC8;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - WritePassword: Sending Write Password Command ... ");
                _clsComm.Send(bytCommand, 1, false);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        #endregion //Interface Methods

        #region EventHandlers

        /// <summary>
        /// Handlers are attached once per command and removed as soon as any reply arrives. Every
        /// next step must call AddEventHandlers again before sending, or its reply is never seen.
        /// </summary>
        private void Communications_DataReceived(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - Communications_DataReceived: Data Received ... ");
                // Unsubscribes before processing, so that replies triggered by ProcessData's own
                // Send are not delivered twice.
                RemoveEventHandlers();
                ProcessData(bytData);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void Communications_ErrorOccurred(string strMessage)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - Communications_ErrorOccurred: Error Occurred ... ");
                RemoveEventHandlers();
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, strMessage);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void Communications_ErrorReceived(string strMessage)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - Communications_ErrorReceived: Error Received ... ");
                RemoveEventHandlers();
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, strMessage);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Used as a one-shot handler. It unsubscribes itself and then resends the connect byte,
        /// expecting a 2-byte reply.
        /// </summary>
        private void Communications_InvalidSettings()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - Communications_InvalidSettings: Invalid Settings Received ... ");
                _clsComm.InvalidSettingsReceived -= new clsCommunications.dlgInvalidSettings(Communications_InvalidSettings);
                bytCommand = new byte[1];
                bytCommand[0] = 0xAA;
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - Communications_InvalidSettings: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                // DataReceived must already be attached here. Both subscribers call
                // AddEventHandlers before registering this handler.
                _clsComm.Send(bytCommand, 2, false);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void Communications_NoFirmware()
        {
            try
            {
                throw new Exception("clsBRARIMEXThreePhaseType3 - Communications_NoFirmware: Not Implemented");
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void Communications_TimeoutOccurred()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - Communications_TimeoutOccurred: Timeout Occurred ... ");
                RemoveEventHandlers();
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:TimeoutOccurred"));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:TimeoutOccurred"));
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        #endregion //EventHandlers

        #region Private Methods

        /// <summary>
        /// These are multicast subscriptions. Calling this twice without a reply in between
        /// attaches the handlers twice, which delivers each event twice, so each step must
        /// subscribe once and only before its Send.
        /// </summary>
        private void AddEventHandlers()
        {
            try
            {
                _clsComm.DataReceived += new clsCommunications.dlgDataReceived(Communications_DataReceived);
                _clsComm.ErrorOccurred += new clsCommunications.dlgErrorOccurred(Communications_ErrorOccurred);
                _clsComm.ErrorReceived += new clsCommunications.dlgErrorReceived(Communications_ErrorReceived);
                _clsComm.TimeoutOccurred += new clsCommunications.dlgTimeoutOccurred(Communications_TimeoutOccurred);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Builds a 7-byte record: ':' marker, length 1, a 16-bit address chosen by phase, a type
        /// byte, the value, and a checksum.
        /// </summary>
        private byte[] BuildAmpCalibrationMessage()
        {
            byte[] bytCommand = null;
            byte bytChecksum = 0;
            try
            {
                bytCommand = new byte[7];
                bytCommand[0] = 0x3A;
                bytCommand[1] = 0x01;
                switch (_phsAmpCalibrationPhase)
                {
                    case CALIBRATIONS.PHASE_A:
                        bytCommand[2] = 0x00;
                        bytCommand[3] = 0x0E;
                        break;
                    case CALIBRATIONS.PHASE_B:
                        bytCommand[2] = 0x00;
                        bytCommand[3] = 0x0F;
                        break;
                    case CALIBRATIONS.PHASE_C:
                        bytCommand[2] = 0x00;
                        bytCommand[3] = 0x10;
                        break;
                    case CALIBRATIONS.GFI_LOW:
                        bytCommand[2] = 0x00;
                        bytCommand[3] = 0x11;
                        break;
                    case CALIBRATIONS.GFI_HIGH:
                        bytCommand[2] = 0x00;
                        bytCommand[3] = 0x12;
                        break;
                    default:
                        throw new Exception("clsBRARIMEXThreePhaseType3 - BuildAmpCalibrationMessage: Invalid Phase");
                }
                bytCommand[4] = 0x00;
                bytCommand[5] = _bytAmpCalibrationValue;
                // The checksum sums bytes 1 to 5 and stores the two's complement, so bytes 1 to 6
                // sum to 0 mod 256. For example, a sum of 0x1F gives a checksum of 0xE1.
                for (int i = 1; i < bytCommand.Length - 1; i++)
                {
                    bytChecksum += bytCommand[i];
                }
                bytChecksum = (byte)((~bytChecksum + 0x01) & 0xFF);
                bytCommand[6] = bytChecksum;
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
            return bytCommand;
        }

        /// <summary>
        /// Builds the 8-byte password record at address 0x00DB. With no password, all eight bytes
        /// are 0xFF, which HandleReadPassword treats as not set.
        /// </summary>
        private byte[] BuildEndOfRecordMessage()
        {
            byte[] bytCommand = null;
            byte[] bytBuffer = null;
            byte bytChecksum = 0;
            try
            {
                bytCommand = new byte[14];
                bytCommand[0] = 0x3A;
                bytCommand[1] = 0x08;
                bytCommand[2] = 0x00;
                bytCommand[3] = 0xDB;
                bytCommand[4] = 0x00;
                if (_strPassword != string.Empty)
                {
                    bytBuffer = new ASCIIEncoding().GetBytes(_strPassword);
                    // A password longer than 8 ASCII bytes overruns into the checksum slot and
                    // beyond, so callers must keep it to 8 or fewer. Shorter passwords leave 0x00
                    // padding.
                    Buffer.BlockCopy(bytBuffer, 0, bytCommand, 5, bytBuffer.Length);
                }
                else
                {
                    for (int i = 0; i < PASSWORD_LENGTH; i++)
                    {
                        bytCommand[i + 5] = 0xFF;
                    }
                }
                for (int i = 1; i < bytCommand.Length - 1; i++)
                {
                    bytChecksum += bytCommand[i];
                }
                bytChecksum = (byte)((~bytChecksum + 0x01) & 0xFF);
                bytCommand[13] = bytChecksum;
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
            return bytCommand;
        }

        private void HandleReadAmps(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadAmps: Read Amps State ... ");
                // Each current is little-endian: the low byte comes first. For example, bytes
                // 0x10,0x02 give 0x0210, which is 528.
                clsAmpData clsAD = new clsAmpData(ref _sfkState, ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3, (ushort)(bytData[1] * 256 + bytData[0]),
                    (ushort)(bytData[3] * 256 + bytData[2]), (ushort)(bytData[5] * 256 + bytData[4]), (ushort)(bytData[7] * 256 + bytData[6]), _blnReverseFaultEnabled);
                ThreadPool.QueueUserWorkItem(NotifyObserversReadAmpDataComplete, clsAD);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleReadAmpCalibration(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadAmpCalibration: Read Amp Calibration State ... ");
                // Bytes 6 to 11 are single calibration bytes placed between the 16-bit readings.
                // Bytes 12 to 15 hold the remaining two readings.
                clsAmpData clsAD = new clsAmpData(ref _sfkState, ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3, (ushort)(bytData[1] * 256 + bytData[0]),
                    (ushort)(bytData[3] * 256 + bytData[2]), (ushort)(bytData[5] * 256 + bytData[4]), (ushort)(bytData[13] * 256 + bytData[12]),
                    (ushort)(bytData[15] * 256 + bytData[14]), _blnReverseFaultEnabled, bytData[6], bytData[7], bytData[8], bytData[9], bytData[10], bytData[11]);
                ThreadPool.QueueUserWorkItem(NotifyObserversReadAmpDataComplete, clsAD);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleReadFaultDataConnect(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadFaultDataConnect: Read Fault Data Connect State ... ");
                // 0xAB means the connection was accepted and 0xAC means an error. The memory-error
                // check looks at byte 1, so a one-byte reply that matches neither throws
                // IndexOutOfRange, which goes to the catch.
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_READ_FAULT_DATA;
                    AddEventHandlers();
                    bytCommand = new byte[1];
                    bytCommand[0] = 0xB7;
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadFaultDataConnect: Sending Request for fault data ... ");
                    // The fault history record is expected to be 260 bytes. clsFaultDataGrid
                    // checks its checksum.
                    _clsComm.Send(bytCommand, 260, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadFaultDataConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadFaultDataConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleReadFaultData(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadFaultData: Read Fault Data State ... ");
                clsFaultDataGrid clsFDG = new clsFaultDataGrid(ref _sfkState, ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3, bytData, _blnReverseFaultEnabled);
                if (!clsFDG.ChecksumIsValid)
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:DataVerificationFailed"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObserversReadFaultDataGridComplete, clsFDG);
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleReadFirmware(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadFirmware: Read Firmware State ... ");
                // Byte 2 is the major part and byte 1 the minor part. For example, 3 and 7 give
                // "3.07".
                _strFirmwareVersion = (((Convert.ToInt32(bytData[2]) * 100f) + Convert.ToInt32(bytData[1])) / 100f).ToString("f2");
                clsLog.LogMessage(string.Concat("clsBRARIMEXThreePhaseType3 - HandleReadFirmware: Firmware is: ", _strFirmwareVersion));
                ResetState();
                ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:FirmwareVersion").Replace("FIRMWARE_VERSION", _strFirmwareVersion));
                ThreadPool.QueueUserWorkItem(NotifyObserversDisplayFirmware, _strFirmwareVersion);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleResetFaultCounterConnect(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleResetFaultCounterConnect: Reset Fault Counter Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_RESET_FAULT_COUNTER;
                    AddEventHandlers();
                    bytCommand = new byte[1];
                    bytCommand[0] = 0xCF;
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleResetFaultCounterConnect: Sending Reset Fault Counter Command ... ");
                    _clsComm.Send(bytCommand, 1, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleResetFaultCounterConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleResetFaultCounterConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleResetFaultCounter(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleResetFaultCounter: Reset Fault Counter State ... ");
                // The control echoes 0xCF on success. The tool then sends 0xCF once more as an
                // acknowledgement, with no handlers attached, so any reply to it is ignored.
                if (bytData[0] == 0xCF)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleResetFaultCounter: Reset Fault Counter was successful");
                    bytCommand = new byte[1];
                    bytCommand[0] = 0xCF;
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleResetFaultCounter: Sending Reset Fault Counter Command ... ");
                    _clsComm.Send(bytCommand, 1, false);
                    ThreadPool.QueueUserWorkItem(NotifyObserversResetFaultCounterComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Called directly from ReadPassword with a fake 0xAB, and through ProcessData in
        /// STATE_READ_PASSWORD_CONNECT.
        /// </summary>
        private void HandleReadPasswordConnect(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadPasswordConnect: Read Password Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_READ_PASSWORD;
                    AddEventHandlers();
                    bytCommand = new byte[1];
                    bytCommand[0] = 0xB8;
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadPasswordConnect: Sending Read Password Command ... ");
                    _clsComm.Send(bytCommand, 9, false);
                }
                else if (bytData[0] == 0xCB)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadPasswordConnect: Invalid Settings received. Send connect command again ... ");
                    AddEventHandlers();
                    _clsComm.InvalidSettingsReceived += new clsCommunications.dlgInvalidSettings(Communications_InvalidSettings);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadPasswordConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadPasswordConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleReadPassword(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytBuffer = null;
            int intPasswordIndex = 0;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadPassword: Read Password State ... ");
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadPassword: Checking if password is set ... ");
                // Counts the bytes before the first 0xFF, skipping the last byte. An unset
                // password starts with 0xFF, so the count is 0.
                for (int i = 0; i < bytData.Length - 1; i++)
                {
                    if (bytData[i] == 0xFF)
                    {
                        break;
                    }
                    intPasswordIndex++;
                }
                // Only a full 8-byte password counts as set. A shorter run before 0xFF is treated
                // as no password.
                if (intPasswordIndex == PASSWORD_LENGTH)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadPassword: Password is set ... ");
                    _blnUsePassword = true;
                    // Copies everything except the last byte, so with a 9-byte reply the password
                    // is up to 8 ASCII characters, with any trailing zero padding removed.
                    bytBuffer = new byte[bytData.Length - 1];
                    Buffer.BlockCopy(bytData, 0, bytBuffer, 0, bytBuffer.Length);
                    _strCurrentPassword = Encoding.ASCII.GetString(bytBuffer).TrimEnd('\0');
                }
                else
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadPassword: Password is not set ... ");
                    _blnUsePassword = false;
                    _strCurrentPassword = string.Empty;
                }
                ThreadPool.QueueUserWorkItem(NotifyObserversGetPasswordComplete);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Decodes the settings record into display units, which are the inverse of the scaling in
        /// WriteCalibrationSettings. Replies shorter than 38 bytes leave the extended curve fields
        /// at -1.
        /// </summary>
        private void HandleReadSettings(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleReadSettings: Read Settings State ... ");
                _clsSettings = new clsSettings();
                _clsSettings.ControlType = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3;
                _clsSettings.CurveNumber = bytData[1];
                // CurveNumber comes from a byte, so this guard never fires for this source.
                if (_clsSettings.CurveNumber < 0) _clsSettings.CurveNumber = 0;
                _clsSettings.InrushMinimumTripMultiplier = bytData[3].ToString();
                _clsSettings.InrushActiveTime = (((bytData[4]) + (bytData[5] * 256)) / 10f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                _clsSettings.CurveType = DetermineCurveType(bytData[6]);
                _clsSettings.Divisor = bytData[7].ToString();
                _clsSettings.Scaler = bytData[8].ToString();
                // A Scaler of 0 is stored as 1, so the MinimumTrip division below cannot divide by
                // zero.
                if (byte.Parse(_clsSettings.Scaler, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) == 0)
                {
                    _clsSettings.Scaler = "1";
                }
                // MinimumTrip is raw / Scaler * Divisor. For example, raw 60, Scaler 2, Divisor 1
                // gives 30.
                _clsSettings.MinimumTrip = (((float)bytData[9] / (float)byte.Parse(_clsSettings.Scaler, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture)
                    * byte.Parse(_clsSettings.Divisor, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture))).ToString();
                if (_clsSettings.CurveType == ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.FUSE)
                {
                    // FUSE curves show the trip divided by 2.2, with the result truncated. The
                    // 0.00001 keeps exact values from dropping by one: 66 / 2.2 gives 30, not 29.
                    _clsSettings.MinimumTrip = Math.Truncate((float.Parse(_clsSettings.MinimumTrip, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) / 2.2) + 0.00001).ToString();
                }
                _clsSettings.GFITimeDelay = (((bytData[10]) + (bytData[11] * 256)) / 1000f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                _clsSettings.OCTimeDelay = (((bytData[12]) + (bytData[13] * 256)) / 1000f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                _clsSettings.InstantaneousTrip = ((bytData[16]) + (bytData[17] * 256)).ToString();
                // Flag byte: bit 0 means GFI is enabled, bit 1 means OC is enabled, and bit 2
                // means reverse fault. These are the same bits that group 2 writes.
                _clsSettings.GFIDisabled = (bytData[18] & 0x01) == 0;
                _clsSettings.UploadGroundCurve = !(_clsSettings.GFIDisabled);
                _clsSettings.OCDisabled = (bytData[18] & 0x02) == 0;
                if (_clsSettings.OCDisabled)
                {
                    _clsSettings.CurveType = clsBRARIMEXCurveBase.CurveTypes.DISABLED;
                    _clsSettings.CurveNumber = 0;
                }
                _clsSettings.ReverseFaultData = (bytData[18] & 0x04) > 0;
                _blnReverseFaultEnabled = _clsSettings.ReverseFaultData;
                // Here the order is raw / byte21 * byte20, and the stored GFIDivisor is byte 20
                // while GFIScaler is byte 21. If byte 21 is 0, the float division gives Infinity
                // or NaN, which fails the <= 0 check and is kept. The fallback to 1 applies only
                // to zero or negative values.
                _clsSettings.GFIMinimumTrip = (((float)bytData[19] / (float)bytData[21]) * bytData[20]).ToString();
                if (float.Parse(_clsSettings.GFIMinimumTrip, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) <= 0)
                {
                    _clsSettings.GFIMinimumTrip = "1";
                }
                _clsSettings.GFIScaler = bytData[21].ToString();
                _clsSettings.GFIDivisor = bytData[20].ToString();
                _clsSettings.GFIInstantaneousTrip = ((bytData[22]) + (bytData[23] * 256)).ToString();
                _clsSettings.GFIInrushMinimumTripMultiplier = bytData[24].ToString();
                if (int.Parse(_clsSettings.GFIInrushMinimumTripMultiplier, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) <= 0)
                {
                    _clsSettings.GFIInrushMinimumTripMultiplier = "1";
                }
                _clsSettings.GFIInrushActiveTime = (((bytData[25]) + (bytData[26] * 256)) / 10f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                _clsSettings.GFICurveNumber = bytData[27];
                if (bytData.Length >= 38)
                {
                    // A disabled GFI curve type is shown as RELAY curve 2, matching the
                    // placeholder that WriteCalibrationSettings uploads.
                    _clsSettings.GFICurveType = DetermineCurveType(bytData[28]);
                    if (_clsSettings.GFICurveType == ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                    {
                        _clsSettings.GFICurveType = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                        _clsSettings.GFICurveNumber = 2;
                    }
                    _clsSettings.GFIAdder = (((bytData[29]) + (bytData[30] * 256)) / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    _clsSettings.GFIMultiplier = (bytData[31] / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    _clsSettings.GFIMinimumResponseTime = (bytData[32] / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    _clsSettings.Adder = (((bytData[33]) + (bytData[34] * 256)) / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    _clsSettings.Multiplier = (bytData[35] / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    _clsSettings.MinimumResponseTime = (bytData[36] / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    if (_clsSettings.GFICurveType == clsBRARIMEXCurveBase.CurveTypes.FUSE)
                    {
                        _clsSettings.GFIMinimumTrip = Math.Truncate((float.Parse(_clsSettings.GFIMinimumTrip, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) / 2.2) + 0.00001).ToString();
                    }
                }
                else
                {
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
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWriteAmpCalibrationConnect(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationConnect: Write Amp Calibration Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_START_OF_RECORD;
                    AddEventHandlers();
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationConnect: Sending Amp Calibration Start Of Record ... ");
                    // Start-of-record expects a 2-byte acknowledgement: 0xAB, 0xA9.
                    _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWriteAmpCalibrationStartRecord(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record was successful ... ");
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION;
                    AddEventHandlers();
                    bytCommand = BuildAmpCalibrationMessage();
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationStartRecord: Sending New Amp Calibration Value ... ");
                    _clsComm.Send(bytCommand, 2, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationStartRecord: WriteAmp Calibration Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWriteAmpCalibration(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibration: Write Amp Calibration State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibration: Write Amp Calibration Value was successful ... ");
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD;
                    AddEventHandlers();
                    // The return value is discarded. The message sent is the comm layer's
                    // END_OF_RECORD.
                    BuildEndOfRecordMessage();
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibration: Sending Amp Calibration End Of Record ... ");
                    _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWriteAmpCalibrationEndRecord(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record State ... ");
                if (bytData[0] == 0xAB)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was successful ... ");
                    // Waits for the control to restart after calibration before reporting
                    // completion. A missing CalibrationRestartDelay setting throws here, before
                    // observers are notified.
                    Thread.Sleep(int.Parse(ConfigurationManager.AppSettings["CalibrationRestartDelay"].ToString(), NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture));
                    ThreadPool.QueueUserWorkItem(NotifyObserversWriteAmpCalibrationComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWritePasswordConnect(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordConnect: Write Password Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_WRITE_PASSWORD_START_OF_RECORD;
                    AddEventHandlers();
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordConnect: Sending Password Start Of Record ... ");
                    _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWritePasswordStartRecord(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordStartRecord: Write Password Start Of Record State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordStartRecord: Write Password Start Of Record was successful ... ");
                    _steState = STATE.STATE_WRITE_PASSWORD;
                    AddEventHandlers();
                    // The password data record goes out between start-of-record and end-of-record.
                    bytCommand = BuildEndOfRecordMessage();
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordStartRecord: Sending New Password ... ");
                    _clsComm.Send(bytCommand, 2, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordStartRecord: Write Password Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordStartRecord: Write Password Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWritePassword(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePassword: Write Password State ... ");
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePassword: Write Password was successful ... ");
                    _steState = STATE.STATE_WRITE_PASSWORD_END_OF_RECORD;
                    AddEventHandlers();
                    // Same as in HandleWriteAmpCalibration: the built record is not used, and
                    // END_OF_RECORD goes out instead.
                    BuildEndOfRecordMessage();
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePassword: Sending Password End OF Record ... ");
                    _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePassword: Write New Password was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePassword: Write New Password was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWritePasswordEndRecord(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordEndRecord: Write Password End Of Record State ... ");
                if (bytData[0] == 0xAB)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordEndRecord: Write Password End Of Record was successful ... ");
                    // The cached password is updated only after the control confirms
                    // end-of-record, so a failed write keeps the old value.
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
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordEndRecord: Write Password End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWritePasswordEndRecord: Write Password End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Write-settings step 2: after connecting, the stored settings are erased before anything
        /// is uploaded.
        /// </summary>
        private void HandleWriteSettingsConnect(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsConnect: Write Settings Connect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_ERASE_SETTINGS;
                    AddEventHandlers();
                    bytCommand = new byte[1];
                    bytCommand[0] = 0xCD;
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsConnect: Sending Erase Settings Command ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErasingSettings"));
                    _clsComm.Send(bytCommand, 1, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleEraseSettings(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleEraseSettings: Erase Settings State ... ");
                // While erasing, the control keeps echoing 0xCD, and each echo is answered with
                // 0xCD. 0xCB signals the end of the erase and triggers a reconnect.
                if (bytData[0] == 0xCD)
                {
                    AddEventHandlers();
                    bytCommand = new byte[1];
                    bytCommand[0] = 0xCD;
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleEraseSettings: Sending Erase Settings Command Again ... ");
                    _clsComm.Send(bytCommand, 1, false);
                }
                else if (bytData[0] == 0xCB)
                {
                    _steState = STATE.STATE_WRITE_SETTINGS_RECONNECT;
                    AddEventHandlers();
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleEraseSettings: Reconnecting ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:EstablishConnection"));
                    bytCommand = new byte[1];
                    bytCommand[0] = 0xAA;
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleEraseSettings: Sending Establishing Connection Command ... ");
                    _clsComm.Send(bytCommand, 2, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleEraseSettings: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleEraseSettings: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Step 4: after reconnecting, the write-settings command is sent. Its 0xAB reply starts
        /// either the curve upload or the direct settings upload.
        /// </summary>
        private void HandleWriteSettingsReconnect(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytCommand = null;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsReconnect: Write Settings Reconnect State ... ");
                if (bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_WRITE_SETTINGS_COMMAND;
                    AddEventHandlers();
                    bytCommand = new byte[1];
                    bytCommand[0] = 0xC7;
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsReconnect: Sending Write Settings Command ... ");
                    _clsComm.Send(bytCommand, 1, false);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsReconnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsReconnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWriteSettingsCommand(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            int intTotalBytesToUpload = 0;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsCommand: Write Settings Command State ... ");
                if (bytData[0] == 0xAB)
                {
                    if (_clsUploadSettings.CurveType != ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                    {
                        _steState = STATE.STATE_UPLOAD_CURVE;
                        // _intCurveIndex was validated in WriteCalibrationSettings. This branch
                        // relies on the settings upload being prepared first, since it uses the
                        // same CurveType check.
                        intTotalBytesToUpload = ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).TotalCurveBytes;
                        ThreadPool.QueueUserWorkItem(NotifyObserversDisplayCurveProgress, intTotalBytesToUpload);
                        AddEventHandlers();
                        ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingCurveData"));
                        clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsCommand: Sending Start Of Record ... ");
                        _clsComm.Send(_clsComm.START_OF_CURVE_RECORD, 2, false);
                    }
                    else
                    {
                        _steState = STATE.STATE_UPLOAD_SETTINGS;
                        AddEventHandlers();
                        clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsCommand: Sending Upload Settings Start Command  ... ");
                        _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                    }
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsCommand: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsCommand: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Uploads the phase curve one line per acknowledgement. An empty line means the curve is
        /// finished, and the flow moves on to the ground curve or to the settings records.
        /// </summary>
        private void HandleWriteSettingsUploadCurve(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            string strCurveData = string.Empty;
            byte[] bytBuffer = null;
            int intCharIndex = 0;
            int intTotalBytesToUpload = 0;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Writing Curve Data ... ");
                // The single-byte codes are checked before the two-byte 0xAB pairs, so a lone 0xAE
                // or 0xFF is handled without indexing byte 1.
                if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    ThreadPool.QueueUserWorkItem(NotifyObserversUpdateProgress, _intBytesUploaded);
                    strCurveData = ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).GetUploadCurveData(_intCurveCurrentIndex);
                    _intCurveCurrentIndex++;
                    // Each line is a hex string. For example, "3A0100" becomes 3 bytes: 0x3A,
                    // 0x01, 0x00. An odd length would drop the last character.
                    if (strCurveData != string.Empty)
                    {
                        AddEventHandlers();
                        _intBytesUploaded = _intBytesUploaded + (strCurveData.Length / 2);
                        bytBuffer = new byte[strCurveData.Length / 2];
                        intCharIndex = 0;
                        for (int i = 0; i < strCurveData.Length; i += 2)
                        {
                            bytBuffer[intCharIndex] = byte.Parse(strCurveData.Substring(i, 2), NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                            intCharIndex++;
                        }
                        clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Sending next line of curve data... ");
                        _clsComm.Send(bytBuffer, 2, false);
                    }
                    else
                    {
                        // This call is synchronous, unlike the other notifications, so the
                        // progress display is closed before the next phase starts its own.
                        NotifyObserversCloseProgress();
                        if (_clsUploadSettings.UploadGroundCurve)
                        {
                            _steState = STATE.STATE_UPLOAD_GROUND_CURVE;
                            // Progress restarts from 0 for the ground curve.
                            _intBytesUploaded = 0;
                            intTotalBytesToUpload = ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).TotalGroundCurveBytes;
                            ThreadPool.QueueUserWorkItem(NotifyObserversDisplayGroundCurveProgress, intTotalBytesToUpload);
                            AddEventHandlers();
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingGroundCurveData"));
                            clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Sending Start Of Record ... ");
                            _clsComm.Send(_clsComm.START_OF_CURVE_RECORD, 2, false);
                        }
                        else
                        {
                            _steState = STATE.STATE_UPLOAD_SETTINGS;
                            AddEventHandlers();
                            clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Sending Upload Settings Start Command  ... ");
                            _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                        }
                    }
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWriteSettingsUploadGroundCurve(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            string strCurveData = string.Empty;
            byte[] bytBuffer = null;
            int intCharIndex = 0;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadGroundCurve: Writing Curve Data ... ");
                if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadGroundCurve: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadGroundCurve: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadGroundCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadGroundCurve: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    ThreadPool.QueueUserWorkItem(NotifyObserversUpdateProgress, _intBytesUploaded);
                    strCurveData = ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).GetUploadGroundCurveData(_intGroundCurveCurrentIndex);
                    _intGroundCurveCurrentIndex++;
                    if (strCurveData != string.Empty)
                    {
                        AddEventHandlers();
                        _intBytesUploaded = _intBytesUploaded + (strCurveData.Length / 2);
                        bytBuffer = new byte[strCurveData.Length / 2];
                        intCharIndex = 0;
                        for (int i = 0; i < strCurveData.Length; i += 2)
                        {
                            bytBuffer[intCharIndex] = byte.Parse(strCurveData.Substring(i, 2), NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
                            intCharIndex++;
                        }
                        clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadGroundCurve: Sending next line of ground curve data... ");
                        _clsComm.Send(bytBuffer, 2, false);
                    }
                    else
                    {
                        NotifyObserversCloseProgress();
                        _steState = STATE.STATE_UPLOAD_SETTINGS;
                        AddEventHandlers();
                        clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Sending Upload Settings Start Command  ... ");
                        _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                    }
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadCurve: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Sends the three settings records in order, GROUP_1 to GROUP_3, one per acknowledgement.
        /// The next acknowledgement in COMPLETE sends end-of-record. _ussState must start at
        /// GROUP_1, which WriteCalibrationSettings sets.
        /// </summary>
        private void HandleWriteSettingsUploadUploadSettings(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            byte[] bytSettingsData;
            byte bytChecksum = 0;
            int intGFIFlags = 0;
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Writing Curve Data ... ");
                if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    AddEventHandlers();
                    switch (_ussState)
                    {
                        case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UPLOAD_SETTINGS_STATE.GROUP_1:
                            bytSettingsData = new byte[15];
                            bytSettingsData[0] = 0x3A;
                            bytSettingsData[1] = 0x09;
                            bytSettingsData[2] = 0x00;
                            bytSettingsData[3] = 0x96;
                            bytSettingsData[4] = 0x00;
                            // Group 1 is 9 data bytes at address 0x0096. The layout matches bytes
                            // 1 to 9 of the settings read.
                            bytSettingsData[5] = (byte)_clsUploadSettings.CurveNumber;
                            bytSettingsData[6] = 0x00;
                            bytSettingsData[7] = byte.Parse(_clsUploadSettings.InrushMinimumTripMultiplier, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            // Values are little-endian, low byte first. For example, 25 gives
                            // 0x19, 0x00.
                            bytSettingsData[8] = (byte)short.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[9] = (byte)(short.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >> 8);
                            bytSettingsData[10] = DetermineCurveID(_clsUploadSettings.CurveType);
                            // Divisor and Scaler are forced to at least 1, so the device never
                            // stores a zero divisor.
                            bytSettingsData[11] = int.Parse(_clsUploadSettings.Divisor, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) < 1
                                ? (byte)1 : byte.Parse(_clsUploadSettings.Divisor, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[12] = int.Parse(_clsUploadSettings.Scaler, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) < 1
                                ? (byte)1 : byte.Parse(_clsUploadSettings.Scaler, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[13] = byte.Parse(_clsUploadSettings.MinimumTrip, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            for (int i = 1; i < bytSettingsData.Length - 1; i++)
                            {
                                bytChecksum += bytSettingsData[i];
                            }
                            bytChecksum = (byte)((~bytChecksum + 0x01) & 0xFF);
                            bytSettingsData[bytSettingsData.Length - 1] = bytChecksum;
                            _ussState = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UPLOAD_SETTINGS_STATE.GROUP_2;
                            clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Sending Group 1 Data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytSettingsData, 2, false);
                            break;
                        case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UPLOAD_SETTINGS_STATE.GROUP_2:
                            if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                            {
                                // These bits are the same flags that HandleReadSettings decodes
                                // from byte 18: 0x02 for OC, 0x01 for GFI and 0x04 for reverse
                                // fault.
                                intGFIFlags = intGFIFlags | 0x02;
                            }
                            if (_clsUploadSettings.UploadGroundCurve)
                            {
                                intGFIFlags = intGFIFlags | 0x01;
                            }
                            if (_clsUploadSettings.ReverseFaultData)
                            {
                                intGFIFlags = intGFIFlags | 0x04;
                            }
                            // Group 2 is 18 data bytes at address 0x009F. The bytes 9 and 10 sent
                            // as zero correspond to the read bytes 14 and 15, which are not
                            // decoded.
                            bytSettingsData = new byte[24];
                            bytSettingsData[0] = 0x3A;
                            bytSettingsData[1] = 0x12;
                            bytSettingsData[2] = 0x00;
                            bytSettingsData[3] = 0x9F;
                            bytSettingsData[4] = 0x00;
                            // GFITimeDelay is already in milliseconds. short.Parse throws above
                            // 32767, for example above 32.767 s.
                            bytSettingsData[5] = (byte)short.Parse(_clsUploadSettings.GFITimeDelay, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[6] = (byte)(short.Parse(_clsUploadSettings.GFITimeDelay, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >> 8);
                            bytSettingsData[7] = (byte)short.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[8] = (byte)(short.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >> 8);
                            bytSettingsData[9] = 0x00;
                            bytSettingsData[10] = 0x00;
                            bytSettingsData[11] = (byte)short.Parse(_clsUploadSettings.InstantaneousTrip, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[12] = (byte)(short.Parse(_clsUploadSettings.InstantaneousTrip, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >> 8);
                            bytSettingsData[13] = (byte)intGFIFlags;
                            bytSettingsData[14] = byte.Parse(_clsUploadSettings.GFIMinimumTrip, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[15] = int.Parse(_clsUploadSettings.GFIDivisor, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) < 1
                                ? (byte)1 : byte.Parse(_clsUploadSettings.GFIDivisor, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[16] = int.Parse(_clsUploadSettings.GFIScaler, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) < 1
                                ? (byte)1 : byte.Parse(_clsUploadSettings.GFIScaler, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[17] = (byte)short.Parse(_clsUploadSettings.GFIInstantaneousTrip, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[18] = (byte)(short.Parse(_clsUploadSettings.GFIInstantaneousTrip, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >> 8);
                            bytSettingsData[19] = byte.Parse(_clsUploadSettings.GFIInrushMinimumTripMultiplier, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[20] = (byte)short.Parse(_clsUploadSettings.GFIInrushActiveTime, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[21] = (byte)(short.Parse(_clsUploadSettings.GFIInrushActiveTime, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >> 8);
                            bytSettingsData[22] = (byte)_clsUploadSettings.GFICurveNumber;
                            for (int i = 1; i < bytSettingsData.Length - 1; i++)
                            {
                                bytChecksum += bytSettingsData[i];
                            }
                            bytChecksum = (byte)((~bytChecksum + 0x01) & 0xFF);
                            bytSettingsData[bytSettingsData.Length - 1] = bytChecksum;
                            _ussState = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UPLOAD_SETTINGS_STATE.GROUP_3;
                            clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Sending Group 2 Data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytSettingsData, 2, false);
                            break;
                        case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UPLOAD_SETTINGS_STATE.GROUP_3:
                            // Group 3 is 9 data bytes at address 0x00B1. Multiplier and response
                            // times occupy one byte each, so only values up to 255 hundredths
                            // survive the cast.
                            bytSettingsData = new byte[15];
                            bytSettingsData[0] = 0x3A;
                            bytSettingsData[1] = 0x09;
                            bytSettingsData[2] = 0x00;
                            bytSettingsData[3] = 0xB1;
                            bytSettingsData[4] = 0x00;
                            bytSettingsData[5] = DetermineCurveID(_clsUploadSettings.GFICurveType);
                            bytSettingsData[6] = (byte)short.Parse(_clsUploadSettings.GFIAdder, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[7] = (byte)(short.Parse(_clsUploadSettings.GFIAdder, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >> 8);
                            bytSettingsData[8] = (byte)short.Parse(_clsUploadSettings.GFIMultiplier, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[9] = (byte)short.Parse(_clsUploadSettings.GFIMinimumResponseTime, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[10] = (byte)short.Parse(_clsUploadSettings.Adder, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[11] = (byte)(short.Parse(_clsUploadSettings.Adder, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture) >> 8);
                            bytSettingsData[12] = (byte)short.Parse(_clsUploadSettings.Multiplier, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            bytSettingsData[13] = (byte)short.Parse(_clsUploadSettings.MinimumResponseTime, NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                            for (int i = 1; i < bytSettingsData.Length - 1; i++)
                            {
                                bytChecksum += bytSettingsData[i];
                            }
                            bytChecksum = (byte)((~bytChecksum + 0x01) & 0xFF);
                            bytSettingsData[bytSettingsData.Length - 1] = bytChecksum;
                            _ussState = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UPLOAD_SETTINGS_STATE.COMPLETE;
                            clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Sending Group 3 Data ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytSettingsData, 2, false);
                            break;
                        case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UPLOAD_SETTINGS_STATE.COMPLETE:
                            // The end-of-record reply is handled in HandleWriteSettingsComplete,
                            // and _ussState is cleared for the next upload.
                            _steState = STATE.STATE_WRITE_SETTINGS_COMPLETE;
                            _ussState = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.UPLOAD_SETTINGS_STATE.NONE;
                            clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Sending End Of Record ... ");
                            ThreadPool.QueueUserWorkItem(NotifyObservers, _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                            break;
                    }
                }
                else if (bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsUploadUploadSettings: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        private void HandleWriteSettingsComplete(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsComplete: Writing Curve Data ... ");
                if (bytData[0] == 0xAB)
                {
                    ThreadPool.QueueUserWorkItem(NotifyObserversWriteSettingsComplete);
                }
                else if (bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsComplete: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsComplete: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsComplete: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsComplete: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - HandleWriteSettingsComplete: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(NotifyObserversDisplayError, _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Dispatches each reply by the state set before the matching Send. A state with no handler
        /// throws, and the catch logs it.
        /// </summary>
        private void ProcessData(byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhaseType3 - ProcessData: Processing Data ... ");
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
                    case STATE.STATE_UPLOAD_GROUND_CURVE:
                        HandleWriteSettingsUploadGroundCurve(bytData);
                        break;
                    case STATE.STATE_UPLOAD_SETTINGS:
                        HandleWriteSettingsUploadUploadSettings(bytData);
                        break;
                    case STATE.STATE_WRITE_SETTINGS_COMPLETE:
                        HandleWriteSettingsComplete(bytData);
                        break;
                    default:
                        throw new Exception("clsBRARIMEXThreePhaseType3 - ProcessData: Invalid State");
                }
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        /// <summary>
        /// Removing a delegate that was never added does nothing, so this is called at the start of
        /// every reply or error path.
        /// </summary>
        private void RemoveEventHandlers()
        {
            try
            {
                _clsComm.DataReceived -= new clsCommunications.dlgDataReceived(Communications_DataReceived);
                _clsComm.ErrorOccurred -= new clsCommunications.dlgErrorOccurred(Communications_ErrorOccurred);
                _clsComm.ErrorReceived -= new clsCommunications.dlgErrorReceived(Communications_ErrorReceived);
                _clsComm.TimeoutOccurred -= new clsCommunications.dlgTimeoutOccurred(Communications_TimeoutOccurred);
            }
            catch (Exception Ex)
            {
                clsEventLog.WriteError(ref _sfkState, Ex);
                clsErrorHandling.HandleErrors(ref _sfkState, Ex);
            }
        }

        #endregion //Private Methods
    }

}
