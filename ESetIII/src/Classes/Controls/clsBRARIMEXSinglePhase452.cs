/*
 * Runs a byte-level conversation with one control type as a state machine. Each public command
 * sets _steState, subscribes the four communication events and sends a first message. Every reply
 * arrives through Communications_DataReceived, which unsubscribes, and ProcessData then dispatches
 * on _steState to one Handle method. That method checks the reply code and either advances
 * _steState, resubscribes and sends the next message, or queues an observer error. Multi-step
 * writes keep their data in fields set before the first send, such as _strPassword,
 * _phsAmpCalibrationPhase, _clsUploadSettings, _intCurveIndex and _ussState, and results reach
 * observers through ThreadPool work items.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.Windows;
using System.Threading;
using VelriZa.State;
using VelriZa.ErrorHandling;
using ESetIII.Classes.BaseClasses;

namespace ESetIII.Classes.Controls
{
    public sealed class clsBRARIMEXSinglePhase452 : clsBRARIMEXBase
    {

        #region Constructor

            /// <summary>
            /// Passes every argument straight to the clsBRARIMEXBase constructor and does no work
            /// of its own; the ref parameters are forwarded as ref, so the base constructor
            /// receives the caller's own variables rather than copies of the references.
            /// </summary>
            public clsBRARIMEXSinglePhase452(ref clsState sfkState, ref clsResources clsResource, ref clsCommunications clsComm, ControlTypes typ, ArrayList aryDefaultSettings, ArrayList aryCurvesSettings):base(ref sfkState,ref clsResource,ref clsComm,typ,aryDefaultSettings,aryCurvesSettings)
		    {
		    }

	    #endregion

        #region EventHandlers

        /// <summary>
        /// Entry point for each reply while the handlers are subscribed. Unsubscribing before
        /// ProcessData keeps the machine to one step per reply: a Handle method that expects a
        /// further reply calls AddEventHandlers again, and since each += on an event adds one more
        /// subscription, skipping this removal would let later replies reach this method more than
        /// once. ProcessData catches its own exceptions, so this catch mainly covers the logging
        /// call and the unsubscribe.
        /// </summary>
        private void Communications_DataReceived(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - Communications_DataReceived: Data Received ... ");

                RemoveEventHandlers();
                ProcessData(bytData);

            }
            catch (Exception objException)
            {
                // Exceptions in this and the other event handlers are logged and passed to
                // clsErrorHandling rather than rethrown, so they do not propagate back into the
                // communication object that raised the event.
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Ends the current command after a communication error. Handlers are removed so that no
        /// later reply is dispatched under the _steState that was waiting, then two separate
        /// notices are queued: a generic status string from resources and the received message for
        /// display.
        /// </summary>
        private void Communications_ErrorOccurred(String strMessage)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - Communications_ErrorOccurred: Error Occurred ... ");

                RemoveEventHandlers();
                // Both notices are queued on the thread pool rather than raised inline, so this
                // handler returns to the communication layer without waiting for observers, and
                // the two work items may run in either order.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));                
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), strMessage);
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Handled exactly like Communications_ErrorOccurred; the two differ only in which
        /// communication event raises them, and both show the resource text keyed
        /// Communications:ErrorOccurred as the status line.
        /// </summary>
        private void Communications_ErrorReceived(String strMessage)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - Communications_ErrorReceived: Error Received ... ");

                RemoveEventHandlers();
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), strMessage);
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// One-shot resend of the connect byte, subscribed only by ReadPassword,
        /// WriteCalibrationSettings and HandleReadPasswordConnect when invalid settings are
        /// reported. It unsubscribes itself first so a repeated event sends nothing more, and it
        /// leaves _steState unchanged, so the reply to this resend goes to whichever connect
        /// handler set the state. The four reply handlers must already be subscribed; each of those
        /// three callers calls AddEventHandlers before subscribing this one.
        /// </summary>
        private void Communications_InvalidSettings()
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - Communications_InvalidSettings: Invalid Settings Received ... " );

                _clsComm.InvalidSettingsReceived -= Communications_InvalidSettings;

                bytData = new Byte[1];
                bytData[0] = 170;
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - Communications_InvalidSettings: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytData, 2, false);
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        private void Communications_NoFirmware()
        { 
            try
            {

                throw new  Exception("clsBRARIMEXSinglePhase452 - Communications_NoFirmware: Not Implemented");

            }

            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Same shutdown as the two error handlers, except that the status line and the displayed
        /// error are both the Communications:TimeoutOccurred resource text, since no message from
        /// the link is available to show.
        /// </summary>
        private void Communications_TimeoutOccurred()
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - Communications_TimeoutOccurred: Timeout Occurred ... ");

                RemoveEventHandlers();
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:TimeoutOccurred"));
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:TimeoutOccurred"));
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Single-request read. The state is set before anything is sent so that the reply,
        /// whenever it arrives, is routed by ProcessData to HandleReadAmps, which decodes three
        /// 16-bit values from the first six bytes. The commands in this class assign _steState
        /// before their Send call for the same reason.
        /// </summary>
        public override void ReadAmps()
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                _steState = STATE.STATE_READ_AMPS;

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadAmps: Read Amps ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ReadingAmps"));

                // Subscribing before Send means a handler is already attached when the reply is
                // raised; subscribing afterwards could leave an early reply with nobody listening.
                AddEventHandlers();
                        
                bytData = new Byte[1];
                bytData[0] = 178;
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadAmps: Sending Read Amps Command ... ");
                _clsComm.Send(bytData, 7, true);
              
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Same pattern as ReadAmps; the reply goes to HandleReadAmpCalibration, which reads three
        /// 16-bit values from bytes 0 to 5 and six single bytes from 6 to 11, so it needs at least
        /// twelve bytes.
        /// </summary>
        public override void ReadAmpCalibration()
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                _steState = STATE.STATE_READ_AMP_CALIBRATION;

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadAmpCalibration: Read Amp Calibration ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ReadingAmpCalibration"));

                AddEventHandlers();

                bytData = new Byte[1];
                bytData[0] = 179;
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadAmpCalibration: Sending Read Amp Calibration Command ... ");
                _clsComm.Send(bytData, 13, true);

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Requests the stored settings. The 38 passed to Send is the same length that
        /// HandleReadSettings tests for before decoding the adder, multiplier and minimum response
        /// time; a shorter reply leaves those three set to "-1".
        /// </summary>
        public override void ReadCalibrationSettings()
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                _steState = STATE.STATE_READ_SETTINGS;

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadCalibrationSettings: Read Settings ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ReadingSettings"));

                AddEventHandlers();

                bytData = new Byte[1];
                bytData[0] = 180;
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadCalibrationSettings: Sending Read Settings Command ... ");
                _clsComm.Send(bytData, 38, true);
              
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// First step of a two-reply read. It only sends the byte the code logs as the connection
        /// command, in state STATE_READ_FAULT_DATA_CONNECT. HandleReadFaultDataConnect sends the
        /// actual fault data request on a 171 reply, and HandleReadFaultData decodes the second
        /// reply. Unlike ReadAmps, no reading status is queued here; the only status is the
        /// establish-connection text.
        /// </summary>
        public override void ReadFaultData()
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                _steState = STATE.STATE_READ_FAULT_DATA_CONNECT;

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadFaultData: Reading Fault Data ... ");
                

                AddEventHandlers();

                bytData = new Byte[1];
                bytData[0] = 170;
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadFaultData: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytData, 5, false);
               
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Does not talk to the control while _ustStatus is INVALID_SETTINGS and only queues error
        /// notices. Otherwise it sends the connect byte in state STATE_READ_FIRMWARE, so the reply
        /// to the connect byte itself is what HandleReadFirmware parses; no separate firmware
        /// request is sent.
        /// </summary>
        public override void ReadFirmwareVersion()
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                // Nothing is subscribed or sent on this branch, and _steState keeps its previous
                // value, so no reply handler runs as a result of this call.
                if (_ustStatus == UNIT_STATUS.INVALID_SETTINGS)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:InvalidSettings"));
                }
                else
                {
                    _steState = STATE.STATE_READ_FIRMWARE;
       
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadFirmwareVersion: Reading Firmware Version ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ReadingFirmwareVersion"));

                    AddEventHandlers();

                    bytData = new Byte[1];
                    bytData[0] = 170;
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadFirmwareVersion: Sending Establishing Connection Command ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));
                    _clsComm.Send(bytData, 5, false);
                
                }
                }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Connect-then-request sequence like ReadFaultData, but it first blocks the calling thread
        /// for three seconds and then checks _clsComm.InvalidSettings. If that flag is set, the
        /// connect byte is not sent now: Communications_InvalidSettings is subscribed and sends it
        /// when InvalidSettingsReceived is raised. Either way the reply goes to
        /// HandleReadPasswordConnect, which requests the password on 171.
        /// </summary>
        public override void ReadPassword()
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                _steState = STATE.STATE_READ_PASSWORD_CONNECT;

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadPassword: Reading Password ... ");
                

                AddEventHandlers();

                bytData = new Byte[1];
                bytData[0] = 170;
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ReadPassword: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));

                // Thread.Sleep takes milliseconds, so this is a three-second pause on the thread
                // that called ReadPassword; the InvalidSettings flag is read only after the pause
                // ends.
                Thread.Sleep(3000);
                if (_clsComm.InvalidSettings)
                {
                    // When the flag is set, the byte prepared above is not sent from here;
                    // Communications_InvalidSettings builds and sends its own one-byte message
                    // instead.
                    _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                }
                else
                {
                    _clsComm.Send(bytData, 5, false);  
                }
                             
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Starts a three-step sequence: the connect byte here, then HandleResetFaultCounterConnect
        /// sends the reset byte 207 on a 171 reply, and HandleResetFaultCounter treats an echo of
        /// that same byte as success.
        /// </summary>
        public override void ResetFaultCounter()
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {

                _steState = STATE.STATE_RESET_FAULT_COUNTER_CONNECT;

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ResetFaultCounter: Resetting Fault Counter ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ResettingtFaultCounter"));

                AddEventHandlers();

                bytData = new Byte[1];
                bytData[0] = 170;
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ResetFaultCounter: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytData, 5, false);
                
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Returns _clsSettings, building it from defaults only while it is still null.
        /// HandleReadSettings replaces _clsSettings with the decoded device values, so a call after
        /// a settings read returns those values rather than the defaults. The first default whose
        /// CurveType is RELAY supplies every value; if none is RELAY, the object is returned with
        /// only ControlType assigned here. On an exception, the current _clsSettings is still
        /// returned, which may be null.
        /// </summary>
        public override clsSettings RetrieveUserSetting() 
        {
            try 
            {
                if (_clsSettings == null) 
                {
                _clsSettings = new clsSettings();
                // ControlType is set to SINGLE_PHASE_V2 both here and in HandleReadSettings, and
                // WriteCalibrationSettings logs with the same type.
                _clsSettings.ControlType = ControlTypes.SINGLE_PHASE_V2;

                // The loop stops at the first RELAY entry, so when several defaults are RELAY, the
                // earliest one in _aryDefaultSettings wins.
                foreach (clsControlSettings objDefaultSetting in _aryDefaultSettings)
                {
                    if (objDefaultSetting.CurveType == clsBRARIMEXCurveBase.CurveTypes.RELAY)
                    {
                        _clsSettings.CurveType = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                        _clsSettings.CurveNumber = objDefaultSetting.CurveNumber;
                        _clsSettings.MinimumTrip = objDefaultSetting.MinTrip.Default;
                        _clsSettings.Adder = objDefaultSetting.Adder.Default;
                        _clsSettings.Multiplier = objDefaultSetting.Multiplier.Default;
                        _clsSettings.MinimumResponseTime = objDefaultSetting.MinResponseTime.Default;
                        _clsSettings.InrushMinimumTripMultiplier = objDefaultSetting.InrushMinTripMultiplier.Default;
                        _clsSettings.InrushActiveTime = objDefaultSetting.InrushActiveTime.Default;
                        _clsSettings.InstantaneousTrip = objDefaultSetting.InstantTrip.Default;
                        _clsSettings.OCTimeDelay = objDefaultSetting.OCTimeDelay.Default;
                        break;
                    }  
                }
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }       

            return _clsSettings;

        }

        /// <summary>
        /// Stores the phase and value in fields because the record carrying them is built two
        /// replies later, in HandleWriteAmpCalibrationStartRecord through
        /// BuildAmpCalibrationMessage. The exchange is: this command byte, a 171 reply,
        /// START_OF_RECORD, a 171 169 reply, the calibration record, another 171 169, END_OF_RECORD
        /// and a final 171. A second call before the exchange ends overwrites both fields.
        /// </summary>
        public override void WriteAmpCalibration(CALIBRATIONS phase, Byte bytValue)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                _steState = STATE.STATE_WRITE_AMP_CALIBRATION_CONNECT;

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - WriteAmpCalibration: Writing Amp Calibration ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:WrittingAmpCalibration"));

                AddEventHandlers();

                _phsAmpCalibrationPhase = phase;
                _bytAmpCalibrationValue = bytValue;
                                        
                bytData = new Byte[1];
                bytData[0] = 194;
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - WriteAmpCalibration: Sending Write Amp Calibration Command ... ");
                _clsComm.Send(bytData, 1, false);
               
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Converts _clsUploadSettings to the units the control expects and, only if curve
        /// preparation succeeded, starts the upload with the connect byte. The rest runs reply by
        /// reply: HandleWriteSettingsConnect sends erase, HandleEraseSettings repeats erase until a
        /// 166 reply and reconnects, HandleWriteSettingsReconnect sends the write command,
        /// HandleWriteSettingsCommand starts either the curve upload or the settings records, and
        /// HandleWriteSettingsComplete reports the end. Values are parsed with the invariant
        /// culture, so decimal strings must use a dot.
        /// </summary>
        public override void WriteCalibrationSettings(clsSettings cls)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Boolean blnSuccess = true;
            Byte[] bytData = null;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - WriteCalibrationSettings: Writing Calibration Settings ... ");                

                // All formatting below edits _clsUploadSettings, the object built from cls, and
                // the upload handlers read this field rather than cls.
                _clsUploadSettings = new clsSettings(cls);
         
                // These progress fields are reset because the curve and settings handlers advance
                // them across many replies. _intCurveIndex of -1 means no curve has been chosen
                // yet, and _ussState GROUP_1 makes the first settings record sent the group 1
                // record.
                _intCurveIndex = -1;
                _strCurveFilename = string.Empty;
                _intCurveCurrentIndex = 0;
                _intBytesUploaded = 0;

                _ussState = UPLOAD_SETTINGS_STATE.GROUP_1;

                // For any curve type other than DISABLED, the named curve is looked up in
                // _aryCurves and turned into upload data; a disabled curve instead gets the fixed
                // values in the else branch.
                if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - WriteCalibrationSettings: Generating over current curve file ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:GeneratingCurveData"));

                    //now save all the curve vaues in the clsSettings object
                    for (int intCurvesIndex = 0; intCurvesIndex < _aryCurves.Count; intCurvesIndex++)
                    {
                        // A match needs both the name, compared case-insensitively through
                        // ToLower, and the curve type; the first match is kept and the loop stops.
                        // If nothing matches, _intCurveIndex stays -1.
                        if (((clsBRARIMEXCurveBase)_aryCurves[intCurvesIndex]).Name.ToLower() == _clsUploadSettings.CurveName.ToLower() && ((clsBRARIMEXCurveBase)_aryCurves[intCurvesIndex]).CurveType == _clsUploadSettings.CurveType)
                        {
                            _intCurveIndex = intCurvesIndex;
                            break;
                        }
                    }

                    if (_intCurveIndex < _aryCurves.Count)
                    {
                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveData();

                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).SetValues(_clsUploadSettings);

                        // CreateUploadCurveFile runs after SetValues, and the file name it returns
                        // is the one LoadCurveHEXUploadData reads below, so these calls depend on
                        // their order. GetValues receives _clsUploadSettings by ref, so it can
                        // update or replace that object before the unit formatting further down.
                        _strCurveFilename = ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).CreateUploadCurveFile(true);
                        //now get the curve values
                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).GetValues(ref _clsUploadSettings);
                        //now load the curve file
                        if (!((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveHEXUploadData(_strCurveFilename))
                        {
                            objLogging.LogMessage("clsBRARIMEXSinglePhase452 - WriteCalibrationSettings: There was an error loading curve HEX data ... ");
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                            // A false return only records the failure. Formatting and logging
                            // still run, but blnSuccess false skips the connect step, so nothing
                            // is sent and _steState is left as it was.
                            blnSuccess = false;
                        }
                    }
                    else
                    {
                        objLogging.LogMessage("clsBRARIMEXSinglePhase452 - WriteCalibrationSettings: The curve index was larger than the array. Index: " + _intCurveIndex + " Curve Name: " + _clsUploadSettings.CurveName.ToLower() + " Curve Type: " + clsBRARIMEXCurveBase.GetCurveTypeString(_clsUploadSettings.CurveType) );
                        ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                        blnSuccess = false;
                    }
                }
                else
                {
                    // A disabled curve is uploaded with curve number 0, divisor and scaler 1 and a
                    // minimum trip of 30. Divisor and scaler of 1 also meet the at-least-1 clamp
                    // applied when the group 1 record is built.
                    _clsUploadSettings.CurveNumber = 0;
                    _clsUploadSettings.Divisor = "1";
                    _clsUploadSettings.MinimumTrip = "30";
                    _clsUploadSettings.Scaler = "1";
                }

                _clsUploadSettings.GFICurveNumber = 0;
                _clsUploadSettings.GFIDivisor = "1";
                _clsUploadSettings.GFIScaler = "1";

                //now format the time delay and active time to the units the control expects
                _clsUploadSettings.OCTimeDelay = (float.Parse(_clsUploadSettings.OCTimeDelay, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) * 1000).ToString("###0");
                // Inrush active time is sent in tenths: "2.5" times 10 is 25, matching the
                // division by 10 applied when settings are read back.
                _clsUploadSettings.InrushActiveTime = (float.Parse(_clsUploadSettings.InrushActiveTime, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) * 10).ToString("###0");
                //format the ints to math what the control expects
                _clsUploadSettings.InstantaneousTrip = (_clsUploadSettings.InstantaneousTrip == _clsResources.FindResourceString("Constant:Disabled")) ? "0" : _clsUploadSettings.InstantaneousTrip;
                // Adder, multiplier and minimum response time are scaled to hundredths, the
                // inverse of the division by 100 in HandleReadSettings: "1.25" becomes "125".
                // Group 3 sends the adder as two bytes but the other two as one byte each, and a
                // (Byte) cast keeps only the low eight bits, so 300 would go out as 44.
                _clsUploadSettings.Adder = (float.Parse(_clsUploadSettings.Adder, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.Multiplier = (float.Parse(_clsUploadSettings.Multiplier, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.MinimumResponseTime = (float.Parse(_clsUploadSettings.MinimumResponseTime, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString("##0");
                
                objLogging.LogSettings(_clsUploadSettings, ControlTypes.SINGLE_PHASE_V2);

                if (blnSuccess)
                {

                    //now send the connect command
                    _steState = STATE.STATE_WRITE_SETTINGS_CONNECT;
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - WriteCalibrationSettings: Sending Establishing Connection Command ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));

                    AddEventHandlers();

                    // Same three-second wait and InvalidSettings check as in ReadPassword. When
                    // the flag is set, the connect byte is left to Communications_InvalidSettings,
                    // which sends it with 2 instead of 5 as the second argument once
                    // InvalidSettingsReceived is raised.
                    Thread.Sleep(3000);
                    if (_clsComm.InvalidSettings)
                    {
                        _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                    }
                    else
                    {
                        bytData = new Byte[1];
                        bytData[0] = 170;                  
                        _clsComm.Send(bytData, 5, false);  
                    }
                
                }

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Stores the new password in _strPassword. BuildEndOfRecordMessage encodes it two replies
        /// later, and HandleWritePasswordEndRecord copies it into _strCurrentPassword on success.
        /// An empty string clears the password: it is written as PASSWORD_LENGTH bytes of 255 and
        /// leaves _blnUsePassword false.
        /// </summary>
        public override void WritePassword(String strPassword)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                _steState = STATE.STATE_WRITE_PASSWORD_CONNECT;
               
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - WritePassword: Writing Password ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:WrittingPassword"));

                _strPassword = strPassword;

                AddEventHandlers();
                 
                bytData = new Byte[1];
                bytData[0] = 200;
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - WritePassword: Sending Write Password Command ... ");
                _clsComm.Send(bytData, 1, false);
               
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Subscribes the four handlers that receive the next reply or failure. It is called once
        /// per outgoing message that expects a reply. Because each += adds another subscription, it
        /// relies on the RemoveEventHandlers call at the top of each of those four handlers having
        /// run before the next AddEventHandlers. InvalidSettingsReceived is managed separately by
        /// the callers that need it.
        /// </summary>
        private void AddEventHandlers()
        {
            try
            {
                _clsComm.DataReceived += Communications_DataReceived;
                _clsComm.ErrorOccurred += Communications_ErrorOccurred;
                _clsComm.ErrorReceived += Communications_ErrorReceived;
                _clsComm.TimeoutOccurred += Communications_TimeoutOccurred;
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Builds the seven-byte calibration record from _phsAmpCalibrationPhase and
        /// _bytAmpCalibrationValue: delimiter 58, a data length of 1 for the single value byte at
        /// index 5, a two-byte field chosen by phase, a zero qualifier, the value and a checksum.
        /// The checksum is the two's complement of the byte sum of indices 1 to 5, so those bytes
        /// plus the checksum add to 0 modulo 256.
        /// </summary>
        private Byte[] BuildAmpCalibrationMessage()
        {
            Byte[] bytData = null;
            Byte bytCheckSum = 0;

            try
            {
                bytData = new Byte[7];

                //Send data
                //Start of Data Delimiter 58
                bytData[0] = 58;
                //Data Length
                bytData[1] = 1;
                //Data
                switch (_phsAmpCalibrationPhase)
                {
                    // PHASE_A, PHASE_B and PHASE_C put 14, 15 and 16 in byte 3, with byte 2 zero.
                    // Any other phase throws; this method's own catch logs the exception and still
                    // returns the array with only bytes 0 and 1 filled in.
                    case CALIBRATIONS.PHASE_A:
                        bytData[2] = (Byte)0;
                        bytData[3] = (Byte)14;
                    break;

                    case CALIBRATIONS.PHASE_B:
                        bytData[2] = (Byte)0;
                        bytData[3] = (Byte)15;
                    break;

                    case CALIBRATIONS.PHASE_C:
                        bytData[2] = (Byte)0;
                        bytData[3] = (Byte)16;
                    break;

                    default:
                        throw new Exception("clsBRARIMEXSinglePhase452 - BuildAmpCalibrationMessage: Invalid Phase");      
                }

                //Data Qualifier
                bytData[4] = (Byte)0;
                bytData[5] = _bytAmpCalibrationValue;                             
                //CheckSum
                for (int intIndex = 1; intIndex < bytData.Length-1; intIndex++)
                {
                    // Worked example for PHASE_A with value 100: bytes 1 to 5 are 1, 0, 14, 0 and
                    // 100, which sum to 115. Each step casts back to Byte, so a sum above 255
                    // wraps around.
                    bytCheckSum = (Byte)(bytCheckSum + bytData[intIndex]);
                }
                // The ~ operator promotes the byte to int, so ~115 is -116; adding 1 gives -115,
                // and masking with 255 gives 141. The check holds because 115 + 141 = 256, which
                // is 0 modulo 256.
                bytCheckSum = (Byte)((~bytCheckSum + (Byte)1)& (Byte)255);
                bytData[6] = bytCheckSum;

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
            return bytData;
        }

        /// <summary>
        /// Builds a fourteen-byte record: delimiter 58, data length 8, the bytes 0, 219 and 0, the
        /// password field in bytes 5 to 12, and at index 13 a checksum computed as in
        /// BuildAmpCalibrationMessage. HandleWritePasswordStartRecord sends it as the new-password
        /// record.
        /// </summary>
        private Byte[] BuildEndOfRecordMessage() 
        {
            Byte[] bytData = null;
            Byte[] bytPassword = null;  
            Byte bytCheckSum = 0;

            try
            {
                bytData = new Byte[14];

                //Start of Data Delimiter 58
                bytData[0] = 58;
                //Data Length
                bytData[1] = 8;
                //Data
                bytData[2] = 0;
                bytData[3] = (Byte)219;
                bytData[4] = 0;

                //now determine the password
                if (_strPassword != string.Empty)
                {
                    // A non-empty password is copied as ASCII starting at index 5. Bytes it does
                    // not fill keep the array's initial 0, which HandleReadPassword removes with
                    // TrimEnd on read-back. For "abc", bytes 5 to 7 hold the character codes and
                    // bytes 8 to 12 stay 0.
                    bytPassword = (new ASCIIEncoding()).GetBytes(_strPassword);
                    Buffer.BlockCopy(bytPassword, 0, bytData, 5, bytPassword.Length);
                }
                else
                {
                    // With no password the field is filled with 255. That is the byte at which
                    // HandleReadPassword stops counting, so if the control returns the field as
                    // written, a later read reports the password as not set.
                    for (int i = 0; i < PASSWORD_LENGTH; i++)
                    {
                        bytData[i + 5] = (Byte)255;
                    }
                }

                //CheckSum
                for (int intIndex = 1; intIndex < bytData.Length-1; intIndex++)
                {
                    bytCheckSum = (Byte)(bytCheckSum + bytData[intIndex]);
                }
                bytCheckSum = (Byte)((~bytCheckSum + (Byte)1)& (Byte)255);
                bytData[13] = bytCheckSum;

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
            return bytData;
        }

        /// <summary>
        /// Decodes three little-endian 16-bit values from bytes 0 to 5, low byte first: bytes 1 and
        /// 2 give 2 * 256 + 1 = 513. The fourth value is passed as 0. The reverse-fault flag is
        /// whatever the last HandleReadSettings left in _blnReverseFaultEnabled.
        /// </summary>
        private void HandleReadAmps(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadAmps: Read Amps State ... ");
                clsAmpData cls = new clsAmpData(ref _sfkState, ControlTypes.SINGLE_PHASE_V2,
                    (UInt16)(bytData[1] * 256 + bytData[0]),
                    (UInt16)(bytData[3] * 256 + bytData[2]),
                    (UInt16)(bytData[5] * 256 + bytData[4]),
                    (UInt16)0, 
                    _blnReverseFaultEnabled);
                // The amp data object is handed to observers through the pool. No handlers are
                // re-added, so this reply ends the read.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversReadAmpDataComplete), cls);

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Decodes the same three little-endian values as HandleReadAmps from bytes 0 to 5, then
        /// passes bytes 6 to 11 unchanged as six single-byte arguments. A reply shorter than twelve
        /// bytes makes the indexing throw into the catch block, and no data is queued.
        /// </summary>
        private void HandleReadAmpCalibration(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadAmpCalibration: Read Amp Calibration State ... ");
                clsAmpData cls = new clsAmpData(ref _sfkState, ControlTypes.THREE_PHASE_V2,
                    (UInt16)(bytData[1] * 256 + bytData[0]),
                    (UInt16)(bytData[3] * 256 + bytData[2]),
                    (UInt16)(bytData[5] * 256 + bytData[4]),
                    (UInt16)0,
                    (UInt16)0,
                    _blnReverseFaultEnabled,
                    bytData[6],
                    bytData[7],
                    bytData[8],
                    bytData[9],
                    bytData[10],
                    bytData[11]);
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversReadAmpDataComplete), cls);

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Reply codes are tested in this order: 171 in byte 0 advances to STATE_READ_FAULT_DATA
        /// and sends the fault data request; 172 in byte 0 is reported as a control error; 174 in
        /// byte 1 as a memory error; anything else as an unknown command, with an extra status
        /// line. The other connect handlers use the same order, and HandleReadPasswordConnect adds
        /// a 166 case. A one-byte reply that is neither 171 nor 172 makes the byte 1 test throw
        /// IndexOutOfRangeException, which the catch logs.
        /// </summary>
        private void HandleReadFaultDataConnect(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytSend = null;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadFaultDataConnect: Read Fault Data Connect State ... ");
                //check return before continuing
                if (bytData[0] == 171)
                {
                    // AddEventHandlers has to run again here because Communications_DataReceived
                    // removed the handlers before dispatching this reply; without it, the fault
                    // data reply would not be received by this object.
                    _steState = STATE.STATE_READ_FAULT_DATA;

                    AddEventHandlers();

                    bytSend = new Byte[1];
                    bytSend[0] = 183;
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadFaultDataConnect: Sending Request for fault data ... ");
                    _clsComm.Send(bytSend, 10, true);
                    
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadFaultDataConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadFaultDataConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Decodes four little-endian 16-bit values from bytes 0 to 7 and passes byte 8 unchanged.
        /// Unlike HandleReadAmps, these are passed as int sums without a UInt16 cast: for example,
        /// bytes 16 and 39 give 39 * 256 + 16 = 10000.
        /// </summary>
        private void HandleReadFaultData(Byte[] bytData) 
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadFaultData: Read Fault Data State ... ");
                clsFaultData cls = new clsFaultData(ref _sfkState, ControlTypes.SINGLE_PHASE_V2, 
                    bytData[1] * 256 + bytData[0],
                    bytData[3] * 256 + bytData[2],
                    bytData[5] * 256 + bytData[4],
                    bytData[7] * 256 + bytData[6],
                    bytData[8],
                    _blnReverseFaultEnabled);
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversReadFaultDataComplete), cls);

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Builds the version text with byte 2 as the whole part and byte 1 as hundredths: bytes 1
        /// = 5 and 2 = 3 give (300 + 5) / 100 = 3.05, shown as "3.05". A byte 1 of 100 or more
        /// carries into the whole part, so 120 and 3 give "4.20". ToString("f2") uses the current
        /// culture, so the separator follows the machine's settings.
        /// </summary>
        private void HandleReadFirmware(Byte[] bytData) 
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadFirmware: Read Firmware State ... ");

                _strFirmwareVersion = (((float)bytData[2] * 100 + (float)bytData[1])/100).ToString("f2");

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadFirmware: Firmware is: " + _strFirmwareVersion);

                // No handlers are re-added here, so this reply ends the firmware read. The
                // FIRMWARE_VERSION placeholder in the resource text is replaced with the version
                // string before the status is queued.
                ResetState();
                
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:FirmwareVersion").Replace("FIRMWARE_VERSION", _strFirmwareVersion));
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayFirmware),_strFirmwareVersion); 


            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// On 171 it moves to STATE_RESET_FAULT_COUNTER and sends the reset byte 207, which the
        /// next handler expects the control to echo back. The error codes are handled as in
        /// HandleReadFaultDataConnect.
        /// </summary>
        private void HandleResetFaultCounterConnect(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytSend = null;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleResetFaultCounterConnect: Reset Fault Counter Connect State ... ");

                //check return before continuing
                if (bytData[0] == 171)
                {
                    _steState = STATE.STATE_RESET_FAULT_COUNTER;

                    AddEventHandlers();

                    bytSend = new Byte[1];
                    bytSend[0] = 207;
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleResetFaultCounterConnect: Sending Reset Fault Counter Command ... ");
                    _clsComm.Send(bytSend, 1, false);
                    
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleResetFaultCounterConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleResetFaultCounterConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Success means byte 0 equals 207, the byte just sent. On success the same byte is sent
        /// once more and completion is queued, without changing _steState or re-adding handlers, so
        /// any reply to that second send is not dispatched by this object unless another command
        /// has subscribed by then.
        /// </summary>
        private void HandleResetFaultCounter(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytSend = null;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleResetFaultCounter: Reset Fault Counter State ... ");

                //check the return before continuing
                if (bytData[0] == 207)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleResetFaultCounter: Reset Fault Counter was successful");

                    bytSend = new Byte[1];
                    bytSend[0] = 207;
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleResetFaultCounter: Sending Reset Fault Counter Command ... ");
                    _clsComm.Send(bytSend, 1, false);

                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversResetFaultCounterComplete));
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Works like the other connect handlers, with one extra case. A 166 reply, which the code
        /// logs as invalid settings, re-adds the handlers and subscribes
        /// Communications_InvalidSettings, so the connect byte is resent when
        /// InvalidSettingsReceived is raised. Its reply comes back here because _steState is still
        /// STATE_READ_PASSWORD_CONNECT. On 171 the password request is sent with 9 as the second
        /// argument.
        /// </summary>
        private void HandleReadPasswordConnect(Byte[] bytData)
        {   
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytSend = null;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadPasswordConnect: Read Password Connect State ... " );
                //check return before continuing

                if (bytData[0] == 171)
                {
                    _steState = STATE.STATE_READ_PASSWORD;

                    AddEventHandlers(); 
                    
                    bytSend = new Byte[1];
                    bytSend[0] = 184;
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadPasswordConnect: Sending Read Password Command ... ");
                    _clsComm.Send(bytSend, 9, false);
                }
                else if (bytData[0] == 166)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadPasswordConnect: Invalid Settings received. Send conenct command again ... ");
                    AddEventHandlers();
                    _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
 
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadPasswordConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadPasswordConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Counts the bytes before the first 255, never looking at the last byte of the reply. Only
        /// a count exactly equal to PASSWORD_LENGTH marks the password as set. A reply of
        /// PASSWORD_LENGTH + 1 bytes with no 255 among its first PASSWORD_LENGTH bytes counts as
        /// set; zero padding counts as password bytes here and is removed later by TrimEnd.
        /// </summary>
        private void HandleReadPassword(byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytPassword = null;
            int intCount = 0;

            try
            {

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadPassword: Read Password State ... ");

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadPassword: Checking if password is set ... ");

                for (int intIndex = 0; intIndex < (bytData.Length - 1); intIndex++)
                {
                    if (bytData[intIndex] == 255)
                        break;
                    intCount++;
                }

                if (intCount == PASSWORD_LENGTH)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadPassword: Password is set ... ");
                    _blnUsePassword = true;
                    // Every byte except the last is decoded as ASCII and trailing NUL characters
                    // are trimmed, so a field written as "abc" followed by zeros reads back as
                    // "abc".
                    bytPassword = new Byte[bytData.Length-1];
                    Buffer.BlockCopy(bytData, 0, bytPassword, 0, bytPassword.Length);
                    _strCurrentPassword = System.Text.Encoding.ASCII.GetString(bytPassword).TrimEnd('\0');

                }
                else
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadPassword: Password is not set ... ");
                    _blnUsePassword = false;
                    _strCurrentPassword = string.Empty;

                }

                // Completion is queued on both branches with no argument; the results are left in
                // _blnUsePassword and _strCurrentPassword.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversGetPasswordComplete));
            }

            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Decodes the settings reply into a new _clsSettings, replacing any defaults built by
        /// RetrieveUserSetting. Multi-byte values are little-endian and are scaled back to user
        /// units: inrush active time in tenths, overcurrent time delay in thousandths, and adder,
        /// multiplier and minimum response time in hundredths. These match the multipliers
        /// WriteCalibrationSettings applies before upload. The method also refreshes
        /// _blnReverseFaultEnabled, which the amp and fault data handlers pass on. Even the short
        /// form of the reply must reach index 18.
        /// </summary>
        private void HandleReadSettings(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleReadSettings: Read Settings State ... ");
                //convert the return info to a clsSettings type
                _clsSettings = new clsSettings();
                _clsSettings.ControlType = ControlTypes.SINGLE_PHASE_V2; 
                _clsSettings.CurveNumber = bytData[1];
                if (_clsSettings.CurveNumber < 0)
                    _clsSettings.CurveNumber = 0;

                _clsSettings.InrushMinimumTripMultiplier = bytData[3].ToString();
                // Bytes 4 and 5 are a little-endian count of tenths: 25 and 0 give "2.5". The
                // invariant culture keeps a dot as the separator, so float.Parse in
                // WriteCalibrationSettings can read the value back.
                _clsSettings.InrushActiveTime = ((bytData[4] + bytData[5] * 256) / 10f).ToString(CultureInfo.InvariantCulture);
                // The curve byte at index 6 is mapped through DetermineCurveType; group 1 of the
                // upload writes the curve type back at its own index 10 through DetermineCurveID.
                _clsSettings.CurveType = DetermineCurveType(bytData[6]);
                _clsSettings.Divisor = bytData[7].ToString();
                _clsSettings.Scaler = bytData[8].ToString();
                // A zero scaler is replaced by 1 before it is used as the divisor in the next
                // step, so the minimum trip is not divided by zero.
                if (byte.Parse(_clsSettings.Scaler, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) == 0)
                    _clsSettings.Scaler = "1";
             
                // The minimum trip is byte 9 divided by the scaler and multiplied by the divisor:
                // 60 with scaler 2 and divisor 5 gives 150.
                _clsSettings.MinimumTrip = ((float)bytData[9] / (float)Byte.Parse(_clsSettings.Scaler, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) * (float)Byte.Parse(_clsSettings.Divisor, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture)).ToString();

                if (_clsSettings.CurveType == clsBRARIMEXCurveBase.CurveTypes.FUSE)                
                {
                    // FUSE curves divide by 2.2 and drop the fraction. The 0.00001 lifts a
                    // quotient that lands just under a whole number back onto it before
                    // truncation. For example, 150 gives Truncate(68.18...) = 68.
                    _clsSettings.MinimumTrip = Math.Truncate(float.Parse(_clsSettings.MinimumTrip, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) / 2.2 + 0.00001).ToString();
                }

                // Bytes 12 and 13 are milliseconds: 244 and 1 give 500 / 1000 = "0.5".
                // Instantaneous trip on the next line is a little-endian integer from bytes 16 and
                // 17 and is left unscaled.
                _clsSettings.OCTimeDelay = ((bytData[12] + bytData[13] * 256) / 1000f).ToString(CultureInfo.InvariantCulture);
                _clsSettings.InstantaneousTrip = (bytData[16] + bytData[17] * 256).ToString();

                // A clear 0x02 bit in byte 18 means overcurrent is off. That forces the curve type
                // to DISABLED and the curve number to 0, whatever bytes 1 and 6 held. It is the
                // same bit the group 2 record sets when a curve is uploaded.
                _clsSettings.OCDisabled = (bytData[18] & 0x02) == 0;
                if (_clsSettings.OCDisabled)
                {
                    _clsSettings.CurveType = clsBRARIMEXCurveBase.CurveTypes.DISABLED;
                    _clsSettings.CurveNumber = 0;
                }

                // Bit 0x04 of byte 18 is the reverse-fault flag, the same bit written in group 2;
                // for example, a flags byte of 0x06 means a curve is enabled and reverse fault is
                // on.
                _clsSettings.ReverseFaultData = (bytData[18] & 0x04) > 0;
                _blnReverseFaultEnabled = _clsSettings.ReverseFaultData;

                // The adder, multiplier and minimum response time are read only from a reply of at
                // least 38 bytes; otherwise "-1" is stored for each of them.
                if (bytData.Length >= 38)
                {
                    // For example, adder bytes 125 and 0 give "1.25", and a multiplier byte of 100
                    // gives "1".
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

                // Completion carries no argument; the decoded values are left in _clsSettings,
                // which RetrieveUserSetting then returns.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversReadSettingsComplete));
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// On 171 the exchange moves to the start-of-record step and sends START_OF_RECORD as held
        /// by _clsComm. The error codes are handled as in the other connect handlers.
        /// </summary>
        private void HandleWriteAmpCalibrationConnect(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationConnect: Write Amp Calibration Connect State ... ");
                //check return before continuing
                if (bytData[0] == 171)
                {
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_START_OF_RECORD;

                    AddEventHandlers();
 
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationConnect: Sending Amp Calibration Start Of Record ... ");
                    _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Only 171 followed by 169 counts as acknowledgement of the start of record. It is
        /// answered with the calibration record built from the phase and value that
        /// WriteAmpCalibration stored. A 171 followed by anything other than 169 or 174 falls
        /// through to the unknown-command branch.
        /// </summary>
        private void HandleWriteAmpCalibrationStartRecord(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytSend = null;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record State ... ");
                //check return before continuing
                if (bytData[0] == 171 && bytData[1] == 169)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record was successful ... ");
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION;
                    AddEventHandlers();

                    bytSend = BuildAmpCalibrationMessage();
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationStartRecord: Sending New Amp Calibration Value ... ");
                    _clsComm.Send(bytSend, 2, false);
          
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationStartRecord: WriteAmp Calibration Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Once the calibration record is acknowledged with 171 169, the state moves to the
        /// end-of-record step and END_OF_RECORD is sent.
        /// </summary>
        private void HandleWriteAmpCalibration(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibration: Write Amp Calibration State ... ");
                //check return before continuing
                if (bytData[0] == 171 && bytData[1] == 169)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibration: Write Amp Calibration Value was successful ... ");
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD;
                    AddEventHandlers();

                    BuildEndOfRecordMessage();
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibration: Sending Amp Calibration End Of Record ... ");
                    _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
          
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// Only byte 0 is checked here. On success it waits for the number of milliseconds in the
        /// CalibrationRestartDelay app setting before queuing completion, which blocks the thread
        /// that raised DataReceived for that long. If the key is missing, AppSettings yields null,
        /// the ToString call throws and the catch logs it, so no completion is queued.
        /// </summary>
        private void HandleWriteAmpCalibrationEndRecord(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record State ... ");
                //check return before continuing
                if (bytData[0] == 171)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was successful ... ");

                    // wait some time for the restart delay before raising observer
                    Thread.Sleep(int.Parse(ConfigurationManager.AppSettings["CalibrationRestartDelay"].ToString(), System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversWriteAmpCalibrationComplete));

                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// On 171 the exchange moves to the start-of-record step and sends START_OF_RECORD; the
        /// password itself is sent only after that is acknowledged.
        /// </summary>
        private void HandleWritePasswordConnect(byte[] bytData)
        {   
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordConnect: Write Password Connect State ... ");
                //check return before continuing

                if (bytData[0] == 171)
                {
                    _steState = STATE.STATE_WRITE_PASSWORD_START_OF_RECORD;

                    AddEventHandlers();
                 
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordConnect: Sending Password Start Of Record ... ");
                    _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// On 171 169 the record from BuildEndOfRecordMessage, which carries _strPassword in bytes
        /// 5 to 12, is sent as the new password.
        /// </summary>
        private void HandleWritePasswordStartRecord(Byte[] bytData)  
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytSend = null;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordStartRecord: Write Password Start Of Record State ... ");
                //check return before continuing
                if (bytData[0] == 171 && bytData[1] == 169)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordStartRecord: Write Password Start Of Record was successful ... ");
                    _steState = STATE.STATE_WRITE_PASSWORD;
                    AddEventHandlers();

                    bytSend = BuildEndOfRecordMessage();
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordStartRecord: Sending New Password ... ");
                    _clsComm.Send(bytSend, 2, false);
          
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordStartRecord: Write Password Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordStartRecord: Write Password Start Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// When the password record is acknowledged with 171 169, the exchange moves to the
        /// end-of-record step and sends END_OF_RECORD.
        /// </summary>
        private void HandleWritePassword(Byte[] bytData)
        {   
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {

                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePassword: Write Password State ... ");
                //check return before continuing
                if (bytData[0] == 171 && bytData[1] == 169)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePassword: Write Password was successful ... ");
                    _steState = STATE.STATE_WRITE_PASSWORD_END_OF_RECORD;
                    AddEventHandlers();

                    BuildEndOfRecordMessage();
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePassword: Sending Password End OF Record ... ");
                    _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePassword: Write New Password was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePassword: Write New Password was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }

        /// <summary>
        /// The cached values are updated only after the end of record is accepted: a non-empty
        /// _strPassword becomes _strCurrentPassword with _blnUsePassword true, and an empty one
        /// clears both. On any error reply the previously cached password is kept.
        /// </summary>
        private void HandleWritePasswordEndRecord(Byte[] bytData) 
        {   
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordEndRecord: Write Password End Of Record State ... ");
                //check return befor continuing
                if (bytData[0] == 171)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordEndRecord: Write Password End Of Record was successful ... ");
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
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversSetPasswordComplete));
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordEndRecord: Write Password End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWritePasswordEndRecord: Write Password End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            } 
        }
    
        /// <summary>
        /// On 171 the state becomes STATE_ERASE_SETTINGS and the erase byte 193 is sent; from there
        /// the loop in HandleEraseSettings takes over.
        /// </summary>
        private void HandleWriteSettingsConnect(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytSend = null;
          
            try
            {
                objLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Write Settings Connect State ... ");
                //check return before continuing
                if (bytData[0] == 171)
                {
                    _steState = STATE.STATE_ERASE_SETTINGS;

                    AddEventHandlers();

                    bytSend = new Byte[1];
                    bytSend[0] = 193;
                    objLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Sending Erase Settings Command ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErasingSettings")); 
                    _clsComm.Send(bytSend, 1, false);
                  
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Loops on the erase step. A reply of 193, the byte just sent, makes it send the same byte
        /// again without changing _steState, so this handler runs again on the next reply. A 166
        /// reply ends the loop, switches to STATE_WRITE_SETTINGS_RECONNECT and sends the connect
        /// byte again. This method sets no count: the loop goes on for as long as the control keeps
        /// echoing 193.
        /// </summary>
        private void HandleEraseSettings(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytSend = null;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleEraseSettings: Erase Settings State ... ");
                //check return before continuing

                if (bytData[0] == 193)
                {
                    AddEventHandlers();

                    bytSend = new Byte[1];
                    bytSend[0] = 193;
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleEraseSettings: Sending Erase Settings Command Again ... ");
                    _clsComm.Send(bytSend, 1, false); 

                }
                else if (bytData[0] == 166)
                {

                    //now recconnect to storage sub-processor
                    _steState = STATE.STATE_WRITE_SETTINGS_RECONNECT;

                    AddEventHandlers();
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleEraseSettings: Reconnecting ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));

                    bytSend = new Byte[1];
                    bytSend[0] = 170;
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleEraseSettings: Sending Establishing Connection Command ... ");
                    // The connect byte goes out here with 2 as the second argument, as in
                    // Communications_InvalidSettings, rather than the 5 used when a command
                    // starts.
                    _clsComm.Send(bytSend, 2, false);
                 
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleEraseSettings: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleEraseSettings: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// On 171 it sends 164, which the code logs as the write settings command, and moves to
        /// STATE_WRITE_SETTINGS_COMMAND.
        /// </summary>
        private void HandleWriteSettingsReconnect(Byte[] bytData)
        { 
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            Byte[] bytSend = null;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Write Settings Reconnect State ... ");

                if (bytData[0] == 171)
                {
                    _steState = STATE.STATE_WRITE_SETTINGS_COMMAND;

                    AddEventHandlers();

                    bytSend = new Byte[1];
                    bytSend[0] = 164;

                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingSettings"));
                    objLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Sending Write Settings Command ... ");
                    _clsComm.Send(bytSend, 1, false);

                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Chooses the upload path from the curve type. With a curve, the progress total is set and
        /// START_OF_CURVE_RECORD is sent, so the next replies go to the curve upload. With DISABLED
        /// the curve step is skipped and START_OF_RECORD is sent, so the settings groups follow
        /// directly. The curve path reads _aryCurves[_intCurveIndex] as chosen in
        /// WriteCalibrationSettings.
        /// </summary>
        private void HandleWriteSettingsCommand(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            int intCurveLen = 0;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsCommand: Write Settings Command State ... ");

                //check return before continuing
                if (bytData[0] == 171)
                {
                    if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                    {
                        _steState = STATE.STATE_UPLOAD_CURVE;

                        // TotalCurveBytes is the progress total; _intBytesUploaded, reset to 0 in
                        // WriteCalibrationSettings, counts toward it line by line.
                        intCurveLen = ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).TotalCurveBytes;

                        //update the progess bar step
                        ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayCurveProgress), intCurveLen);

                        AddEventHandlers();

                        ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingCurveData"));
                        objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsCommand: Sending Start Of Record ... ");
                        _clsComm.Send(_clsComm.START_OF_CURVE_RECORD, 2, false);
                    }
                    else
                    {

                        _steState = STATE.STATE_UPLOAD_SETTINGS;

                        AddEventHandlers();

                        //send start of record
                        objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsCommand: Sending Upload Settings Start Command  ... ");
                        _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                    }

                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsCommand: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[1] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsCommand: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Each 171 169 acknowledgement pulls the next line of upload data from the chosen curve
        /// using _intCurveCurrentIndex and sends it. An empty line means the curve is finished: the
        /// progress display is closed and START_OF_RECORD begins the settings groups. Other replies
        /// end the upload with a message: 172 error, 255 abort, 174 memory, 168 invalid record
        /// type, and 171 followed by 174 memory error. No handlers are re-added on those branches,
        /// so the exchange stops there.
        /// </summary>
        private void HandleWriteSettingsUploadCurve(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            string strCurveData = string.Empty;
            Byte[] bytSend = null;
            int intCounter = 0;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadCurve: Writing Curve Data ... ");

                if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadCurve: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));

                }
                else if (bytData[0] == 255)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadCurve: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 168)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadCurve: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if ((bytData[0] == 171) && (bytData[1] == 169))
                {
                    //update the progess bar step
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversUpdateProgress), _intBytesUploaded);

                    // Progress is queued before this line is counted, so it shows the bytes sent
                    // so far; boxing the int captures its value at that moment. The index is
                    // incremented whether or not the line turns out to be empty.
                    strCurveData = ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).GetUploadCurveData(_intCurveCurrentIndex);
                    _intCurveCurrentIndex++;
                 
                    if (strCurveData != string.Empty)
                    {
                        AddEventHandlers();

                        // Every pair of hex characters is one byte, so a 42-character line adds 21
                        // to _intBytesUploaded.
                        _intBytesUploaded += (strCurveData.Length / 2);

                        bytSend = new Byte[strCurveData.Length / 2];
                        intCounter = 0;
                        for (int intIterate = 0; intIterate < strCurveData.Length; intIterate+=2)
                        {
                            // Parses two characters at a time as hexadecimal: "0A1F" becomes the
                            // bytes 10 and 31.
                            bytSend[intCounter] = Byte.Parse(strCurveData.Substring(intIterate, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            intCounter++;
                        }
                        objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadCurve: Sending next line of curve data... ");
                        _clsComm.Send(bytSend, 2, false);
                        

                    }
                    else
                    {
                        // NotifyObserversCloseProgress is called directly rather than through the
                        // thread pool, so it runs to completion before the settings start record
                        // is sent.
                        NotifyObserversCloseProgress();
                        _steState = STATE.STATE_UPLOAD_SETTINGS;

                        AddEventHandlers();

                        //send start of record
                        objLogging.LogMessage("clsBRARIMEXThreePhase452 - HandleWriteSettingsUploadCurve: Sending Upload Settings Start Command  ... ");
                        _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);


                    }
                }
                else if ((bytData[0] == 171) && (bytData[1] == 174))
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadCurve: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Sends the three settings records, one per acknowledgement, stepping _ussState through
        /// GROUP_1, GROUP_2, GROUP_3 and COMPLETE; the first acknowledgement is the one for
        /// START_OF_RECORD. Each record is delimiter 58, a data-length byte counting the bytes from
        /// index 5 up to the checksum, three header bytes, the data, and a checksum over bytes 1 to
        /// the second-last. After group 3 is acknowledged, END_OF_RECORD is sent in
        /// STATE_WRITE_SETTINGS_COMPLETE. Error codes match HandleWriteSettingsUploadCurve.
        /// </summary>
        private void HandleWriteSettingsUploadUploadSettings(byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            string strCurveData = string.Empty;
            Byte[] bytSend = null;
            Byte bytCheckSum = 0;
            int intFlags = 0;

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Writing Curve Data ... ");

                if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 255)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 168)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if ((bytData[0] == 171) && (bytData[1] == 169))
                {
                    // Handlers are re-added once, before the switch, because every case, COMPLETE
                    // included, sends a message and expects another reply.
                    AddEventHandlers();

                    switch (_ussState)
                    {
                        case UPLOAD_SETTINGS_STATE.GROUP_1:
                            // Group 1 is 15 bytes: curve number at index 5, inrush minimum trip
                            // multiplier at 7, inrush active time low and high at 8 and 9, curve
                            // ID at 10, divisor and scaler at 11 and 12, minimum trip at 13, and
                            // the checksum at 14. Its data length of 9 covers indices 5 to 13.
                            bytSend = new Byte[15];
                            //Start of Data Delimiter 58
                            bytSend[0] = 58;
                            //Data Length
                            bytSend[1] = 9;
                            //Data
                            bytSend[2] = 0;
                            bytSend[3] = 150;
                            bytSend[4] = 0;
                            bytSend[5] = (Byte)_clsUploadSettings.CurveNumber;
                            bytSend[6] = 0;
                            bytSend[7] = Byte.Parse(_clsUploadSettings.InrushMinimumTripMultiplier, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture);
                            // Inrush active time is already in tenths, so "25" is sent as 25 and
                            // 0. The cast keeps the low byte and the shift by 8 gives the high
                            // byte; for example, 300 is sent as 44 and 1.
                            bytSend[8] = (Byte)Int16.Parse(_clsUploadSettings.InrushActiveTime, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytSend[9] = (Byte)(Int16.Parse(_clsUploadSettings.InrushActiveTime, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytSend[10] = DetermineCurveID(_clsUploadSettings.CurveType);
                            // A divisor or scaler below 1 is sent as 1, which matches the
                            // zero-scaler replacement when settings are read; values from 1 to 255
                            // are sent as parsed.
                            bytSend[11] = (int.Parse(_clsUploadSettings.Divisor, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture)) < 1 ? (Byte)1 : Byte.Parse(_clsUploadSettings.Divisor, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytSend[12] = (int.Parse(_clsUploadSettings.Scaler, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture)) < 1 ? (Byte)1 : Byte.Parse(_clsUploadSettings.Scaler, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture);
                            // Byte.Parse needs a whole number from 0 to 255. A minimum trip with
                            // nonzero fractional digits such as "68.5", or one above 255, throws;
                            // the catch logs it, and nothing is sent for group 1.
                            bytSend[13] = Byte.Parse(_clsUploadSettings.MinimumTrip, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture);
                            //CheckSum
                            for (int intIndex = 1; intIndex < bytSend.Length - 1; intIndex++)
                            {
                                bytCheckSum = (Byte)(bytCheckSum + bytSend[intIndex]);
                            }
                            bytCheckSum = (Byte)((~bytCheckSum + (Byte)1) & (Byte)255);
                            bytSend[bytSend.Length - 1] = bytCheckSum;

                            // _ussState advances before Send, so the acknowledgement of this
                            // record is handled by the next case.
                            _ussState = UPLOAD_SETTINGS_STATE.GROUP_2;
                            objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Sending Group 1 Data ... ");
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytSend, 2, false);
                        
                        break;

                        // Flags byte: 0x02 when a curve is uploaded, 0x01 for the ground curve,
                        // 0x04 for reverse fault. A curve with reverse fault and no ground curve
                        // gives 0x06. HandleReadSettings reads 0x02 and 0x04 from the flags byte
                        // of its reply.
                        case UPLOAD_SETTINGS_STATE.GROUP_2:

                            //set flags for next set of settings
                            if (_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                            {
                                intFlags = (intFlags |= 0x02);
                            }

                            if (_clsUploadSettings.UploadGroundCurve)
                            {
                                intFlags = (intFlags |= 0x01);
                            }

                            if (_clsUploadSettings.ReverseFaultData)
                            {
                                intFlags = (intFlags |= 0x04);
                            }

                            // Group 2 is 24 bytes: overcurrent time delay in milliseconds,
                            // little-endian, at indices 7 and 8; instantaneous trip,
                            // little-endian, at 11 and 12; flags at 13. Bytes 5, 6 and 14 to 22
                            // are 255, and bytes 9 and 10 are 0. For example, an OCTimeDelay of
                            // "500" is sent as 244 and 1.
                            bytSend = new Byte[24];

                            //Start of Data Delimiter 58
                            bytSend[0] = 58;
                            //Data Length
                            bytSend[1] = 18;
                            //Data
                            bytSend[2] = 0;
                            bytSend[3] = 159;
                            bytSend[4] = 0;
                            bytSend[5] = (Byte)255;
                            bytSend[6] = 255;
                            bytSend[7] = (Byte)Int16.Parse(_clsUploadSettings.OCTimeDelay, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytSend[8] = (Byte)(Int16.Parse(_clsUploadSettings.OCTimeDelay, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytSend[9] = 0;
                            bytSend[10] = 0;
                            // Int16.Parse limits instantaneous trip to 32767; the disabled text
                            // has already been turned into "0" in WriteCalibrationSettings.
                            bytSend[11] = (Byte)Int16.Parse(_clsUploadSettings.InstantaneousTrip, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytSend[12] = (Byte)(Int16.Parse(_clsUploadSettings.InstantaneousTrip, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytSend[13] = (Byte)intFlags;
                            bytSend[14] = (Byte)255;
                            bytSend[15] = (Byte)255;
                            bytSend[16] = (Byte)255;
                            bytSend[17] = (Byte)255;
                            bytSend[18] = (Byte)255;
                            bytSend[19] = (Byte)255;
                            bytSend[20] = (Byte)255;
                            bytSend[21] = (Byte)255;
                            bytSend[22] = (Byte)255;
                            //CheckSum
                            for (int intIndex = 1; intIndex < bytSend.Length - 1; intIndex++)
                            {
                                bytCheckSum = (Byte)(bytCheckSum + bytSend[intIndex]);
                            }
                            bytCheckSum = (Byte)((~bytCheckSum + (Byte)1) & (Byte)255);
                            bytSend[bytSend.Length - 1] = bytCheckSum;

                            _ussState = UPLOAD_SETTINGS_STATE.GROUP_3;
                            objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Sending Group 2 Data ... ");
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytSend, 2, false);
                        
                        break;

                        case UPLOAD_SETTINGS_STATE.GROUP_3:

                            // Group 3 is 15 bytes: indices 5 to 9 are 255, the adder in hundredths
                            // is little-endian at 10 and 11, and multiplier and minimum response
                            // time in hundredths are single bytes at 12 and 13. For example, an
                            // adder of "125" is sent as 125 and 0.
                            bytSend = new Byte[15];

                            //Start of Data Delimiter 58
                            bytSend[0] = 58;
                            //Data Length
                            bytSend[1] = 9;
                            //Data
                            bytSend[2] = 0;
                            bytSend[3] = 177;
                            bytSend[4] = 0;
                            bytSend[5] = (Byte)255;
                            bytSend[6] = 255;
                            bytSend[7] = 255;
                            bytSend[8] = 255;
                            bytSend[9] = 255;
                            bytSend[10] = (Byte)Int16.Parse(_clsUploadSettings.Adder, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytSend[11] = (Byte)(Int16.Parse(_clsUploadSettings.Adder, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);
                            bytSend[12] = (Byte)Int16.Parse(_clsUploadSettings.Multiplier, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytSend[13] = (Byte)Int16.Parse(_clsUploadSettings.MinimumResponseTime, System.Globalization.NumberStyles.Number, CultureInfo.InvariantCulture);
                            //CheckSum
                            for (int intIndex = 1; intIndex < bytSend.Length - 1; intIndex++)
                            {
                                bytCheckSum = (Byte)(bytCheckSum + bytSend[intIndex]);
                            }
                            bytCheckSum = (Byte)((~bytCheckSum + (Byte)1) & (Byte)255);
                            bytSend[bytSend.Length - 1] = bytCheckSum;

                            _ussState = UPLOAD_SETTINGS_STATE.COMPLETE;
                            objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Sending Group 3 Data ... ");
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytSend, 2, false);

                        
                        break;

                        // COMPLETE is reached on the acknowledgement of group 3. _ussState returns
                        // to NONE, and the reply to END_OF_RECORD is handled by
                        // HandleWriteSettingsComplete.
                        case UPLOAD_SETTINGS_STATE.COMPLETE:

                            //send end of record
                            _steState = STATE.STATE_WRITE_SETTINGS_COMPLETE;
                            _ussState = UPLOAD_SETTINGS_STATE.NONE;
                            objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Sending End Of Record ... ");
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                       
                        break;
                    }
                
                }

                else if ((bytData[0] == 171) && (bytData[1] == 174))
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsUploadUploadSettings: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Final step of the settings write. A 171 queues the completion notice with no status
        /// line, and the other codes map to the same messages as in the upload handlers. No
        /// handlers are re-added, so the exchange ends here.
        /// </summary>
        private void HandleWriteSettingsComplete(byte[] bytData) 
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {   
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsComplete: Writing Curve Data ... ");

                if (bytData[0] == 171)
                {
                    //close observer dialog
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversWriteSettingsComplete));
                }
                else if (bytData[0] == 172)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsComplete: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));

                }
                else if (bytData[0] == 255)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsComplete: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 174)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsComplete: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 168)
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsComplete: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else
                {
                    objLogging.LogMessage("clsBRARIMEXSinglePhase452 - HandleWriteSettingsComplete: Unknown response received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Routes one reply to the handler for the step that was waiting for it. The processing
        /// status is queued before dispatch on every reply, and because pool items may run in any
        /// order, it can reach observers after a status queued by the handler itself. A state
        /// without a case here throws and is logged by this catch; the reply is dropped without
        /// re-subscribing, so the exchange stops.
        /// </summary>
        private void ProcessData(Byte[] bytData)
        {
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {
                objLogging.LogMessage("clsBRARIMEXSinglePhase452 - ProcessData: Processing Data ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ProcessingData"));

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

                    default:
                        throw new Exception("clsBRARIMEXSinglePhase - ProcessData: Invalid State");
                }

            }
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }
        }

        /// <summary>
        /// Unsubscribes the four reply handlers; each -= removes one subscription, so one call
        /// undoes one AddEventHandlers. InvalidSettingsReceived is not touched here, because
        /// Communications_InvalidSettings removes itself.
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
            catch (Exception objException)
            {
                clsEventLog.WriteError(ref _sfkState, objException, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, objException);
            }

        }

        #endregion

    }

}
