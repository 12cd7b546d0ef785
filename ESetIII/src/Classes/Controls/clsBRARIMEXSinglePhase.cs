/*
 * Drives a single-phase trip unit through the shared communications object as a chain of short
 * commands and replies. The current step is kept in _steState, and in _ussState while settings
 * records are uploaded. Each public request sets the state, subscribes the four communication
 * events and sends a command. Communications_DataReceived unsubscribes them again, and ProcessData
 * routes the reply to the Handle method for that state, which either sends the next command or
 * queues observer notifications on the thread pool. A settings write runs, in order, connect,
 * erase, reconnect, a line-by-line curve upload, the settings groups and end of record. Reading
 * settings and choosing the upload groups both depend on the firmware version string stored by
 * HandleReadFirmware.
 */
using ESetIII.Classes.BaseClasses;
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using VelriZa.ErrorHandling;
using VelriZa.State;
using System.Configuration;
using System.Globalization;

namespace ESetIII.Classes.Controls
{
    /// <summary>
    /// Single phase class that implements a BRARIMEX type MVI-45
    /// </summary>
    public sealed class clsBRARIMEXSinglePhase : clsBRARIMEXBase
    {
        #region Global Declarations


        // minimum fw version to support OC Time Delay and GFI settings
        private const double OC_MIN_VERSION = 1.14999999999;
        #endregion

        #region Constructors
        /// <summary>
        /// Adds nothing to the base constructor. The inherited members used throughout this class
        /// (_sfkState, _clsComm, _clsResources, _aryCurves, _aryDefaultSettings and the state
        /// fields) come from the base class, and every arriving reply is routed by the state those
        /// fields hold.
        /// </summary>
        public clsBRARIMEXSinglePhase(ref VelriZa.State.clsState sfkState, 
                                                ref clsResources clsResource, 
                                                ref clsCommunications clsComm, 
                                                ControlTypes typ, ArrayList aryDefaultSettings, ArrayList aryCurvesSettings)
            : base(ref sfkState, ref clsResource, ref clsComm, typ, aryDefaultSettings, aryCurvesSettings)
        {

        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Handle received data from communications class
        /// </summary>
        /// <param name="bytData">Data received from controller</param>
        private void Communications_DataReceived(byte[] bytData)
        {
            
            // Entry point for each reply while the handlers are subscribed. Removing the handlers
            // before dispatching means one subscription serves exactly one reply. A Handle method
            // that expects another reply must call AddEventHandlers again before it sends;
            // otherwise that reply is not processed by this class.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {
                // Logging goes through the clsLogging instance obtained for the shared state. Each
                // method fetches its own instance at the start instead of keeping one in a field.
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - Communications_DataReceived: Data Received ... ");

                //
                // Remove Event Handlers
                //
                RemoveEventHandlers();

                //
                // Process Data
                //
                ProcessData(bytData);

            }
            catch (Exception ex)
            {
                // ProcessData, RemoveEventHandlers and the Handle methods each catch their own
                // exceptions. This catch is therefore reached only by failures outside them, such
                // as the logging call above, and it ends the exchange without sending anything
                // further.
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Notify waiting to update that there was an error
        /// </summary>
        /// <param name="strMessage">Error message</param>
        private void Communications_ErrorOccurred(string strMessage)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {
                // Reached when the communications object raises ErrorOccurred during an exchange.
                // The handlers come off first, so a reply that arrives later for the abandoned
                // request is not dispatched by ProcessData under the old _steState.
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - Communications_ErrorOccurred: Error Occurred ... ");

                //
                // Remove Event Handlers
                //
                RemoveEventHandlers();

                //
                // Notify observers that there was an error
                //
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                // The first work item posts the generic error text as the status line. The second
                // hands the message from the communications layer to the error display. They are
                // queued separately, so the thread pool may run them in either order or at the
                // same time.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), strMessage);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Notify waiting to update that we got an error
        /// </summary>
        /// <param name="strMessage">Error message</param>
        private void Communications_ErrorReceived(string strMessage)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {
                // Same handling as Communications_ErrorOccurred, but for the ErrorReceived event.
                // The handlers are removed, and strMessage is passed unchanged to the error
                // display beside the generic status text.
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - Communications_ErrorReceived: Error Received ... ");

                //
                // Remove Event Handlers
                //
                RemoveEventHandlers();

                //
                // Notify observers that there errors
                //
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                // As in the other error paths, nothing is resent. The exchange stays stopped until
                // a public request method starts a new one.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), strMessage);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        /// <summary>
        /// Re-establish communitcations after settings are erased
        /// </summary>
        private void Communications_InvalidSettings() {

            // logging class
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            // data to send to contro
            byte[] bytData = null;
            
            try {

                // Subscribed only by WriteCalibrationSettings, when _clsComm.InvalidSettings was
                // set after its wait. The handler unsubscribes itself at once, so it runs once per
                // write. _steState is still STATE_WRITE_SETTINGS_CONNECT and the data handlers
                // added by WriteCalibrationSettings are still attached, so the reply to the
                // connect byte sent here continues in HandleWriteSettingsConnect.
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - Communications_InvalidSettings: Invalid Settings Received ... ");

                // 
                //Remove Event Handler
                //
                _clsComm.InvalidSettingsReceived -= new clsCommunications.dlgInvalidSettings(Communications_InvalidSettings); 

                // get the data to send to the control
                bytData = new byte[1];
                // Same connect byte that ReadFaultData, ReadFirmwareVersion, ResetFaultCounter and
                // WriteCalibrationSettings send. This path passes 2 as the second Send argument,
                // as the reconnect in HandleEraseSettings does, where those methods pass 5.
                bytData[0] = 0xAA;

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - Communications_InvalidSettings: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));
                // No AddEventHandlers call precedes this send. It relies on the subscription made
                // in WriteCalibrationSettings, which no reply has consumed yet.
                _clsComm.Send(bytData, 2, false);
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Fire No Firmware Event
        /// </summary>
        private void Communications_NoFirmware()
        {
            try
            {
                throw new Exception(@"clsBRARIMEXSinglePhase - Communications_NoFirmware: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Notify waiting to update that there was a timeout
        /// </summary>
        private void Communications_TimeoutOccurred()
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {
                // A timeout is handled like an error: the handlers come off and observers are
                // told. No message comes from the communications layer, so the same resource
                // string fills both the status line and the error display.
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - Communications_TimeoutOccurred: Timeout Occurred ... ");

                //
                // Remove Event Handlers
                //
                RemoveEventHandlers();

                //
                // Notify observer that there was a timeout
                //
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:TimeoutOccurred"));
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:TimeoutOccurred"));
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        #endregion

        #region Helper Functions
        /// <summary>
        /// Read Amps
        /// </summary>
        public override void ReadAmps()
        {


            // A single request and response with no connect handshake. _steState is set before
            // sending because ProcessData picks the reply handler by state, here HandleReadAmps,
            // which ends the exchange after notifying observers.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytData = null;


            try
            {

                //
                // Save State
                //
                _steState = STATE.STATE_READ_AMPS;

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ReadAmps: Read Amps ... ");
                // The status text is queued before the command goes out. It may reach observers
                // after the reply has already been handled, because thread-pool work items are not
                // ordered.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ReadingAmps"));

                //
                // Add event handlers
                //
                AddEventHandlers();

                //
                // Data to send control
                //
                bytData = new byte[1];
                // Read-amps command. HandleReadAmps reads the first two bytes of the reply as one
                // 16-bit value.
                bytData[0] = 0xB2;

                //
                // Send request tap
                //
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ReadAmps: Sending Read Amps Command ... ");
                // The numeric argument differs per command: 3 here, 5 for the calibration read, 9
                // or 7 for settings. The flag is true on these direct reads and on the fault-data
                // request, and false on connect, erase, upload, reset and calibration-write sends.
                _clsComm.Send(bytData, 3, true);

            }
            catch (Exception ex)
            {
                // As in every method here, the exception is written to the event log and handed to
                // clsErrorHandling.HandleErrors, not rethrown, so the caller sees no exception. If
                // the throw comes before Send, no reply arrives for the handlers that were just
                // added.
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Read Amp Calibration
        /// </summary>
        public override void ReadAmpCalibration() {


            // Mirrors ReadAmps with its own state and command byte, so the reply goes to
            // HandleReadAmpCalibration, which takes the two single-phase calibration values from
            // reply bytes 2 and 3.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytData = null;


            try
            {

                //
                // Save State
                //
                _steState = STATE.STATE_READ_AMP_CALIBRATION;

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ReadAmpCalibration: Read Amp Calibration ... ");
                // Only the reading status is queued here. The completion notification comes from
                // HandleReadAmpCalibration once the reply has been decoded.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ReadingAmpCalibration"));

                //
                // Add event handlers
                //
                AddEventHandlers();

                //
                // Data to send control
                //
                bytData = new byte[1];
                bytData[0] = 0xB3;

                //
                // Send request tap
                //
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ReadAmpCalibration: Sending Read Amp Calibration Command ... ");
                // Second argument 5, against 3 for the plain amps read. The calibration reply
                // handler reads up to index 3.
                _clsComm.Send(bytData, 5, true);

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Read Settings
        /// </summary>
        public override void ReadCalibrationSettings()
        {


            // Reads the stored settings in one exchange. HandleReadSettings rebuilds _clsSettings
            // from the reply. The reply layout depends on firmware, so _strFirmwareVersion must
            // already hold the value that HandleReadFirmware sets.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytData = null;


            try
            {

                //
                // Save State
                //
                _steState = STATE.STATE_READ_SETTINGS;

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ReadCalibrationSettings: Read Settings ... ");
                // Handlers are subscribed after this notification and before the send below, so
                // the reply cannot arrive ahead of the subscription.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ReadingSettings"));

                //
                // Add event handlers
                //
                AddEventHandlers();

                //
                // Data to send control
                //
                bytData = new byte[1];
                // Read-settings command. The firmware test below uses double.Parse, which throws
                // if _strFirmwareVersion is empty or not numeric. In that case the catch reports
                // it and no command is sent, although the handlers were already added.
                bytData[0] = 0xB4;

                //
                // Send request settings
                //
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ReadCalibrationSettings: Sending Read Settings Command ... ");

                // determine the version
                if (double.Parse(_strFirmwareVersion) >= OC_MIN_VERSION)
                {
                    // With firmware "1.15" the comparison with 1.14999999999 holds and 9 is
                    // passed; with "1.14" it fails and 7 is passed. HandleReadSettings applies the
                    // same threshold when deciding whether to read the OC time delay from bytes 6
                    // and 7.
                    _clsComm.Send(bytData, 9, true);
                }
                else
                {
                    // Older firmware path. The settings read back then leave OCTimeDelay
                    // unassigned in the new settings object.
                    _clsComm.Send(bytData, 7, true);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Read Fault Data
        /// </summary>
        public override void ReadFaultData()
        {


            // First half of a two-step read. This method sends only the connect byte under
            // STATE_READ_FAULT_DATA_CONNECT. HandleReadFaultDataConnect sends the fault-data
            // request after a 0xAB reply, and HandleReadFaultData decodes the answer.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytData = null;


            try
            {

                //
                // Save State
                //
                _steState = STATE.STATE_READ_FAULT_DATA_CONNECT;

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ReadFaultData: Reading Fault Data ... ");

                //
                // Add event handlers
                //
                AddEventHandlers();

                //
                // Data to send control
                //
                bytData = new byte[1];
                // Connect byte. The fault-data request itself is sent only after the unit accepts
                // the connection.
                bytData[0] = 0xAA;

                //
                // Send the request for connect
                //
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ReadFaultData: Sending Establishing Connection Command ... ");
                // The only status text for this read is the connect message. The fault-data step
                // that follows queues no status of its own.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));
                // Second argument 5, as on the other connect sends. The reconnect in
                // HandleEraseSettings and the invalid-settings path pass 2 instead.
                _clsComm.Send(bytData, 5, false);

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Read Firmware Version
        /// </summary>
        public override void ReadFirmwareVersion()
        {


            // Refuses to talk to the unit while _ustStatus is INVALID_SETTINGS. Otherwise it sends
            // only the connect byte under STATE_READ_FIRMWARE, and HandleReadFirmware takes the
            // version straight from the reply to that byte, with no separate firmware command.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytData = null;


            try
            {

                //
                // If settings are invalid return
                //
                if (_ustStatus == UNIT_STATUS.INVALID_SETTINGS)
                {
                    // Refusal branch: it queues the error texts and returns without changing
                    // _steState, adding handlers or sending anything, so no reply or timeout event
                    // follows.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:InvalidSettings"));
                }
                else
                {
                    //
                    // Save State
                    //
                    _steState = STATE.STATE_READ_FIRMWARE;

                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ReadFirmwareVersion: Reading Firmware Version ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ReadingFirmwareVersion"));

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    //
                    // Data to send control
                    //
                    bytData = new byte[1];
                    // Connect byte whose reply carries the version bytes at indexes 1 and 2.
                    bytData[0] = 0xAA;

                    //
                    // Send the request for connect
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ReadFirmwareVersion: Sending Establishing Connection Command ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));
                    // After this reply the version string is stored. ReadCalibrationSettings and
                    // the settings upload depend on it, so this read normally precedes them.
                    _clsComm.Send(bytData, 5, false);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Read Password
        /// </summary>
        public override void ReadPassword()
        {

            // Answers locally: nothing is sent and _steState is untouched. Observers still receive
            // the password-complete notification through the thread pool, with the current
            // password set to empty.
            clsLogging.Instance(ref _sfkState);

            try
            {

                //
                // this control does not use passwords
                //
                _strCurrentPassword = string.Empty;


                //
                // return to user
                //
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversGetPasswordComplete));

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Reset Fault Counter
        /// </summary>
        public override void ResetFaultCounter()
        {


            // Three exchanges. This method sends the connect byte. HandleResetFaultCounterConnect
            // sends 0xCF after a 0xAB reply. HandleResetFaultCounter then answers the unit's 0xCF
            // echo with another 0xCF and reports completion.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytData = null;


            try
            {

                //
                // Save State
                //
                _steState = STATE.STATE_RESET_FAULT_COUNTER_CONNECT;

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ResetFaultCounter: Resetting Fault Counter ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ResettingtFaultCounter"));

                //
                // Add event handlers
                //
                AddEventHandlers();

                //
                // Data to send control
                //
                bytData = new byte[1];
                // Connect byte. The reset command itself is sent only from the connect handler.
                bytData[0] = 0xAA;

                //
                // Send the request for connect
                //
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ResetFaultCounter: Sending Establishing Connection Command ... ");
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));
                // Reply goes to HandleResetFaultCounterConnect because _steState was set to the
                // connect state above.
                _clsComm.Send(bytData, 5, false);


            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        /// <summary>
        /// Find the user setting that has a saved curve selected
        /// </summary>
        /// <returns>clsSetting with saved curve</returns>
        public override clsSettings RetrieveUserSetting()
        {
            // Returns the cached _clsSettings whenever one exists, including the object
            // HandleReadSettings builds from a settings read. Only when the field is null is a
            // default set built from _aryDefaultSettings.
            try {
                if (_clsSettings == null) {
                    // create a new settings file that represents the defaults
                    _clsSettings = new clsSettings();
                    // The new object gets the single-phase control type before the loop, so it
                    // carries that type even when no default entry matches.
                    _clsSettings.ControlType = ControlTypes.SINGLE_PHASE_MVI;

                    // loop through the default settings array = should only have ONE record
                    // no curve selected, use first default
                    foreach (ESetIII.Classes.BaseClasses.clsControlSettings objCs in _aryDefaultSettings) {
                        // The first entry whose CurveType is NONE supplies every value, each taken
                        // from the Default of the matching range field. If no entry matches, the
                        // object is returned with only ControlType set.
                        if (objCs.CurveType == ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.NONE) {
                            _clsSettings.CurveType = ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.NONE;
                            _clsSettings.CurveNumber = objCs.CurveNumber;
                            _clsSettings.MinimumTrip = objCs.MinTrip.Default;
                            _clsSettings.Adder = objCs.Adder.Default;
                            _clsSettings.Multiplier = objCs.Multiplier.Default;
                            _clsSettings.MinimumResponseTime = objCs.MinResponseTime.Default;
                            _clsSettings.InrushMinimumTripMultiplier = objCs.InrushMinTripMultiplier.Default;
                            _clsSettings.InrushActiveTime = objCs.InrushActiveTime.Default;
                            _clsSettings.InstantaneousTrip = objCs.InstantTrip.Default;
                            _clsSettings.OCTimeDelay = objCs.OCTimeDelay.Default;
                            // Stops at the first match, so any later NONE entries are ignored.
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            // Returned outside the try. If filling the defaults throws, the partly filled object
            // is returned; if the constructor itself throws, the field stays null and null is
            // returned.
            return _clsSettings;
        }
        /// <summary>
        /// Write Amp Calibration
        /// </summary>
        /// <param name="phase">Phase to change</param>
        /// <param name="bytValue">Value to change</param>
        public override void WriteAmpCalibration(CALIBRATIONS phase, byte bytValue)
        {


            // Starts an amp calibration write. The phase and value are stored in fields because
            // the record is built only when the reply to 0xC2 arrives.
            // STATE_WRITE_AMP_CALIBRATION_CONNECT is routed by ProcessData to
            // HandleWriteAmpCalibrationStartRecord.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytData = null;


            try
            {

                //
                // Save State
                //
                _steState = STATE.STATE_WRITE_AMP_CALIBRATION_CONNECT;

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - WriteAmpCalibration: Writing Amp Calibration ... ");
                // Only the write status is queued here. The completion notification waits until
                // the end-of-record reply has been accepted.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:WrittingAmpCalibration"));

                //
                // Add event handlers
                //
                AddEventHandlers();

                // Set before Send, so BuildAmpCalibrationMessage finds them when the reply handler
                // runs. A second call before the reply would overwrite them.
                _phsAmpCalibrationPhase = phase;
                _bytAmpCalibrationValue = bytValue;

                //
                // Data to send control
                //
                bytData = new byte[1];
                // Command byte that opens the calibration write. No separate connect byte is sent
                // on this path.
                bytData[0] = 0xC2;

                //
                // Send start of record
                //
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - WriteAmpCalibration: Sending Write Amp Calibration Command ... ");
                // The reply is checked for 0xAB in HandleWriteAmpCalibrationStartRecord, which
                // then sends the built calibration record.
                _clsComm.Send(bytData, 1, false);

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Write Settings
        /// </summary>
        /// <param name="cls">Settings object that already has saved curve values selected</param>
        public override void WriteCalibrationSettings(ESetIII.Classes.clsSettings cls) {


            // Prepares a converted copy of the settings, loads the curve upload data, then opens
            // the write handshake. blnCurve stays true unless a non-disabled curve cannot be found
            // or its HEX data fails to load. Only then is the connect skipped, after the error has
            // been shown; the conversions and the settings log still run.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            bool blnCurve = true;
            bool blnCurveTypeRec = false;
            byte[] bytData = null;


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - WriteCalibrationSettings: Writing Calibration Settings ... ");

                //
                // Copies the settings - do not want to update user values
                //
                _clsUploadSettings = new ESetIII.Classes.clsSettings(cls);

                //
                // Save curve index selected
                //
                _intCurveIndex = -1;
                // Progress counters reset on each write. _intCurveCurrentIndex is the next curve
                // line to send and _intBytesUploaded the running byte total that
                // HandleWriteSettingsUploadCurve reports. _intCurveIndex at -1 means no curve,
                // which makes the upload go straight to the settings groups. _ussState starts at
                // GROUP_1, so group 1 is the first settings record sent.
                _strCurveFilename = string.Empty;
                _intCurveCurrentIndex = 0;
                _intBytesUploaded = 0;

                //
                // Save State
                //
                _ussState = UPLOAD_SETTINGS_STATE.GROUP_1;

                //
                // Find the curve based on the settings value
                //
                if (_clsUploadSettings.CurveType != ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.DISABLED) {

                    // A disabled curve skips the lookup and the file load entirely. The else
                    // branch below forces curve number 0, unit divisor and scaler, and a fixed
                    // minimum trip.
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - WriteCalibrationSettings: Loading over current curve file ... ");

                    // The curve data status is queued only for a curve that has to be loaded;
                    // disabled curves never show it.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:GeneratingCurveData"));

                    // Linear search that matches the name case-insensitively through ToLower and
                    // the curve type exactly; the first match wins. With no match _intCurveIndex
                    // stays -1, the range check below fails and the else branch reports the error.
                    for (int i = 0; i < _aryCurves.Count; i++) {
                        if (((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[i]).Name.ToLower() == _clsUploadSettings.CurveName.ToLower() &&
                            ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[i]).CurveType == _clsUploadSettings.CurveType) {
                            _intCurveIndex = i;
                            break;
                        }
                    }

                    // must be within range
                    if (_intCurveIndex >= 0 && _intCurveIndex < _aryCurves.Count) {

                        //
                        // Load the curve number and calculate values for divisor and scaler
                        //
                        ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveData();
                        ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).SetValues(_clsUploadSettings);

                        // This is a non encoryption-type curve
                        _strCurveFilename = _clsUploadSettings.CurveFile;
                        
                        // if can't do
                        if (!((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveHEXUploadDataTypeI(_strCurveFilename, @":083FD600", out blnCurveTypeRec)) {

                            // On a failed HEX load, blnCurveTypeRec is still copied into
                            // SentCurveTypeRec below, but blnCurve is false, so no connection is
                            // opened.
                            objLogging.LogMessage(@"clsBRARIMEXSinglePhase - WriteCalibrationSettings: There was an error loading curve HEX data ... ");
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));

                            // Clearing the flag is what stops the write. The settings are still
                            // converted and logged afterwards.
                            blnCurve = false;
                        }

                        // save curve type received byte
                        _clsUploadSettings.SentCurveTypeRec = blnCurveTypeRec;

                    }
                    else {
                        // With the search above, this branch is taken when no curve matched, so
                        // the logged index is -1. It names the curve and type that were looked
                        // for.
                        objLogging.LogMessage(@"clsBRARIMEXSinglePhase - WriteCalibrationSettings: The curve index was larger than the array. Index: " + _intCurveIndex.ToString() + 
                                                                                                                      " Curve Name: " + _clsUploadSettings.CurveName.ToLower() + " Curve Type: " + ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase.GetCurveTypeString(_clsUploadSettings.CurveType));
                        ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                        // Same effect as a failed HEX load: the error is displayed and no connect
                        // byte is sent.
                        blnCurve = false;
                    }
                }
                else {
                    // Disabled curve: curve number 0, divisor and scaler "1", and MinimumTrip
                    // "30". The conversion below turns that into "29" before upload, because 1 is
                    // subtracted from every minimum trip.
                    _clsUploadSettings.CurveNumber = 0;
                    _clsUploadSettings.Divisor = "1";
                    _clsUploadSettings.MinimumTrip = "30";
                    _clsUploadSettings.Scaler = "1";
                }

                // create default GFI settings
                _clsUploadSettings.GFICurveNumber = 0;
                // GFI values are reset on every write, whatever the input: curve 0, divisor and
                // scaler "1". GFIMinimumTrip is not set here, so group 3 uses whatever the copied
                // settings carried.
                _clsUploadSettings.GFIDivisor = "1";
                _clsUploadSettings.GFIScaler = "1";

                //
                // Update settings from screen to control - there are 4 main groups to update
                //
                // 1) - Curve           3) Operating Delays (Contorl timer 2)
                // 2) - Divisor         4) GFI settings (control timer 2)
                // 3) - Scaler
                //
                _clsUploadSettings.OCTimeDelay = (float.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture)).ToString(@"###0");
                // These lines turn display values into the integers the unit stores, parsed with
                // the invariant culture. One is subtracted from InrushActiveTime,
                // InrushMinimumTripMultiplier and MinimumTrip, matching the +1 HandleReadSettings
                // adds. The "###0" format rounds to a whole number, so an inrush time of "5"
                // becomes "4" and an OC time delay of "300.6" becomes "301".
                _clsUploadSettings.InrushActiveTime = (float.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture) - 1).ToString(@"###0");
                // Example: a multiplier setting of "3" becomes "2"; HandleReadSettings turns a
                // stored 2 back into "3".
                _clsUploadSettings.InrushMinimumTripMultiplier = (float.Parse(_clsUploadSettings.InrushMinimumTripMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture) - 1).ToString(@"###0");
                // InstantaneousTrip is compared with the localized "Disabled" text and replaced by
                // "0". Any other text passes through unchanged and is not parsed here.
                _clsUploadSettings.InstantaneousTrip = (_clsUploadSettings.InstantaneousTrip == _clsResources.FindResourceString("Constant:Disabled") ? "0" : _clsUploadSettings.InstantaneousTrip);
                // Scaled by 100 and rounded with "##0": an adder of "0.25" becomes "25", and "0"
                // stays "0".
                _clsUploadSettings.Adder = (float.Parse(_clsUploadSettings.Adder, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString(@"##0");
                // Example: "30" becomes "29", which group 1 writes as the byte 29. A value that
                // does not parse as a number throws here, and the catch ends the write before any
                // connect.
                _clsUploadSettings.MinimumTrip = (float.Parse(_clsUploadSettings.MinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture) - 1).ToString(@"###0");
                // Example: a multiplier of 1.25 becomes "125".
                _clsUploadSettings.Multiplier = (float.Parse(_clsUploadSettings.Multiplier, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString(@"##0");
                // Same scaling by 100, so a response time of 0.5 becomes "50".
                _clsUploadSettings.MinimumResponseTime = (float.Parse(_clsUploadSettings.MinimumResponseTime, NumberStyles.Number, CultureInfo.InvariantCulture) * 100).ToString(@"##0");

                // log the settings to be uploaded
                objLogging.LogSettings(_clsUploadSettings, ControlTypes.SINGLE_PHASE_MVI);

                //
                // Only send if a curve file could be uploaded
                //
                if (blnCurve) {

                    //
                    // Save State
                    //
                    _steState = STATE.STATE_WRITE_SETTINGS_CONNECT;

                    //
                    // Send the request for connect
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - WriteCalibrationSettings: Sending Establishing Connection Command ... ");
                    // Status first, then handlers, then a three-second Thread.Sleep. The sleep
                    // blocks the calling thread for the whole delay before the invalid-settings
                    // check.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    // wait for a little bit
                    Thread.Sleep(3000);

                    //
                    // check for erased settings, then continue
                    //
                    if (_clsComm.InvalidSettings) {
                        // If the communications object reports erased settings after the wait, the
                        // connect is deferred until its InvalidSettingsReceived event, which
                        // Communications_InvalidSettings handles. Otherwise the connect byte is
                        // sent at once. In both cases _steState is STATE_WRITE_SETTINGS_CONNECT
                        // and the data handlers are already attached.
                        _clsComm.InvalidSettingsReceived += new clsCommunications.dlgInvalidSettings(Communications_InvalidSettings);
                    }
                    else {

                        //
                        // Data to send control
                        //
                        bytData = new byte[1];
                        // Connect byte for the write handshake. Its reply goes to
                        // HandleWriteSettingsConnect, which starts the erase step.
                        bytData[0] = 0xAA;

                        // Second argument 5 here, against 2 when the same connect is sent from
                        // Communications_InvalidSettings.
                        _clsComm.Send(bytData, 5, false);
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

        #region Event Handling
        /// <summary>
        /// Add event handlers
        /// </summary>
        private void AddEventHandlers()
        {
            try
            {
                // Subscribes the four handlers with new delegates on each call. Delegates compare
                // equal by target and method, so the fresh delegates in RemoveEventHandlers remove
                // these. Calling this twice without a removal in between would subscribe twice and
                // dispatch one reply twice, so each step pairs one add with the removal done in
                // the callback.
                _clsComm.DataReceived += new clsCommunications.dlgDataReceived(Communications_DataReceived);
                _clsComm.ErrorOccurred += new clsCommunications.dlgErrorOccurred(Communications_ErrorOccurred);
                _clsComm.ErrorReceived += new clsCommunications.dlgErrorReceived(Communications_ErrorReceived);
                _clsComm.TimeoutOccurred += new clsCommunications.dlgTimeoutOccurred(Communications_TimeoutOccurred);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Formats the data for the specific amp calibration to send the the trip unit
        /// </summary>
        private byte[] BuildAmpCalibrationMessage()
        {

          
            // Builds the fixed 8-byte record that HandleWriteAmpCalibrationStartRecord sends. It
            // holds a lead byte, 0x02, a two-byte pair chosen by phase, a zero, the calibration
            // value, 0x34 and a checksum. Only the phase and value vary, and both come from the
            // fields WriteAmpCalibration stored.
            byte[] bytData = null;
            byte bytChecksum = 0;


            try
            {

                //
                // Define buffer block
                //
                bytData = new byte[8];

                //
                // Format data 
                //
                bytData[0] = 0x3A;
                // Fixed leading bytes of this record, matching the first two bytes the
                // settings-group records begin with apart from the count in byte 1.
                bytData[1] = 0x02;

                // select phase
                switch (_phsAmpCalibrationPhase)
                {
                    // Each phase keeps byte 2 at 0x3E and selects a different byte 3. Any other
                    // CALIBRATIONS value throws, and the catch below reports it.
                    case CALIBRATIONS.PHASE_A:

                        bytData[2] = 0x3E;
                        bytData[3] = 0xAC;
                        break;
                    case CALIBRATIONS.PHASE_B:

                        bytData[2] = 0x3E;
                        bytData[3] = 0xAE;
                        break;
                    case CALIBRATIONS.PHASE_C:

                        bytData[2] = 0x3E;
                        bytData[3] = 0xB0;
                        break;
                    default:
                        throw new Exception(@"clsBRARIMEXSinglePhase - BuildAmpCalibrationMessage: Invalid Phase");
                }

                // Byte 4 is zero, and byte 5 carries the caller's value unchanged, so the full
                // 0–255 range is possible.
                bytData[4] = 0;
                bytData[5] = _bytAmpCalibrationValue;
                bytData[6] = 0x34;

                // calculate checksum
                for (int i = 1; i < bytData.Length - 1; i++)
                {
                    // Sums bytes 1 through 6 into a byte, which wraps modulo 256; byte 0 is left
                    // out. The step below (~sum + 1, masked to 8 bits) negates the sum. Example
                    // for phase A with value 0x10: 0x02+0x3E+0xAC+0x00+0x10+0x34 = 0x130, kept as
                    // 0x30, and the checksum becomes 0x100−0x30 = 0xD0, so bytes 1–7 total 0x200,
                    // which is zero modulo 256.
                    bytChecksum += bytData[i];
                }

                // calculate one's complement
                bytChecksum = (byte)((~bytChecksum + 0x01) & 0xFF);

                // save checksum
                bytData[7] = bytChecksum;

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            // The record is returned to the caller, which passes it straight to Send.
            return bytData;

        }

        /// <summary>
        /// Formats the data to send the the trip unit
        /// </summary>
        private byte[] BuildEndOfRecordMessage()
        {


            // Builds a 14-byte record: five header bytes, then the password slot starting at
            // offset 5, then a checksum at offset 13 over bytes 1–12, computed as in
            // BuildAmpCalibrationMessage.
            byte[] bytData = null;
            byte[] bytPassword = null;
            byte bytChecksum = 0;


            try
            {

                //
                // Define buffer block
                //
                bytData = new byte[14];

                //
                // Format data 
                //
                bytData[0] = 0x3A;
                // Header bytes 1 to 4 are fixed and enter the checksum; only byte 0 is excluded
                // from it.
                bytData[1] = 0x08;
                bytData[2] = 0x00;
                bytData[3] = 0xDB;
                bytData[4] = 0x00;

                //
                // Always send a string to the control - if no string exists send 0xFFs
                //
                if (_strPassword != string.Empty)
                {
                    // The password is encoded as ASCII and copied at offset 5. A password shorter
                    // than the slot leaves the rest of the slot at zero, not 0xFF.
                    bytPassword = new System.Text.ASCIIEncoding().GetBytes(_strPassword);
                    System.Buffer.BlockCopy(bytPassword, 0, bytData, 5, bytPassword.Length);
                }
                else
                {
                    // With no password, PASSWORD_LENGTH bytes from offset 5 are filled with 0xFF.
                    for (int i = 0; i < PASSWORD_LENGTH; i++)
                    {
                        bytData[i + 5] = 0xFF;
                    }
                }

                // calculate checksum
                for (int i = 1; i < bytData.Length - 1; i++)
                {
                    // Bytes 1 to 12 are summed, covering the header and the whole password slot,
                    // so every password byte affects the checksum.
                    bytChecksum += bytData[i];
                }

                // calculate one's complement
                bytChecksum = (byte)((~bytChecksum + 0x01) & 0xFF);

                // save checksum
                bytData[13] = bytChecksum;

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return bytData;

        }

        /// <summary>
        /// Handles Reading Amps response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleReadAmps(byte[] bytData)
        {


            // Decodes the single-phase amps reply and hands it to observers. No further command is
            // sent, so the exchange ends with the handlers already removed by
            // Communications_DataReceived.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleReadAmps: Read Amps State ... ");

                // The two reply bytes are read little-endian: byte 0 is the low part and byte 1
                // the high part, so 0x2C and 0x01 give 44 + 256 = 300. Single phase fills only the
                // first reading, and the other three are passed as zero.
                clsAmpData objAmps = new clsAmpData(ref _sfkState,
                                                            ControlTypes.SINGLE_PHASE_MVI,
                                                            (UInt16)((bytData[1] * 256) + bytData[0]),
                                                            (UInt16)0,
                                                            (UInt16)0, 
                                                            (UInt16)0,
                                                            _blnReverseFaultEnabled);
                // The amp object goes to observers on a pool thread. _steState stays
                // STATE_READ_AMPS until another request changes it.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversReadAmpDataComplete), objAmps);

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Reading Amps Calibration response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleReadAmpCalibration(byte[] bytData)
        {



            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleReadAmpCalibration: Read Amp Calibration State ... ");

                // Only reply bytes 2 and 3 are used, as the first two calibration values. Every
                // amp reading and the remaining four calibration values are zero for single phase.
                // A reply shorter than four bytes throws IndexOutOfRangeException, and the catch
                // reports it.
                clsAmpData objAmps = new clsAmpData(ref _sfkState,
                                                            ControlTypes.SINGLE_PHASE_MVI,
                                                            (UInt16)0,
                                                            (UInt16)0,
                                                            (UInt16)0, 
                                                            (UInt16)0,
                                                            (UInt16)0,
                                                            _blnReverseFaultEnabled,
                                                            bytData[2], 
                                                            bytData[3],
                                                            (byte)0,
                                                            (byte)0,
                                                            (byte)0,
                                                            (byte)0);
                // Same observer callback as the amps read; the object carries calibration values
                // instead of readings.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversReadAmpDataComplete), objAmps);

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Reading Fault Data Connect response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleReadFaultDataConnect(byte[] bytData)
        {
 

            // Reply codes shared by the connect handlers: 0xAB in byte 0 accepts and moves on,
            // 0xAC in byte 0 is a control error, 0xAE in byte 1 a memory error, anything else an
            // unknown command. The checks run in that order, so a reply starting with 0xAB is
            // accepted whatever its second byte. Only the accept branch re-adds handlers, so after
            // an error branch no further reply is processed.
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytCmd = null;


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleReadFaultDataConnect: Read Fault Data Connect State ... ");

                if (bytData[0] == 0xAB)
                {
                    //
                    // Save State
                    //
                    _steState = STATE.STATE_READ_FAULT_DATA;

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    //
                    // Byte to send 
                    //
                    bytCmd = new byte[1];
                    // Fault-data request. Under STATE_READ_FAULT_DATA its reply goes to
                    // HandleReadFaultData.
                    bytCmd[0] = 0xB7;

                    //
                    // Send Establish Connection Command
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleReadFaultDataConnect: Sending Request for fault data ... ");
                    // Passed with 6 and true, like the direct reads, because this reply is decoded
                    // without a further step.
                    _clsComm.Send(bytCmd, 6, true);
                }

                // Communication error response processing
                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleReadFaultDataConnect - HandleReadPasswordConnect: Communications error received ... ");
                    // Error branches only notify. _steState stays at the connect state and nothing
                    // is resent.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }

                // Memeory error response processing
                else if (bytData[1] == 0xAE)
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleReadFaultDataConnect - HandleReadPasswordConnect: Memory Error Received ... ");
                    // A memory error is recognized only after byte 0 has matched neither 0xAB nor
                    // 0xAC.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    // Unknown replies queue both the generic status text and an unknown-command
                    // error.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Reading Fault Data response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleReadFaultData(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);      


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleReadFaultData: Read Fault Data State ... ");

                // The first five reply bytes are passed unchanged, together with the reverse fault
                // flag; clsFaultData decides what they mean.
                clsFaultData objFaultData = new clsFaultData(ref _sfkState,
                                                                        ControlTypes.SINGLE_PHASE_MVI,
                                                                        (byte)bytData[0],
                                                                        (byte)bytData[1],
                                                                        (byte)bytData[2],
                                                                        (byte)bytData[3],
                                                                        (byte)bytData[4], _blnReverseFaultEnabled);
                // Last step of the fault read: nothing is sent after this notification.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversReadFaultDataComplete), objFaultData);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Reading Firmware Version response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleReadFirmware(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleReadFirmware: Read Firmware State ... ");

                // The version comes from bytes 1 and 2 of the reply to the connect byte: byte 2 ×
                // 100 + byte 1, divided by 100. Bytes 15 and 1 give 115 / 100 = 1.15, formatted
                // "1.15". The f2 format and the later double parsing both use the current culture,
                // so they agree on the decimal separator.
                _strFirmwareVersion = (((float)(bytData[2] * 100 + bytData[1]) / 100)).ToString("f2");
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleReadFirmware: Firmware is: " + _strFirmwareVersion);
                // The state is reset before the notifications, so observers react only after the
                // firmware exchange has been closed out here.
                ResetState();

                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:FirmwareVersion").Replace("FIRMWARE_VERSION", _strFirmwareVersion));
                // Observers receive the same string that ReadCalibrationSettings,
                // HandleReadSettings and the upload groups compare with OC_MIN_VERSION.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayFirmware), _strFirmwareVersion);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Reset Fault Counter Connect response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleResetFaultCounterConnect(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytCmd = null;


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleResetFaultCounterConnect: Reset Fault Counter Connect State ... ");

                // Same acceptance rule as the other connect handlers: only byte 0 equal to 0xAB
                // moves to the reset step.
                if (bytData[0] == 0xAB)
                {
                    //
                    // Save State
                    //
                    _steState = STATE.STATE_RESET_FAULT_COUNTER;

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    //
                    // Set byte to fault counter
                    //
                    bytCmd = new byte[1];
                    // Reset command. The unit's reply under STATE_RESET_FAULT_COUNTER goes to
                    // HandleResetFaultCounter.
                    bytCmd[0] = 0xCF;

                    //
                    // Send Reset Fault Counter
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleResetFaultCounterConnect: Sending Reset Fault Counter Command ... ");
                    // Second argument 1 and flag false, as on the other single-byte commands that
                    // expect only a short acknowledgement.
                    _clsComm.Send(bytCmd, 1, false);
                }

                // Communication error response processing
                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleResetFaultCounterConnect: Communications error received ... ");
                    // Error before the reset was sent; the counter on the unit is unchanged by
                    // this exchange.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }

                // Memeory error response processing
                else if (bytData[1] == 0xAE)
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleResetFaultCounterConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Reset Fault Counter response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleResetFaultCounter(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytCmd = null;


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleResetFaultCounter: Reset Fault Counter State ... ");

                // Start of record response processing
                if (bytData[0] == 0xCF)
                {
                    // A reply echoing 0xCF counts as success. The same byte is sent back without
                    // re-adding handlers, so any answer to it is not handled here, and completion
                    // is queued right after the send.
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleResetFaultCounter: Reset Fault Counter was successful");

                    //
                    // Set byte to ACK
                    //
                    bytCmd = new byte[1];
                    bytCmd[0] = 0xCF;

                    //
                    // Send ACK command
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleResetFaultCounter: Sending Reset Fault Counter Command ... ");
                    // Acknowledgement send. Completion is reported whether or not this byte
                    // reaches the unit.
                    _clsComm.Send(bytCmd, 1, false);

                    //
                    // Notify observer to update screen
                    //
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversResetFaultCounterComplete));
                }

                // Communication error response processing
                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    // 0xAC after the reset command is reported as a control error, with the same
                    // text as a connect failure.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }

                // Memeory error response processing
                else if (bytData[1] == 0xAE)
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    // As elsewhere, the memory error is tested in byte 1 only after byte 0 has
                    // failed the earlier checks.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Reading Settings response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleReadSettings(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleReadSettings: Read Settings State ... ");

                // if a long settings response is needed
                double dblVer;
                // TryParse here, unlike the Parse in ReadCalibrationSettings: an unreadable
                // version falls back to 0, which selects the short layout without the OC time
                // delay.
                if (!double.TryParse(_strFirmwareVersion, out dblVer)) {
                    dblVer = 0;
                }

                // Replaces any cached settings, so a later RetrieveUserSetting returns this read
                // instead of the defaults.
                _clsSettings = new clsSettings();
                _clsSettings.ControlType = ControlTypes.SINGLE_PHASE_MVI;
                // Curve number comes from byte 1; byte 0 of the reply is not read.
                _clsSettings.CurveNumber = (byte)bytData[1];

                // zero indexed
                if (_clsSettings.CurveNumber < 0)
                {
                    _clsSettings.CurveNumber = 0;
                }

                // The unit stores these three values one lower than shown. Adding 1 undoes the −1
                // applied in WriteCalibrationSettings, so a stored 29 appears as "30" and a stored
                // 255 as "256".
                _clsSettings.MinimumTrip = (bytData[2] + 1).ToString();       
                _clsSettings.InrushMinimumTripMultiplier = (bytData[3] + 1).ToString();
                _clsSettings.InrushActiveTime = (bytData[4] + 1).ToString();
                // Byte 5 is mapped to a curve type by DetermineCurveType. Group 1 of the upload
                // writes the curve position from DetermineCurveID.
                _clsSettings.CurveType = DetermineCurveType((byte)bytData[5]);

                // if long settings, oc time delay is included
                if (dblVer >= OC_MIN_VERSION) {
                    // Little-endian 16-bit value: 0x2C and 0x01 give 44 + 256 = 300. On older
                    // firmware OCTimeDelay is not assigned here.
                    _clsSettings.OCTimeDelay = (bytData[6] + (bytData[7] * 256)).ToString();
                }

                //
                // Notify observer to update screen
                //
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversReadSettingsComplete));
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Write Amp Calibration Connect response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleWriteAmpCalibrationConnect(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationConnect: Write Amp Calibration Connect State ... ");

                // Only byte 0 decides acceptance, in the same order of checks as the other connect
                // handlers.
                if (bytData[0] == 0xAB)
                {
                    //
                    // Save State
                    //
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_START_OF_RECORD;

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    //
                    // Send Writting Amp Calibration Start of Record
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationConnect: Sending Amp Calibration Start Of Record ... ");
                    // The start-of-record bytes come from _clsComm.START_OF_RECORD rather than
                    // being built in this class.
                    _clsComm.Send(_clsComm.START_OF_RECORD, 2, false);
                }

                // Communication error response processing
                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify waiting to update that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationConnect: Communications error received ... ");
                    // Error branches leave the state unchanged and re-add no handlers, so the
                    // exchange stops here.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }

                // Memeory error response processing
                else if (bytData[1] == 0xAE)
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }

                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Write Amp Calibration Start Of Record response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleWriteAmpCalibrationStartRecord(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytAmpSettings = null;


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record State ... ");

                // Start of record response processing
                if (bytData[0] == 0xAB)
                {
                    // Accepting the reply to 0xC2 moves the state to STATE_WRITE_AMP_CALIBRATION,
                    // so the next reply reaches HandleWriteAmpCalibration.
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record was successful ... ");
                    //
                    // Save State
                    //
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION;

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    // The record is built only now, from the phase and value that
                    // WriteAmpCalibration stored.
                    bytAmpSettings = BuildAmpCalibrationMessage();

                    //
                    // Send Writting Amp Calibration new amp value
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationStartRecord: Sending New Amp Calibration Value ... ");
                    // Sent with second argument 2; HandleWriteAmpCalibration then expects the
                    // two-byte acknowledgement 0xAB 0xA9.
                    _clsComm.Send(bytAmpSettings, 2, false);

                } // Communication error response processing

                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify waiting to update that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationStartRecord: WriteAmp Calibration Start Of Record was not successful ... ");
                    // This handler has no memory-error branch, so any reply other than 0xAB or
                    // 0xAC in byte 0 counts as an unknown command.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Write Amp Calibration response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleWriteAmpCalibration(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibration: Write Amp Calibration State ... ");

                // Start of record response processing
                if (bytData[0] == 0xAB &&
                    bytData[1] == 0xA9)
                {
                    // Success needs 0xAB followed by 0xA9. A reply of 0xAB followed by 0xAE falls
                    // through to the memory-error branch, and 0xAB followed by anything else to
                    // unknown command.
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibration: Write Amp Calibration Value was successful ... ");
                    //
                    // Save State
                    //
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD;

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    BuildEndOfRecordMessage();

                    //
                    // Send End Of Record
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibration: Sending Amp Calibration End Of Record ... ");
                    // End of record is sent from the bytes held in _clsComm.END_OF_RECORD; its
                    // reply goes to HandleWriteAmpCalibrationEndRecord.
                    _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                }

                // Communication error response processing
                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    // A control error at this point leaves the calibration value unconfirmed and
                    // the exchange stopped.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }

                // Memeory error response processing
                else if (bytData[1] == 0xAE)
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Write Amp Calibration End Of Record response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleWriteAmpCalibrationEndRecord(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record State ... ");

                // Start of record response processing
                if (bytData[0] == 0xAB)
                {
                    // On acceptance the password fields are updated first. The thread then sleeps
                    // for the CalibrationRestartDelay app setting, read as a whole number of
                    // milliseconds, before completion is reported. A missing setting makes
                    // ToString throw on null; the catch reports that after the password fields
                    // have already changed.
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was successful ... ");

                    //
                    // Save new password - clsErrorHandling will handle fact that the control password has changed
                    //
                    if (_strPassword != string.Empty) {
                        // Copies _strPassword into the current-password fields once the unit has
                        // accepted the record; an empty _strPassword switches password use off.
                        _blnUsePassword = true;
                        _strCurrentPassword = _strPassword;
                    }
                    else {
                        _blnUsePassword = false;
                        _strCurrentPassword = string.Empty;
                    }

                    //
                    // Give control a chance to reset itself
                    //
                    Thread.Sleep(int.Parse(System.Configuration.ConfigurationManager.AppSettings["CalibrationRestartDelay"].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture));


                    //
                    // Notify observer to display amp calibration panel again - any more amp values to adjust
                    //
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversWriteAmpCalibrationComplete));

                } // Communication error response processing


                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    // Nothing is retried. Observers must start a new calibration write to try
                    // again.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }


                // Memeory error response processing
                else if (bytData[1] == 0xAE)
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }

            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Write Settings Connect response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleWriteSettingsConnect(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytCmd = null;
          

            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Write Settings Connect State ... ");

                // Acceptance of the write-settings connect. This is the first reply that reaches
                // this handler, whether the connect came from WriteCalibrationSettings or from
                // Communications_InvalidSettings.
                if (bytData[0] == 0xAB)
                {
                    //
                    // Save State
                    //
                    _steState = STATE.STATE_ERASE_SETTINGS;

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    bytCmd = new byte[1];
                    // Erase command. Under STATE_ERASE_SETTINGS its reply goes to
                    // HandleEraseSettings, which may send it again.
                    bytCmd[0] = 0xC1;

                    //
                    // Send Request to erase settings
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Sending Erase Settings Command ... ");
                    // The erasing status is queued before the send, so it can appear while the
                    // unit is still answering.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErasingSettings"));
                    _clsComm.Send(bytCmd, 1, false);
                }

                // Communication error response processing
                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Communications error received ... ");
                    // Errors at this step happen before anything has been erased or written.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }

                // Memory error response processing
                else if (bytData[1] == 0xAE)
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Erase Settings response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleEraseSettings(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytCmd = null;

            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleEraseSettings: Erase Settings State ... ");

                // Erase the settings response processing
                if (bytData[0] == 0xC1)
                {

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    // A reply echoing 0xC1 makes the handler send 0xC1 again and stay in
                    // STATE_ERASE_SETTINGS. The erase therefore repeats for as long as the unit
                    // keeps echoing 0xC1, until it answers 0xA6 or an error.
                    bytCmd = new byte[1];
                    bytCmd[0] = 0xC1;

                    //
                    // Send Request to erase settings
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleEraseSettings: Sending Erase Settings Command Again ... ");
                    _clsComm.Send(bytCmd, 1, false);
                }

                // Settings incompatible response processing
                else if (bytData[0] == 0xA6)
                {
                    //
                    // Save State
                    //
                    _steState = STATE.STATE_WRITE_SETTINGS_RECONNECT;

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    //
                    // Notify observers that we are attempting to reconnect
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleEraseSettings: Reconnecting ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));

                    //
                    // Send Establish Connection Command
                    //
                    bytCmd = new byte[1];
                    // 0xA6 ends the erase loop. The state is now STATE_WRITE_SETTINGS_RECONNECT,
                    // and the connect byte is sent again; its reply goes to
                    // HandleWriteSettingsReconnect.
                    bytCmd[0] = 0xAA;

                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleEraseSettings: Sending Establishing Connection Command ... ");
                    // Second argument 2 here, against 5 on the first connect of the write.
                    _clsComm.Send(bytCmd, 2, false);
                }

                // Communication error response processing
                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleEraseSettings: Communications error received ... ");
                    // The erase branches check byte 0 for 0xC1, 0xA6 and 0xAC before byte 1 is
                    // tested for a memory error.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                // Memeory error response processing
                else if (bytData[1] == 0xAE)
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleEraseSettings: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles Write Settings Reconnect response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleWriteSettingsReconnect(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            byte[] bytCmd = null;

            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Write Settings Reconnect State ... ");

                // Write settings connect response processing
                if (bytData[0] == 0xAB)
                {
                    //
                    // Save State
                    //
                    _steState = STATE.STATE_UPLOAD_CURVE;

                    //
                    // Send current progress to display to user
                    //
                    int intTotalBytes = _intCurveIndex >= 0 ? ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase )_aryCurves[_intCurveIndex]).TotalCurveBytes : 0;
                    // The progress total is the loaded curve's TotalCurveBytes, or 0 when no curve
                    // was selected (a disabled curve type). HandleWriteSettingsUploadCurve then
                    // reports _intBytesUploaded against it.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayCurveProgress), intTotalBytes);

                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    bytCmd = new byte[1];
                    // Write-settings command. Each acknowledgement from now on, under
                    // STATE_UPLOAD_CURVE, pulls the next curve line.
                    bytCmd[0] = 0xA4;

                    //
                    // Send Request to write settings
                    //
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingSettings"));
                    objLogging.LogMessage(@"clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Sending Write Settings Command ... ");
                    // The first acknowledgement to this command already triggers the first curve
                    // line, or group 1 directly when there is no curve.
                    _clsComm.Send(bytCmd, 1, false);
                }

                // Communication error response processing
                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Communications error received ... ");
                    // An error at reconnect leaves the unit erased; no upload is attempted.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }

                // Memeory error response processing
                else if (bytData[1] == 0xAE)
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Memory Error Received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles upload curve response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleWriteSettingsUploadCurve(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            string strLine = string.Empty;
            byte[] bytCmd = null;
            int intIndex = 0;


            // check curve type acknowledgement
            if (bytData.Length == 1) {
                // A one-byte reply is widened to two bytes with 0xA9 appended. A lone 0xAB then
                // counts as the full 0xAB 0xA9 acknowledgement checked below, and a lone error
                // code still lands in its branch through byte 0. This step runs before the try
                // block.
                bytCmd = new byte[2];
                bytCmd[0] = bytData[0];
                bytCmd[1] = 0xA9;
                bytData = bytCmd;
                bytCmd = null;
            }

            try
            {

                // Unlike the connect handlers, errors here are identified by byte 0 alone (0xAC,
                // 0xFF, 0xAE, 0xA8), and a memory error can also arrive as 0xAB followed by 0xAE.
                // None of the error branches re-adds handlers, so the upload stops at the first
                // error.
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadCurve: Writing Curve Data ... ");

                // Communication error response processing
                if (bytData[0] == 0xAC)
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadCurve: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF) {  // Com Abort Error

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadCurve: Com abort received ... ");
                    // 0xFF is reported as a communications abort, with its own resource text.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE) // Memeory error response processing
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8) {  // Record Type error response processing

                    //
                    // Notify observer that there was a record type error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadCurve: Record type error received ... ");
                    // 0xA8 is reported as an invalid record type for the line just sent.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if (bytData[0] == 0xAB &&
                    bytData[1] == 0xA9)
                {

                    //
                    // Update current progress to display to user
                    //
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversUpdateProgress), _intBytesUploaded);

                    //
                    // Get the next line of data
                    //
                    strLine = _intCurveIndex >= 0 ? ((ESetIII.Classes.BaseClasses.clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).GetUploadCurveData(_intCurveCurrentIndex) : string.Empty;
                    // Progress was queued before the new line is counted, so observers see the
                    // bytes acknowledged so far. An empty string is taken as the end of the curve,
                    // and it is also what is used when _intCurveIndex is −1. The index advances in
                    // both cases.
                    _intCurveCurrentIndex++;

                    //
                    // If there are more curve data send it
                    //
                    if (strLine != string.Empty)
                    {

                        //
                        // Add event handlers
                        //
                        AddEventHandlers();

                        //
                        // Count intbytes
                        //
                        _intBytesUploaded = _intBytesUploaded + (strLine.Length / 2);


                        //
                        // Convert string to byte array
                        //
                        bytCmd = new byte[strLine.Length / 2];
                        // Each pair of hex digits becomes one byte: a line "0A10FF" gives three
                        // bytes 0x0A, 0x10 and 0xFF and adds 3 to _intBytesUploaded.
                        intIndex = 0;

                        for (int i = 0; i < strLine.Length; i = i + 2)
                        {
                            bytCmd[intIndex] = byte.Parse(strLine.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            intIndex++;
                        }

                        //
                        // Send the next line of curve data
                        //
                        objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadCurve: Sending next line of curve data... ");
                        // The next acknowledgement returns to this handler, because _steState is
                        // still STATE_UPLOAD_CURVE.
                        _clsComm.Send(bytCmd, 2, false);
                    }
                    else
                    {

                        // Called directly, not queued, so it finishes before the state changes.
                        // The same acknowledgement is then passed straight to the settings
                        // handler, so group 1 is sent without waiting for another reply.
                        NotifyObserversCloseProgress();

                        //
                        // Save State
                        //
                        _steState = STATE.STATE_UPLOAD_SETTINGS;

                        //
                        // Upload curve respons acknowledgement
                        //
                        HandleWriteSettingsUploadUploadSettings(bytData);
                    }

                }
                else if (bytData[0] == 0xAB &&
                    bytData[1] == 0xAE) // Memory error response processing
                {
                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    // This branch is reached only when byte 1 is 0xAE, since 0xAB with 0xA9 was
                    // handled above.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadCurve: Unknown response received ... ");
                    // Any other reply stops the upload with the unknown-response message.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles upload settings response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleWriteSettingsUploadUploadSettings(byte[] bytData)
        {

            clsLogging objLogging = clsLogging.Instance(ref _sfkState);
            string strLine = string.Empty;
            byte[] bytCmd = null;
            byte bytChecksum = 0;

            // firmware version
            double dblVer;

            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadUploadSettings: Writing Curve Data ... ");

                // Communication error response processing
                if (bytData[0] == 0xAC) {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadUploadSettings: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if (bytData[0] == 0xFF) {   // Com Abort Error  

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadUploadSettings: Com abort received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if (bytData[0] == 0xAE) { // Memeory error response processing

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if (bytData[0] == 0xA8) { // Record Type error response processing

                    //
                    // Notify observer that there was a record type error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadUploadSettings: Record type error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }

                // Error response processing
                else if (bytData[0] == 0xAB &&
                   bytData[1] == 0xA9) {
                    //
                    // Add event handlers
                    //
                    AddEventHandlers();

                    byte bytParsed;
                    // Same fallback as HandleReadSettings: an unreadable version counts as 0,
                    // which skips group 3.
                    if (!double.TryParse(_strFirmwareVersion, out dblVer)) {
                        dblVer = 0;
                    }

                    // Each acknowledgement sends one record and advances _ussState. GROUP_1 goes
                    // to GROUP_3 on firmware at or above OC_MIN_VERSION and to COMPLETE otherwise.
                    // GROUP_3 goes to COMPLETE, and COMPLETE sends end of record and moves
                    // _steState on. bytChecksum starts at zero on each call and only one case
                    // runs, so the sums never mix.
                    switch (_ussState) {

                        
                        case UPLOAD_SETTINGS_STATE.GROUP_1:
                            //
                            // Build the curve number bytes - Need to reconnect
                            // Reference - ESET-210
                            // Reference - ESET-582
                            bytCmd = new byte[16];
                            // Group 1 is 16 bytes: fixed header bytes 0–4, then the curve number,
                            // MinimumTrip, InrushMinimumTripMultiplier, InrushActiveTime and the
                            // curve ID, each followed by 0x34, then the checksum. The values were
                            // already reduced by one in WriteCalibrationSettings.
                            bytCmd[0] = 0x3A;
                            bytCmd[1] = 0x0A;
                            bytCmd[2] = 0x3F;
                            bytCmd[3] = 0xCE;
                            bytCmd[4] = 0x00;
                            bytCmd[5] = (byte)_clsUploadSettings.CurveNumber;

                            // Minimum Trip
                            bytCmd[6] = 0x34;
                            // byte.Parse accepts only 0–255. A converted value outside that range
                            // throws OverflowException, and the catch below ends the upload with
                            // nothing sent for this group.
                            bytCmd[7] = byte.Parse(_clsUploadSettings.MinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytCmd[8] = 0x34;
                            bytCmd[9] = byte.Parse(_clsUploadSettings.InrushMinimumTripMultiplier, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytCmd[10] = 0x34;
                            bytCmd[11] = byte.Parse(_clsUploadSettings.InrushActiveTime, NumberStyles.Number, CultureInfo.InvariantCulture);
                            bytCmd[12] = 0x34;

                            // Curve ID
                            bytCmd[13] = DetermineCurveID(_clsUploadSettings.CurveType);
                            // The separator after the curve ID is the last data byte; the checksum
                            // then covers bytes 1 to 14.
                            bytCmd[14] = 0x34;

                            // Calculate Checksum
                            for (int i = 1; i < bytCmd.Length - 1; i++)
                            {
                                bytChecksum += bytCmd[i];
                            }

                            
                            // calculate one's complement
                            bytChecksum = (byte)((~bytChecksum + 0x01) & 0xFF);

                            // Save checksum
                            bytCmd[bytCmd.Length - 1] = bytChecksum;

                            //
                            // Save next state depending on what firmware we are connected to
                            //
                            if (dblVer >= OC_MIN_VERSION) {
                                // Only firmware at or above OC_MIN_VERSION receives group 3 with
                                // the OC time delay; older units go straight to end of record.
                                _ussState = UPLOAD_SETTINGS_STATE.GROUP_3;
                            }
                            else {
                                _ussState = UPLOAD_SETTINGS_STATE.COMPLETE;
                            }

                            //
                            // Send Group 1 Command
                            //
                            objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadUploadSettings: Sending Group 1 Data ... ");
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingSettings"));
                            // The next acknowledgement comes back to this handler under
                            // STATE_UPLOAD_SETTINGS and sends the record chosen by the new
                            // _ussState.
                            _clsComm.Send(bytCmd, 2, false);
                            break;

                        // Builds a 12-byte record with divisor, scaler and a code chosen from the
                        // curve number, then moves on by the same firmware rule as group 1.
                        case UPLOAD_SETTINGS_STATE.GROUP_2:
                            //
                            //Build the divisor bytes
                            //
                            bytCmd = new byte[12];
                            bytCmd[0] = 0x3A;
                            bytCmd[1] = 0x06;
                            bytCmd[2] = 0x3F;
                            bytCmd[3] = 0xD8;
                            bytCmd[4] = 0x00;
                            // Divisor and scaler each fall back to 1 when their text does not
                            // parse as a byte, so "0.5" or "300" is sent as 1.
                            bytCmd[5] = byte.TryParse(_clsUploadSettings.Divisor, NumberStyles.Number, CultureInfo.InvariantCulture, out bytParsed) ? bytParsed : (byte)1;

                            bytCmd[6] = 0x34;
                            bytCmd[7] = byte.TryParse(_clsUploadSettings.Scaler, NumberStyles.Number, CultureInfo.InvariantCulture, out bytParsed) ? bytParsed : (byte)1;
                            bytCmd[8] = 0x34;

                            // Curve numbers 40–43 and 100 each select a code for byte 9. Any other
                            // number leaves byte 9 at zero.
                            switch (_clsUploadSettings.CurveNumber) {
                                case 42: //IT254 - Inverse Time IIT
                                    bytCmd[9] = 0x16;
                                    break;

                                case 41: //IT254 - Inverse Time IT
                                    bytCmd[9] = 0x11;
                                    break;

                                case 43: //IT254 - Inverse Time VIT
                                    bytCmd[9] = 0x12;
                                    break;

                                case 40:
                                case 100: // this curve is regarded as ITII (old)
                                    // Curve numbers 40 and 100 share one code.
                                    bytCmd[9] = 0x15;
                                    break;
                            }

                            bytCmd[10] = 0x34;

                            //
                            // Calculate Checksum
                            //
                            for (int i = 1; i < bytCmd.Length - 1; i++)
                            {
                                bytChecksum += bytCmd[i];
                            }

                            //
                            // calculate one's complement
                            //
                            bytChecksum = (byte)((~bytChecksum + 0x01) & 0xFF);

                            //
                            // Save checksum
                            //
                            bytCmd[bytCmd.Length - 1] = bytChecksum;

                            //
                            // Save next state
                            //
                            if (dblVer >= OC_MIN_VERSION) {
                                _ussState = UPLOAD_SETTINGS_STATE.GROUP_3;
                            }
                            else {
                                _ussState = UPLOAD_SETTINGS_STATE.COMPLETE;
                            }

                            //
                            // Send Write Scaler Value Command
                            //
                            objLogging.LogMessage(@"clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Sending Group 2 Data ... ");
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingSettings"));
                            // Sent with the same arguments as the other groups; its
                            // acknowledgement also returns here.
                            _clsComm.Send(bytCmd, 2, false);
                            break;

                        case UPLOAD_SETTINGS_STATE.GROUP_3:

                            //
                            // Build the curve number bytes - Need to reconnect
                            // Reference - ESET-210
                            // Reference - ESET-582
                            bytCmd = new byte[18];
                            // Group 3 is 18 bytes: header bytes 0–4, a zero GFI curve number, a
                            // zero byte, then the OC time delay and the GFI minimum trip, each as
                            // low byte then high byte. Every value byte is followed by 0x34, and
                            // the checksum comes last.
                            bytCmd[0] = 0x3A;
                            bytCmd[1] = 0x0C;
                            bytCmd[2] = 0x3F;
                            bytCmd[3] = 0xDE;
                            bytCmd[4] = 0x00;
                            // Written as zero whatever GFICurveNumber holds;
                            // WriteCalibrationSettings also sets that field to 0.
                            bytCmd[5] = (byte)0x00; // set byte 6 to zero for GFI Curve # - this is always 0 for single phase

                            // Operating Time Delay
                            bytCmd[6] = 0x34;
                            bytCmd[7] = (byte)0x00; //always zero
                            bytCmd[8] = 0x34;
                            // OCTimeDelay "300" splits into the low byte 300 & 0xFF = 44 (0x2C)
                            // and the high byte 300 >> 8 = 1, the same order HandleReadSettings
                            // reads back. short.Parse throws for values above 32767 or text that
                            // is not a whole number.
                            bytCmd[9] = (byte)(short.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture));               // low byte
                            bytCmd[10] = 0x34;
                            bytCmd[11] = (byte)(short.Parse(_clsUploadSettings.OCTimeDelay, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);        // high byte
                            bytCmd[12] = 0x34;

                            // gfi minimum trip
                            bytCmd[13] = (byte)(short.Parse(_clsUploadSettings.GFIMinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture));               // low byte
                            bytCmd[14] = 0x34;
                            // GFIMinimumTrip is not converted by WriteCalibrationSettings, so its
                            // text comes straight from the copied settings and must parse as a
                            // short.
                            bytCmd[15] = (byte)(short.Parse(_clsUploadSettings.GFIMinimumTrip, NumberStyles.Number, CultureInfo.InvariantCulture) >> 8);        // high byte
                            bytCmd[16] = 0x34;

                            // Calculate Checksum
                            for (int i = 1; i < bytCmd.Length - 1; i++)
                            {
                                bytChecksum += bytCmd[i];
                            }


                            // calculate one's complement
                            bytChecksum = (byte)((~bytChecksum + 0x01) & 0xFF);

                            // Save checksum
                            bytCmd[bytCmd.Length - 1] = bytChecksum;

                            //
                            // Save next state
                            //
                            _ussState = UPLOAD_SETTINGS_STATE.COMPLETE;

                            //
                            // Send Group 3 Command
                            //
                            objLogging.LogMessage(@"clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Sending Group 2 Data ... ");
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingSettings"));
                            // After this send _ussState is COMPLETE, so the next acknowledgement
                            // triggers end of record.
                            _clsComm.Send(bytCmd, 2, false);
                            break;

                        case UPLOAD_SETTINGS_STATE.COMPLETE:
                            //
                            // Save State
                            //
                            _steState = STATE.STATE_WRITE_SETTINGS_COMPLETE;
                            // COMPLETE resets _ussState to NONE and hands the final reply to
                            // HandleWriteSettingsComplete through STATE_WRITE_SETTINGS_COMPLETE.
                            _ussState = UPLOAD_SETTINGS_STATE.NONE;

                            //
                            // Send End Of Record Command
                            //
                            objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadUploadSettings: Sending End Of Record ... ");
                            ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:UploadingSettings"));
                            // End of record comes from _clsComm.END_OF_RECORD, as in the amp
                            // calibration write.
                            _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                            break;

                        default:
                            // With _ussState at NONE nothing is sent. The handlers added above
                            // stay subscribed until a later reply or error event removes them.
                            break;
                    }

                    
                }
                else if (bytData[0] == 0xAB &&
                    bytData[1] == 0xAE) // Memory error response processing
                {
                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    // Same 0xAB 0xAE memory-error form as in the curve upload.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsUploadUploadSettings: Unknown response received ... ");
                    // Any reply not matched above stops the upload with the unknown-response
                    // message.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Handles write settings complete response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void HandleWriteSettingsComplete(byte[] bytData)
        {


            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {

                // Final step of a settings write. 0xAB in byte 0 reports completion, and error
                // codes are checked in byte 0 as in the upload handlers. No handlers are re-added,
                // so the exchange ends here in every branch.
                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsComplete: Writing Curve Data ... ");

                // Start of record acknowledgement
                if (bytData[0] == 0xAB)
                {

                    //
                    // Notify observer to update screen
                    //
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversWriteSettingsComplete));
                }

                // Communication error response processing
                else if (bytData[0] == 0xAC)
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsComplete: Communications error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                // Communication error response processing
                else if (bytData[0] == (byte)0xFF) // Com Abort Error
                {

                    //
                    // Notify observer that there was a comm error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsComplete: Com abort received ... ");
                    // Abort is reported separately from a control error, with the same resource
                    // text as in the upload handlers.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }

                // Memory error response processing
                else if (bytData[0] == 0xAE)
                {

                    //
                    // Notify observer that there was a memory error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsComplete: Memory Error received ... ");
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }

                // Record Type error response processing
                else if (bytData[0] == 0xA8)
                {

                    //
                    // Notify observer that there was a record type error
                    //
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsComplete: Record type error received ... ");
                    // A record-type error at end of record is reported after the curve and
                    // settings records were already sent.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else
                {
                    objLogging.LogMessage(@"clsBRARIMEXSinglePhase - HandleWriteSettingsComplete: Unknown response received ... ");
                    // Any reply not matched above gets the unknown-response message.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Process response from clScommunications
        /// </summary>
        /// <param name="bytData">Data read from control</param>
        private void ProcessData(byte[] bytData)
        {

           
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);


            try
            {

                objLogging.LogMessage(@"clsBRARIMEXSinglePhase - ProcessData: Processing Data ... ");
                // A processing status is queued for each reply before dispatch. Work items are not
                // ordered, so observers may see it after the handler's own notifications.
                ThreadPool.QueueUserWorkItem(new WaitCallback(NotifyObservers), _clsResources.FindResourceString("Communications:ProcessingData"));

                // Dispatches by the state that the last request or handler stored. A handler that
                // sends a follow-up sets the next state first, so the following reply lands in the
                // next handler. STATE_WRITE_AMP_CALIBRATION_CONNECT is routed to
                // HandleWriteAmpCalibrationStartRecord. A state without a case here throws, and
                // the catch reports it.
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

                    case STATE.STATE_WRITE_AMP_CALIBRATION_CONNECT:
                        // The reply to the 0xC2 command sent by WriteAmpCalibration is handled
                        // here, and a 0xAB reply leads to sending the calibration record.
                        HandleWriteAmpCalibrationStartRecord(bytData);
                        break;

                    case STATE.STATE_WRITE_AMP_CALIBRATION:
                        HandleWriteAmpCalibration(bytData);
                        break;

                    case STATE.STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD:
                        HandleWriteAmpCalibrationEndRecord(bytData);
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

                    case STATE.STATE_UPLOAD_CURVE:
                        // Stays selected for every curve line. HandleWriteSettingsUploadCurve
                        // itself switches to STATE_UPLOAD_SETTINGS when the lines run out.
                        HandleWriteSettingsUploadCurve(bytData);
                        break;

                    case STATE.STATE_UPLOAD_SETTINGS:
                        HandleWriteSettingsUploadUploadSettings(bytData);
                        break;

                    case STATE.STATE_WRITE_SETTINGS_COMPLETE: 
                        HandleWriteSettingsComplete(bytData);
                        break;

                    default:
                        // Reached for any state not listed above. No handler runs, and the catch
                        // logs the invalid state.
                        throw (new Exception(@"clsBRARIMEXSinglePhase - ProcessData: Invalid State"));

                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Remove event handlers
        /// </summary>
        private void RemoveEventHandlers()
        {

  
            try
            {
                // Removes by freshly created delegates, which match the subscribed ones by target
                // and method. Removing a handler that is not subscribed does nothing, so calling
                // this again after an error or timeout event has no further effect.
                _clsComm.DataReceived -= new clsCommunications.dlgDataReceived(Communications_DataReceived);
                _clsComm.ErrorOccurred -= new clsCommunications.dlgErrorOccurred(Communications_ErrorOccurred);
                _clsComm.ErrorReceived -= new clsCommunications.dlgErrorReceived(Communications_ErrorReceived);
                _clsComm.TimeoutOccurred -= new clsCommunications.dlgTimeoutOccurred(Communications_TimeoutOccurred);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
 
        #endregion      

    }
}
