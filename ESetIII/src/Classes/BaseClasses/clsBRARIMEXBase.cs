/*
 * Provides the shared base for a controller model that talks to a device through a
 * clsCommunications object, keeps the curve list and default settings, and pushes status text,
 * errors and results to registered IView observers. Control-type detection and firmware upload
 * each send a command byte, attach handlers to the communications events and set _steState. Every
 * reply, error or timeout detaches those handlers, and ProcessData then picks the next step from
 * _steState; that step re-attaches the handlers before its own send. On the usual path an upload
 * runs connect, two erase commands, reconnect, one data line per acknowledgement, end of record
 * and the version records, in that order. Most view updates are queued on the thread pool, and
 * most methods catch their own exceptions and hand them to the event log and the error handler
 * instead of throwing.
 */
#region "Header Imports"

using ESetIII.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using VelriZa.ErrorHandling;
using VelriZa.State;

#endregion

namespace ESetIII.Classes.BaseClasses
{

    /// <summary>
    /// Abstract. Derived classes override the virtual read and write operations and may extend
    /// ResetState and SetCommunications, while control-type detection and the firmware upload
    /// exchange run entirely in this class.
    /// </summary>
    public abstract class clsBRARIMEXBase : IDisposable, ITSGModel
    {
        #region "Constants"

        public const Int32 PASSWORD_LENGTH = 8;
        public const Int32 MAX_AMPS = 12500;
        public const Int32 OVERLIMIT = 65535;
        protected const Int32 VERSION_103_DATA_SIZE = 38;

        #endregion

        #region "Enumerations"

        public enum CALIBRATIONS { NONE = 0, PHASE_A = 1, PHASE_B = 2, PHASE_C = 3, GFI_LOW = 4, GFI_HIGH = 5 }
        /// <summary>
        /// The numeric values equal the raw control-type bytes that SetControlType decodes; for
        /// example byte 0x1F is 31, which is PHASE_3_452_GRN_TIME. UNKNOWN (0xFF) is the value
        /// before detection. PHASE_1_V3 (40) is never assigned by SetControlType, and
        /// VerifyControlTypeSupport rejects it.
        /// </summary>
        public enum CONTROL_TYPES { PHASE_1 = 0, PHASE_3 = 9, PHASE_1_452 = 20, PHASE_3_452 = 21, PHASE_3_452_V2 = 22, PHASE_3_452_GRN_TIME = 31, PHASE_3_452_GRN_TIME_V2 = 32, PHASE_1_V3 = 40, PHASE_3_80_V3 = 41, PHASE_3_INTERNAL_V3 = 42, UNKNOWN = 0xFF }
        /// <summary>
        /// Coarse family reported to views by SetControlType and AutoDetectControlType. _typ holds
        /// one of these from construction, and the two V3 members switch the erase and
        /// write-firmware command bytes during an upload.
        /// </summary>
        public enum ControlTypes { NONE = 0, SINGLE_PHASE_MVI = 1, THREE_PHASE_MVI = 2, SINGLE_PHASE_V2 = 3, THREE_PHASE_V2 = 4, SINGLE_PHASE_V3 = 5, THREE_PHASE_V3 = 6, UNKNOWN = 7 }
        /// <summary>
        /// Set by AutoDetectControlType from the link's NoFirmware and InvalidSettings flags.
        /// ProcessData raises it to INVALID_SETTINGS when TrimMessage reports a periodic status
        /// byte in the detection reply, and it is exposed through UnitStatus.
        /// </summary>
        public enum UNIT_STATUS { NONE = 0, OK = 1, NO_FIRMWARE = 2, INVALID_SETTINGS = 3 }
        protected enum AMP_CALIBRATION_ADDRESSES { ADDRESS_NEW_PHASE_A = 0x0E, ADDRESS_NEW_PHASE_B = 0x0F, ADDRESS_NEW_PHASE_C = 0x10, ADDRESS_OLD_PHASE_A_MSB = 0x3E, ADDRESS_OLD_PHASE_A_LSB = 0xAC, ADDRESS_OLD_PHASE_B_MSB = 0x3E, ADDRESS_OLD_PHASE_B_LSB = 0xAE, ADDRESS_OLD_PHASE_C_MSB = 0x3E, ADDRESS_OLD_PHASE_C_LSB = 0xB0, ADDRESS_GFI_LOW = 0x11, ADDRESS_GFI_HIGH = 0x12 }
        /// <summary>
        /// In this class ProcessData has cases only for STATE_AUTO_DETECT_CONTROL and the
        /// STATE_UPLOAD_FIRMWARE_* steps. A reply that arrives in any other state produces only the
        /// processing-data status message and is otherwise dropped.
        /// </summary>
        protected enum STATE { STATE_NONE = 0, STATE_AUTO_DETECT_CONTROL = 1, STATE_ERASE_SETTINGS = 2, STATE_READ_AMPS = 3, STATE_READ_AMP_CALIBRATION = 4, STATE_READ_FIRMWARE = 5, STATE_READ_FAULT_DATA_CONNECT = 6, STATE_READ_FAULT_DATA = 7, STATE_RESET_FAULT_COUNTER_CONNECT = 8, STATE_RESET_FAULT_COUNTER_HANDSHAKE = 9, STATE_RESET_FAULT_COUNTER = 10, STATE_READ_PASSWORD_CONNECT = 11, STATE_READ_PASSWORD = 12, STATE_READ_SETTINGS = 13, STATE_UPLOAD_CURVE = 14, STATE_UPLOAD_FIRMWARE_CONNECT = 15, STATE_UPLOAD_FIRMWARE_ERASE_FIRMWARE = 16, STATE_UPLOAD_FIRMWARE_RECONNECT = 17, STATE_UPLOAD_FIRMWARE = 18, STATE_UPLOAD_FIRMWARE_END = 19, STATE_UPLOAD_FIRMWARE_WRITE_VERSION_1 = 20, STATE_UPLOAD_FIRMWARE_WRITE_VERSION_2 = 21, STATE_UPLOAD_FIRMWARE_WRITE_VERSION_END_OF_RECORD = 22, STATE_UPLOAD_FIRMWARE_WRITE_VERSION_END = 23, STATE_UPLOAD_GROUND_CURVE = 24, STATE_UPLOAD_SETTINGS = 25, STATE_WRITE_AMP_CALIBRATION_CONNECT = 26, STATE_WRITE_AMP_CALIBRATION_START_OF_RECORD = 27, STATE_WRITE_AMP_CALIBRATION = 28, STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD = 29, STATE_WRITE_PASSWORD_CONNECT = 30, STATE_WRITE_PASSWORD_START_OF_RECORD = 31, STATE_WRITE_PASSWORD = 32, STATE_WRITE_PASSWORD_END_OF_RECORD = 33, STATE_WRITE_SETTINGS = 34, STATE_WRITE_SETTINGS_CONNECT = 35, STATE_WRITE_SETTINGS_RECONNECT = 36, STATE_WRITE_SETTINGS_COMMAND = 37, STATE_WRITE_SETTINGS_COMPLETE = 38 }
        protected enum UPLOAD_SETTINGS_ADDRESSES { GROUP_1 = 0x96, GROUP_2 = 0x9F, GROUP_3 = 0xB1, GROUP_1_T1 = 0x3FCE, GROUP_2_T1 = 0x3FD8, GROUP_3_T1 = 0x3FDE }
        protected enum UPLOAD_SETTINGS_STATE { NONE = 0, GROUP_1 = 1, GROUP_2 = 2, GROUP_3 = 3, COMPLETE = 4 }

        #endregion

        #region "Class Level Declarations"

        /// <summary>
        /// Set at the end of Dispose(Boolean), so a second Dispose call does nothing.
        /// </summary>
        protected Boolean _blnDisposed = false;

        //Reference to the state of the application. Used for logging
        protected clsState _sfkState = null;

        //Holds a reference to the resources file for string values
        protected clsResources _clsResources = null;

        //Holds a reference to the views that are attached
        protected ArrayList _aryObservers = null;

        /// <summary>
        /// Raises the DataReceived, ErrorOccurred, ErrorReceived, TimeoutOccurred,
        /// NoFirmwareReceived and InvalidSettingsReceived events that drive every exchange. Its
        /// NoFirmware and InvalidSettings flags decide how a connection is opened.
        /// SetCommunications can replace it, and handlers attached to the previous object stay
        /// attached to that object.
        /// </summary>
        protected clsCommunications _clsComm = null;
        /// <summary>
        /// Control family fixed at construction. It selects the V3 erase byte (0xCC) and write byte
        /// (0xC6) during an upload, and it enables the empty-settings fallback in GetLegacyValues
        /// for the two MVI families.
        /// </summary>
        protected clsBRARIMEXBase.ControlTypes _typ = clsBRARIMEXBase.ControlTypes.NONE;
        /// <summary>
        /// Detailed type decoded by SetControlType from _bytControlType, or set directly through
        /// InternalControlType. It is left unchanged when the decoded byte has no mapping.
        /// </summary>
        protected clsBRARIMEXBase.CONTROL_TYPES _typInternalControlType = clsBRARIMEXBase.CONTROL_TYPES.UNKNOWN;
        /// <summary>
        /// Raw control-type byte from the detection reply. 0xFF is the starting value and is
        /// written again when the unit has no firmware; SetControlType sends 0xFF through its
        /// default case, which gives ControlTypes.UNKNOWN.
        /// </summary>
        protected byte _bytControlType = 0xFF;
        /// <summary>
        /// Filled from the detection reply as a decimal string such as "1.05", or set to "0" when
        /// the unit has no firmware. Read through the Firmware property.
        /// </summary>
        protected String _strFirmwareVersion = string.Empty;
        /// <summary>
        /// Searched by curve type in GetControlDefaultSettings. It is the caller's list as passed,
        /// not a copy, and Dispose clears it.
        /// </summary>
        protected ArrayList _aryDefaultSettings = null;
        /// <summary>
        /// Curve list shared by AddCurve, GetCurves, SetCurves, NewCurveNumber and the legacy-value
        /// methods. Every element is cast to clsBRARIMEXCurveBase when it is iterated, and Dispose
        /// disposes each curve.
        /// </summary>
        protected ArrayList _aryCurves = null;
        /// <summary>
        /// Current protocol step. ProcessData reads it to decide how each reply is handled, and
        /// each step handler sets the next value before it sends its command, so the following
        /// reply is routed to the next handler.
        /// </summary>
        protected clsBRARIMEXBase.STATE _steState = clsBRARIMEXBase.STATE.STATE_NONE;
        protected clsBRARIMEXBase.UPLOAD_SETTINGS_STATE _ussState = clsBRARIMEXBase.UPLOAD_SETTINGS_STATE.NONE;
        protected clsBRARIMEXBase.UNIT_STATUS _ustStatus = UNIT_STATUS.NONE;
        protected Boolean _blnUsePassword = false;
        protected Boolean _blnReverseFaultEnabled = false;
        protected clsBRARIMEXBase.CALIBRATIONS _phsAmpCalibrationPhase = clsBRARIMEXBase.CALIBRATIONS.PHASE_A;
        protected byte _bytAmpCalibrationValue = 0;
        /// <summary>
        /// Handed to views by NotifyObserversGetPasswordComplete in place of that method's
        /// argument.
        /// </summary>
        protected String _strCurrentPassword = string.Empty;
        protected String _strPassword = string.Empty;

        /// <summary>
        /// Firmware being uploaded, set by UploadFirmware. It supplies the converted data lines,
        /// the two version records, the file name, the total byte count and the target control
        /// type, and Dispose disposes it.
        /// </summary>
        protected clsFirmware _clsFirmware = null;
        /// <summary>
        /// Index of the next line requested from GetUploadData. It advances once for each
        /// acknowledged line, including the last request, which returns an empty string.
        /// </summary>
        protected Int32 _intFirmwareCurrentIndex = 0;
        /// <summary>
        /// Set by AbortFirmwareUpload and cleared by UploadFirmware. HandleWriteFirmware checks it
        /// on each reply, and while it is set NotifyObserversCloseProgress does not close the
        /// progress windows.
        /// </summary>
        protected Boolean _blnAbortUploadFirmware = false;
        /// <summary>
        /// Counts erase acknowledgements in the current upload; the second one moves the upload to
        /// the reconnect step.
        /// </summary>
        protected Int32 _intEraseCount = 0;
        /// <summary>
        /// Bytes already sent in the current upload, counted as half the length of each hex line.
        /// It is reported to views as the progress value.
        /// </summary>
        protected Int32 _intBytesUploaded = 0;

        /// <summary>
        /// Handed to views by NotifyObserversReadSettingsComplete; StoreUserSettings replaces it.
        /// </summary>
        protected clsSettings _clsSettings = null;
        protected clsSettings _clsUploadSettings = null;
        protected Int32 _intCurveIndex = 0;
        protected Int32 _intCurveCurrentIndex = 0;
        protected Int32 _intGroundCurveIndex = 0;
        protected Int32 _intGroundCurveCurrentIndex = 0;
        protected String _strCurveFilename = string.Empty;
        protected String _strGroundCurveFilename = string.Empty;

        #endregion

        #region "Constructors and Destructors"

        /// <summary>
        /// Stores the injected state, resources, communications object, control family, default
        /// settings and curves by reference, without copying the lists, and creates an empty
        /// observer list. No communications handlers are attached until an operation starts.
        /// </summary>
        public clsBRARIMEXBase(ref clsState sfkState, ref clsResources clsResource, ref clsCommunications clsComm, clsBRARIMEXBase.ControlTypes typ, ArrayList aryDefaultSettings, ArrayList aryCurves)
        {
            try
            {
                //Dependency Injection
                _sfkState = sfkState;
                _clsResources = clsResource;
                _clsComm = clsComm;
                _typ = typ;
                _aryDefaultSettings = aryDefaultSettings;
                _aryCurves = aryCurves;

                //Load the resource file
                _clsResources = clsResource;

                //Initialize the observers
                _aryObservers = new ArrayList();
            }
            catch (Exception ex)
            {
                // Errors are written to the event log and passed to the shared handler rather than
                // rethrown. This pattern repeats in most methods below, so callers see no
                // exception and receive the method's default or partly built result.
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        #endregion

        #region "Properties"

        public String Firmware { get { return _strFirmwareVersion; } }
        /// <summary>
        /// Writable, so callers can set the detailed type directly; SetControlType overwrites it
        /// again after detection.
        /// </summary>
        public clsBRARIMEXBase.CONTROL_TYPES InternalControlType { set { _typInternalControlType = value; } get { return _typInternalControlType; } }
        public UNIT_STATUS UnitStatus { get { return _ustStatus; } }

        #endregion 

        #region "Event Handlers"

        /// <summary>
        /// Handles the reply to the last command. It first detaches all four communications
        /// handlers so that this reply is processed only once, then ProcessData dispatches on
        /// _steState, and whichever step runs next re-attaches the handlers before it sends again.
        /// </summary>
        private void Communications_DataReceived(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - Communications_DataReceived: Data Received ... ");

                //Remove the event handlers
                RemoveEventHandlers();

                //Process the returned data
                ProcessData(bytData);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Ends the current exchange on a communications error. The handlers are detached and
        /// _steState is left as it is, so nothing further happens until a new operation attaches
        /// them again.
        /// </summary>
        private void Communications_ErrorOccurred(String strMessage)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - Communications_ErrorOccurred: Error Occurred ... ");

                //Remove the event handlers
                RemoveEventHandlers();

                //Update display
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                // The status text and the error are queued separately on the thread pool, so they
                // can reach the views in either order.
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), strMessage);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Handles the ErrorReceived event in the same way as Communications_ErrorOccurred:
        /// handlers are detached, the state is left as is, and both notices are queued.
        /// </summary>
        private void Communications_ErrorReceived(String strMessage)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - Communications_ErrorReceived: Error Received ... ");

                //Remove the event handlers
                RemoveEventHandlers();

                //Update display
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), strMessage);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// One-shot handler for InvalidSettingsReceived, subscribed by AutoDetectControlType and
        /// UploadFirmware when the link reports invalid settings. It unsubscribes itself, shows the
        /// connection status synchronously rather than through the thread pool, and sends the
        /// connection byte. The reply arrives through DataReceived, which the caller attached
        /// beforehand.
        /// </summary>
        private void Communications_InvalidSettings()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] msg = null;

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - Communications_InvalidSettings: Invalid Settings Received ... ");

                //Remove events
                _clsComm.InvalidSettingsReceived -= new clsCommunications.dlgInvalidSettings(Communications_InvalidSettings);

                //Reconnect to control
                msg = new Byte[1];
                // The single byte 0xAA opens every connection in this class. Here the second Send
                // argument is 2, while the no-firmware handler uses 1 and the direct sends use 5.
                msg[0] = 0xAA;

                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - Communications_InvalidSettings: Sending Establishing Connection Command ... ");

                //Update display
                NotifyObservers(_clsResources.FindResourceString("Communications:EstablishConnection"));

                //Send command
                _clsComm.Send(msg, 2, false);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// One-shot handler for NoFirmwareReceived, subscribed when an upload starts on a unit
        /// without firmware or after the second erase. It unsubscribes itself and sends 0xAA, and
        /// the reply reaches ProcessData while the state is STATE_UPLOAD_FIRMWARE_RECONNECT.
        /// </summary>
        private void Communications_NoFirmware()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] msg = null;

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - Communications_NoFirmware: No Firmware Received ... ");

                //Remove the events
                _clsComm.NoFirmwareReceived -= new clsCommunications.dlgNoFirmware(Communications_NoFirmware);

                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - Communications_NoFirmware: Sending Establishing Connection Command ... ");

                //Send connection command
                msg = new Byte[1];
                msg[0] = 0xAA;
                _clsComm.Send(msg, 1, false);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// A timeout ends the exchange the same way an error does. The two view updates are queued
        /// before the handlers are detached, and the state is not reset.
        /// </summary>
        private void Communications_TimeoutOccurred()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - Communications_TimeoutOccurred: Timeout Occurred ... ");

                //Update display
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:TimeoutOccurred"));
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:TimeoutOccurred"));

                //Remove the event handlers
                RemoveEventHandlers();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        #endregion

        #region "Methods"

        #region "Class"

        //Because this class implements IDispose, it can be called to remove from memory
        public void Dispose()
        {
            //Pass true in dispose method to	clean managed resources too and say GC to	skip finalize in	next	line.
            Dispose(true);
            // The object's resources have already been released by Dispose(true).
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once. It disposes the curves and the firmware, clears the lists, drops every
        /// reference and then sets _blnDisposed; the disposing flag is not consulted. Afterwards,
        /// methods that touch _aryObservers, _aryCurves or _clsComm meet null references, and their
        /// catch blocks report this.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (!_blnDisposed)
            {
                if (_aryCurves != null)
                {
                    foreach (clsBRARIMEXCurveBase curve in _aryCurves)
                    {
                        curve.Dispose();
                    }
                    // Clear empties the same ArrayList that the caller passed to the constructor,
                    // because only the reference was stored; the same holds for the
                    // default-settings list below.
                    _aryCurves.Clear();
                    _aryCurves = null;
                }
                _sfkState = null;
                _clsResources = null;
                if (_aryObservers != null) { _aryObservers.Clear(); }
                _aryObservers = null;
                _clsComm = null;
                if (_aryDefaultSettings != null) { _aryDefaultSettings.Clear(); }
                _aryDefaultSettings = null;
                if (_clsFirmware != null) { _clsFirmware.Dispose(); }
                _clsFirmware = null;

                _blnDisposed = true;
            }
        }

        #endregion

        #region "Public Routines"

        /// <summary>
        /// Only sets the flag. The upload stops at the next reply handled in STATE_UPLOAD_FIRMWARE,
        /// while replies in the erase, reconnect and version steps do not check the flag.
        /// </summary>
        public void AbortFirmwareUpload()
        {
            try
            {
                //Set the abort flag to true
                _blnAbortUploadFirmware = true;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Adds a curve or, when an existing entry is equal through clsBRARIMEXCurveBase.Equals,
        /// copies the new data into that existing object and returns CopyCurveData's result. In
        /// that case the passed object itself is not stored, so existing references to the entry
        /// keep their identity. Only the first equal entry is updated, and the method returns false
        /// when an exception is caught.
        /// </summary>
        public Boolean AddCurve(clsBRARIMEXCurveBase curve)
        {
            Boolean blnRetVal = false;
            Boolean blnFoundCurve = false;

            try
            {
                //Initialize the arraylist
                if (_aryCurves == null)
                {
                    _aryCurves = new ArrayList();
                    _aryCurves.Add(curve);
                    blnRetVal = true;
                }
                else
                {
                    //Loop through the array list
                    foreach (clsBRARIMEXCurveBase c in _aryCurves)
                    {
                        if (c.Equals(curve))
                        {
                            blnRetVal = c.CopyCurveData(curve);
                            blnFoundCurve = true;
                            break;
                        }
                    }
                    if (!blnFoundCurve)
                    {
                        _aryCurves.Add(curve);
                        blnRetVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return blnRetVal;
        }

        public void AddObserver(IView observer)
        {
            try
            {
                // ArrayList.Add does not check for duplicates, so an observer added twice receives
                // every notification twice.
                _aryObservers.Add(observer);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Returns the first default-settings entry whose CurveType matches, or null when none
        /// does. Unlike most methods here it has no catch block, so a null list or an element that
        /// is not clsControlSettings raises to the caller.
        /// </summary>
        public clsControlSettings GetControlDefaultSettings(clsBRARIMEXCurveBase.CurveTypes type)
        {
            clsControlSettings clsDefaultSettings = null;

            foreach (clsControlSettings cs in _aryDefaultSettings)
            {
                if (cs.CurveType == type)
                {
                    clsDefaultSettings = cs;
                    break;
                }
            }

            return clsDefaultSettings;
        }

        public clsBRARIMEXBase.ControlTypes GetControlType()
        {
            return _typ;
        }

        /// <summary>
        /// Builds a new list of the curves whose SettingType equals typ, in list order. The caller
        /// can change the returned list without touching _aryCurves, although the curve objects are
        /// shared. The result is empty when nothing matches, and it may be partial if an exception
        /// is caught part way through.
        /// </summary>
        public ArrayList GetCurves(clsControlSetting.SettingTypes typ)
        {
            ArrayList aryRetVal = new ArrayList();

            try
            {
                foreach (clsBRARIMEXCurveBase c in _aryCurves)
                {
                    if (c.SettingType == typ)
                    {
                        aryRetVal.Add(c);
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return aryRetVal;
        }

        /// <summary>
        /// Matches a curve by name, ignoring case through ToLower on both sides, and by curve type,
        /// and returns that curve's legacy values. If nothing matches a CUSTOM request on a single-
        /// or three-phase MVI control, a new empty clsSettings is returned; every other miss
        /// returns null.
        /// </summary>
        public clsSettings GetLegacyValues(String strCurveName, clsBRARIMEXCurveBase.CurveTypes typ)
        {
            clsSettings cls = null;

            try
            {
                foreach (clsBRARIMEXCurveBase curve in _aryCurves)
                {
                    if (curve.Name.ToLower() == strCurveName.ToLower() && curve.CurveType == typ)
                    {
                        cls = curve.GetLegacyValues();
                        break;
                    }
                }
                if (cls == null && typ == clsBRARIMEXCurveBase.CurveTypes.CUSTOM)
                {
                    if (_typ == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI || _typ == clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI)
                    {
                        cls = new clsSettings();
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return cls;
        }

        /// <summary>
        /// Create a new curve number by looping from 1 to 10000 and verifying that the number is not already in use.
        /// </summary>
        /// <returns>Return the new curve number</returns>
        public Int32 NewCurveNumber()
        {
            // Returns the smallest number from 1 upward that no curve uses, rescanning the whole
            // list for each candidate. For example, curve numbers 1, 2 and 4 mark 1 and 2 as taken
            // and give 3. An empty list gives 1, and if every number up to 10000 is taken the loop
            // ends at 10001.
            Int32 intRetVal = 1;
            Boolean blnExitLoop = false;

            try
            {
                //Loop for the next curve number
                intRetVal = 1;
                while (intRetVal <= 10000)
                {
                    //Check if number is already in use
                    foreach (clsBRARIMEXCurveBase curve in _aryCurves)
                    {
                        if (curve.Number == intRetVal)
                        {
                            blnExitLoop = true;
                            break;
                        }
                    }

                    //Exit the loop if required
                    if (blnExitLoop)
                    {
                        // A set blnExitLoop means the candidate is taken: it is cleared and the
                        // next number is tried. Otherwise the candidate is free and the while loop
                        // ends with it.
                        blnExitLoop = false;
                    }
                    else
                    {
                        break;
                    }
                    intRetVal++;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return intRetVal;
        }

        #endregion


        #region "NotifyObserver Methods"

        /// <summary>
        /// Called directly or as a WaitCallback on the thread pool, so the text arrives as an
        /// Object and is cast back to String. A null argument passes through as a null message, and
        /// a non-string argument throws InvalidCastException, which the error handler reports.
        /// </summary>
        public void NotifyObservers(Object objStateInfo)
        {
            try
            {
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    ((IView)_aryObservers[intIndex]).DisplayStatusMessage(((String)objStateInfo));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public void NotifyObserversCloseProgress()
        {
            try
            {
                // Does nothing while the abort flag is set. HandleWriteFirmware calls it
                // synchronously after the last firmware line.
                if (!_blnAbortUploadFirmware)
                {
                    //Loop through the observers
                    for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                    {
                        //Close the progress
                        ((IView)_aryObservers[intIndex]).CloseProgressWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// objStateInfo must be a boxed Int32. The window title comes from the resources, not from
        /// the argument.
        /// </summary>
        public void NotifyObserversDisplayCurveProgress(Object objStateInfo)
        {
            try
            {
                //Loop through the observers
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    //Display the progress
                    ((IView)_aryObservers[intIndex]).DisplayCurveProgressWindow(_clsResources.FindResourceString("Communications:UploadingCurve"), (Int32)objStateInfo);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Callers queue this on the thread pool, so error messages may reach views in a different
        /// order from the status messages queued next to them.
        /// </summary>
        public void NotifyObserversDisplayError(Object objStateInfo)
        {
            try
            {
                //Loop through the observers
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    //Display the error
                    ((IView)_aryObservers[intIndex]).DisplayError((String)objStateInfo);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public void NotifyObserversDisplayFirmware(Object objStateInfo)
        {
            try
            {
                //Loop through the observers
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    //Display the firmware version
                    ((IView)_aryObservers[intIndex]).DisplayFirmwareVersion(((String)objStateInfo));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }


        /// <summary>
        /// Ignores its argument and reads the file name and total size from _clsFirmware, so an
        /// upload must already have been started. It is queued once the data has been converted,
        /// just before the write-firmware command.
        /// </summary>
        public void NotifyObserversDisplayFirmwareProgress(Object objStateInfo)
        {
            try
            {
                //Loop through the observers
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    //Display the progress
                    ((IView)_aryObservers[intIndex]).DisplayFirmwareProgressWindow(_clsResources.FindResourceString("Communications:UploadingFirmwareFrom"), _clsFirmware.Filename, _clsFirmware.TotalBytes);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Queued when the reply in STATE_UPLOAD_FIRMWARE_WRITE_VERSION_END arrives; the argument
        /// is unused.
        /// </summary>
        public void NotifyObserversFirmwareUploadComplete(Object objStateInfo)
        {
            try
            {
                //Loop through the observers
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    //Update the display
                    ((IView)_aryObservers[intIndex]).FirmwareUploadComplete();
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Passes the field _strCurrentPassword to each view; the argument is ignored.
        /// </summary>
        public void NotifyObserversGetPasswordComplete(Object objStateInfo)
        {
            try
            {
                //Loop through the observers
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    //Pass on the current password
                    ((IView)_aryObservers[intIndex]).GetPasswordComplete(_strCurrentPassword);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public void NotifyObserversDisplayGroundCurveProgress(Object objStateInfo)
        {
            try
            {
                //Loop through the observers
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    //Display the progress
                    ((IView)_aryObservers[intIndex]).DisplayCurveProgressWindow(_clsResources.FindResourceString("Communications:UploadingGroundCurve"), (Int32)objStateInfo);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// The argument must be a clsAmpData. The fault-data and fault-grid notifications below use
        /// the same cast pattern with their own types, and a mismatch goes to the error handler.
        /// </summary>
        public void NotifyObserversReadAmpDataComplete(Object objStateInfo)
        {
            try
            {
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    ((IView)_aryObservers[intIndex]).ReceiveAmpData(((clsAmpData)objStateInfo));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }


        public void NotifyObserversReadFaultDataComplete(Object objStateInfo)
        {
            try
            {
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    ((IView)_aryObservers[intIndex]).DisplayFaultData(((clsFaultData)objStateInfo));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public void NotifyObserversReadFaultDataGridComplete(Object objStateInfo)
        {
            try
            {
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    ((IView)_aryObservers[intIndex]).DisplayFaultDataGrid(((clsFaultDataGrid)objStateInfo));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public void NotifyObserversResetFaultCounterComplete(Object objStateInfo)
        {
            try
            {
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    ((IView)_aryObservers[intIndex]).ResetFaultCounterComplete();
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Passes _clsSettings as it is at that moment, not the argument, so the settings must be
        /// stored before this runs.
        /// </summary>
        public void NotifyObserversReadSettingsComplete(Object objStateInfo)
        {
            try
            {
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    ((IView)_aryObservers[intIndex]).DisplayCalibrationSettings(_clsSettings);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public void NotifyObserversSetPasswordComplete(Object objStateInfo)
        {
            try
            {
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    ((IView)_aryObservers[intIndex]).SetPasswordComplete();
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// objStateInfo must be a boxed Int32. HandleWriteFirmware queues _intBytesUploaded, which
        /// is boxed at the moment of queueing, so later increments do not change the value shown.
        /// </summary>
        public void NotifyObserversUpdateProgress(Object objStateInfo)
        {
            try
            {
                //Loop through the observers
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    //Update the progress bar
                    ((IView)_aryObservers[intIndex]).UpdateProgress((Int32)objStateInfo);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public void NotifyObserversWriteAmpCalibrationComplete(Object objStateInfo)
        {
            try
            {
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    ((IView)_aryObservers[intIndex]).WriteAmpCalibrationComplete();
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public void NotifyObserversWriteSettingsComplete(Object objStateInfo)
        {
            try
            {
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    ((IView)_aryObservers[intIndex]).WriteSettingsComplete();
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }


        #endregion


        #region "Read and Write Controller Methods"

        /// <summary>
        /// Base stub that overrides replace with a real exchange. The base version throws and
        /// immediately catches its own exception, so the caller sees nothing and only the error
        /// handler reports Not Implemented. The other virtual read and write operations below
        /// follow the same pattern.
        /// </summary>
        public virtual void ReadAmps()
        {
            try
            {
                throw new Exception("BRARIMEXBase - ReadAmps: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public virtual void ReadAmpCalibration()
        {
            try
            {
                throw new Exception("BRARIMEXBase - ReadAmpCalibration: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public virtual void ReadCalibrationSettings()
        {
            try
            {
                throw new Exception("BRARIMEXBase - ReadCalibrationSettings: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public virtual void ReadFaultData()
        {
            try
            {
                throw new Exception("BRARIMEXBase - ReadFaultData: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public virtual void ReadFirmwareVersion()
        {
            try
            {
                throw new Exception("BRARIMEXBase - ReadFirmwareVersion: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public virtual void ReadPassword()
        {
            try
            {
                throw new Exception("BRARIMEXBase - ReadPassword: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public void RemoveObserver(IView observer)
        {
            try
            {
                //Remove the observer from the list
                _aryObservers.Remove(observer);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public virtual void ResetFaultCounter()
        {
            try
            {
                throw new Exception("BRARIMEXBase - ResetFaultCounter: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Same stub pattern; the base version returns null after reporting.
        /// </summary>
        public virtual clsSettings RetrieveUserSetting()
        {
            try
            {
                throw new Exception("BRARIMEXBase - RetrieveUserSetting: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
            return null;
        }


        /// <summary>
        /// Replaces the curves of one setting type, taken from the first element. The new curves
        /// come first, followed by the existing curves of other types in their old order. For
        /// example, existing types X, Y, X plus new curves X1 and X2 give X1, X2, Y. An empty
        /// argument leaves the list untouched, and curves of other types in the argument are added
        /// without removing any existing ones.
        /// </summary>
        public void SetCurves(ArrayList aryCurves)
        {
            clsControlSetting.SettingTypes typ;
            ArrayList aryRetVal = new ArrayList();

            try
            {
                if (aryCurves.Count > 0)
                {
                    //Grab first curve type
                    typ = ((clsBRARIMEXCurveBase)aryCurves[0]).SettingType;

                    //Load the new curves first
                    foreach (clsBRARIMEXCurveBase c in aryCurves)
                    {
                        aryRetVal.Add(c);
                    }

                    //Load the existing curves that are not to be replaced
                    foreach (clsBRARIMEXCurveBase c in _aryCurves)
                    {
                        if (c.SettingType != typ)
                        {
                            aryRetVal.Add(c);
                        }
                    }
                    // Clear empties the previous ArrayList object itself, so any other holder of
                    // that reference, such as the list passed to the constructor, also sees it
                    // empty.
                    _aryCurves.Clear();

                    //Create a new arraylist
                    _aryCurves = aryRetVal;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Considers only CUSTOM curves. The curve's name is lower-cased while strCurveName is
        /// compared as passed, so a match needs the caller to pass the name in lower case. Returns
        /// the curve's SetLegacyValues result, or false when nothing matches.
        /// </summary>
        public Boolean SetLegacyValues(clsSettings cls, String strCurveName)
        {
            Boolean blnRetVal = false;

            try
            {
                foreach (clsBRARIMEXCurveBase curve in _aryCurves)
                {
                    if (curve.Name.ToLower() == strCurveName && curve.CurveType == clsBRARIMEXCurveBase.CurveTypes.CUSTOM)
                    {
                        blnRetVal = curve.SetLegacyValues(cls);
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return blnRetVal;
        }

        public void SetReverseFault(Boolean blnEnabled)
        {
            try
            {
                _blnReverseFaultEnabled = blnEnabled;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public void StoreUserSettings(clsSettings cls)
        {
            // No copy and no catch: the passed object becomes the one that
            // NotifyObserversReadSettingsComplete shows to views.
            _clsSettings = cls;
        }

        /// <summary>
        /// This will remove unwanted bytes returned from a communications packet. Communications takes place on
        /// a 7 byte packet subtracting 2 bytes for the cks and 1 byte for the message type leaves 4 bytes out of
        /// which some of these bytes can have the value of a periodic status byte (0xA6 or 0xCB). This value will cause
        /// communications to assume the communication periodic status message leading to problems in the handshakes between
        /// communication events. This function will trim off any unnecessary bytes from the array
        /// </summary>
        /// <param name="msg"></param>
        public Boolean TrimMessage(ref Byte[] msg)
        {
            // Returns true when a periodic byte is found among the leading bytes, or after the
            // kept span when trimming happens. msg is replaced only when some bytes are trimmed
            // and a span of at most 5 bytes remains.
            List<Byte> aryPeriodicPackets = new List<Byte>() { 0xA6, 0xCB };
            // 0x00 is trimmed as padding, but unlike 0xA6 and 0xCB it never makes the result true.
            List<Byte> aryTrimmableBytes = new List<Byte>() { 0xA6, 0xCB, 0X00 };
            Int32 i = 0;
            Int32 j = 0;
            Boolean blnRetVal = false;

            //Find first non-trimmable byte
            for (i = 0; i < msg.Length; i++)
            {
                // i stops at the first byte that is not trimmable. Periodic bytes skipped on the
                // way set the result to true even if msg is later returned unchanged.
                if (aryTrimmableBytes.Contains(msg[i]))
                {
                    if (aryPeriodicPackets.Contains(msg[i]))
                    {
                        blnRetVal = true;
                    }
                }
                else
                {
                    break;
                }
            }

            //Handle no trimming below
            if (i == msg.Length) { return blnRetVal; }

            //Find last non-trimmable byte
            for (j = msg.Length; j >= 1; j--)
            {
                // A message made only of trimmable bytes has already been returned unchanged.
                // Counting down from the end, j stops one past the last non-trimmable byte, so
                // msg[i..j) is the meaningful core and j is greater than i.
                if (!aryTrimmableBytes.Contains(msg[j - 1]))
                {
                    break;
                }
            }

            //The message can only be 2 bytes of trimming arbitrarily pull in the end
            if (j - i == 3 || j - i == 4)
            {
                // A core of 3 or 4 bytes is widened to exactly 5 bytes from i, taking back
                // trailing padding; if fewer than 5 bytes remain after i, msg is left as is. For
                // example, i = 1 and j = 4 in a 7-byte message give j = 6.
                j = i + 5;
                if (j > msg.Length) { return blnRetVal; }
            }

            //If after all the trimming there are more than 5 bytes trimmed return not trimmed
            if (j - i > 5 || (i == 0 && j == msg.Length)) { return blnRetVal; }

            // Cores of 1, 2 or 5 bytes keep their own length. Longer cores, and messages with
            // nothing trimmed from either end, were returned unchanged just above. Worked example:
            // for {A6,01,02,03,00,00,CB}, i = 1 and A6 sets true, j = 4 widens to 6, the result is
            // {01,02,03,00,00}, and the dropped CB also sets true.
            Byte[] trimmedMsg = new Byte[j - i];
            Array.Copy(msg, i, trimmedMsg, 0, j - i);

            //Did trimming do away with the extra 0xA6 bytes?
            for (Int32 k = j; k < msg.Length; k++)
            {
                // Periodic bytes dropped after the kept span also make the result true, so the
                // caller learns that a status byte was mixed into the reply even though it is gone
                // from msg.
                if (aryPeriodicPackets.Contains(msg[k]))
                {
                    blnRetVal = true;
                }
            }

            // The ref parameter is pointed at a new array; the caller's original array is not
            // modified.
            msg = trimmedMsg;
            return blnRetVal;
        }

        /// <summary>
        /// Starts the upload state machine. It resets the line index, the abort flag, the byte
        /// count and the erase count, attaches the reply handlers, and opens the connection in one
        /// of three ways chosen by the link flags.
        /// </summary>
        public void UploadFirmware(clsFirmware cls)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] msg = null;

            try
            {
                _clsFirmware = cls;
                _intFirmwareCurrentIndex = 0;
                _blnAbortUploadFirmware = false;
                _intBytesUploaded = 0;
                _intEraseCount = 0;

                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - UploadFirmware: Uploading firmware ... ");

                //Update display
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:WaitingOnControl"));
                // Handlers are attached before any send, because the one-shot NoFirmware and
                // InvalidSettings handlers send 0xAA without attaching them. Their reply still
                // needs DataReceived in place.
                AddEventHandlers();

                msg = new Byte[1];
                msg[0] = 0xAA;

                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - UploadFirmware: Sending Establishing Connection Command ... ");

                //Update display
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));
                if (_clsComm.NoFirmware)
                {
                    // A unit with no firmware skips erasing. The machine waits in the reconnect
                    // step for NoFirmwareReceived, whose handler sends the connection byte.
                    _steState = STATE.STATE_UPLOAD_FIRMWARE_RECONNECT;
                    _clsComm.NoFirmwareReceived += Communications_NoFirmware;
                }
                else if (_clsComm.InvalidSettings)
                {
                    _steState = STATE.STATE_UPLOAD_FIRMWARE_CONNECT;
                    // With invalid settings nothing is sent yet; the connection byte goes out when
                    // InvalidSettingsReceived fires, and its reply starts the connect step.
                    _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                }
                else
                {
                    _steState = STATE.STATE_UPLOAD_FIRMWARE_CONNECT;
                    _clsComm.Send(msg, 5, false);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public virtual void WriteAmpCalibration(clsBRARIMEXBase.CALIBRATIONS phase, Byte bytValue)
        {

            try
            {
                throw new Exception("BRARIMEXBase - WriteAmpCalibration: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public virtual void WriteCalibrationSettings(clsSettings cls)
        {
            try
            {
                throw new Exception("BRARIMEXBase - WriteCalibrationSettings: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        public virtual void WritePassword(String strPassword)
        {
            try
            {
                throw new Exception("BRARIMEXBase - WritePassword: Not Implemented");
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        #endregion

        #region "Protected Routines"

        /// <summary>
        /// Each += adds one more subscription. Every callback detaches through RemoveEventHandlers
        /// before the next attach; two attaches in a row would make each reply processed twice.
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
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Starts control-type detection in one of three ways. With no firmware it decides at once:
        /// control type 0xFF, firmware "0" and status NO_FIRMWARE, and every view is told UNKNOWN
        /// synchronously without any exchange. With invalid settings it waits for
        /// InvalidSettingsReceived, whose handler sends 0xAA. Otherwise it sends 0xAA directly, and
        /// ProcessData decodes the reply under STATE_AUTO_DETECT_CONTROL.
        /// </summary>
        public void AutoDetectControlType()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] msg = null;

            try
            {
                if (_clsComm.NoFirmware == true)
                {
                    //Assume Legacy control
                    _bytControlType = 0xFF;
                    _strFirmwareVersion = "0";
                    _ustStatus = UNIT_STATUS.NO_FIRMWARE;

                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - AutoDetectControlType: Hardware does not have any Firmware. Notifying user ... ");
                    //Update Views
                    for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                    {
                        ((IView)_aryObservers[intIndex]).SetControlType(ControlTypes.UNKNOWN, UNIT_STATUS.NO_FIRMWARE);
                    }
                }
                else if (_clsComm.InvalidSettings == true)
                {
                    _steState = STATE.STATE_AUTO_DETECT_CONTROL;
                    _ustStatus = UNIT_STATUS.INVALID_SETTINGS;

                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - AutoDetectControlType: Auto Detecting Control Type ... ");

                    //Update display
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:AutoDetect"));
                    // Nothing is sent in this branch; the subscribed handler sends the connection
                    // byte when the link raises the event, and the attached DataReceived handler
                    // then receives the reply.
                    _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                    AddEventHandlers();
                }
                else
                {
                    _steState = STATE.STATE_AUTO_DETECT_CONTROL;
                    _ustStatus = UNIT_STATUS.OK;

                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - AutoDetectControlType: Auto Detecting Control Type ... ");

                    //Update display
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:AutoDetect"));
                    AddEventHandlers();

                    msg = new Byte[1];
                    msg[0] = 0xAA;

                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - AutoDetectControlType: Sending Establishing Connection Command ... ");

                    //Update display
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:EstablishConnection"));

                    //Send command
                    if (_clsComm.InvalidSettings)
                    {
                        // The flag is read again after the handlers are attached. If it has become
                        // set, the send waits for InvalidSettingsReceived instead of going out
                        // here.
                        _clsComm.InvalidSettingsReceived += Communications_InvalidSettings;
                    }
                    else
                    {
                        _clsComm.Send(msg, 5, false);
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Maps a curve type to its stored byte, and DetermineCurveType does the reverse. NONE and
        /// DISABLED both give 0x00, and 0x00 reads back as DISABLED, so NONE does not survive a
        /// round trip. An unlisted type is reported through the error handler, and 0x00 is
        /// returned.
        /// </summary>
        protected Byte DetermineCurveID(clsBRARIMEXCurveBase.CurveTypes typ)
        {
            Byte bytRetVal = 0;

            try
            {
                switch (typ)
                {
                    case clsBRARIMEXCurveBase.CurveTypes.NONE:
                    case clsBRARIMEXCurveBase.CurveTypes.DISABLED:
                        bytRetVal = 0x00;
                        break;
                    case clsBRARIMEXCurveBase.CurveTypes.FUSE:
                        bytRetVal = 0x3C;
                        break;
                    case clsBRARIMEXCurveBase.CurveTypes.RELAY:
                        bytRetVal = 0x1E;
                        break;
                    case clsBRARIMEXCurveBase.CurveTypes.CUSTOM:
                        bytRetVal = 0xFF;
                        break;
                    default:
                        throw new Exception("BRARIMEXBase - DetermineCurveID: Invalid curve type");
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return bytRetVal;
        }

        protected clsBRARIMEXCurveBase.CurveTypes DetermineCurveType(Byte bytType)
        {
            // NONE is the starting value and is returned when the byte is not listed, so from this
            // method NONE means an unrecognised byte.
            clsBRARIMEXCurveBase.CurveTypes typRetVal = clsBRARIMEXCurveBase.CurveTypes.NONE;

            try
            {
                switch (bytType)
                {
                    case 0x00:
                        typRetVal = clsBRARIMEXCurveBase.CurveTypes.DISABLED;
                        break;
                    case 0x3C:
                        typRetVal = clsBRARIMEXCurveBase.CurveTypes.FUSE;
                        break;
                    case 0x1E:
                        typRetVal = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                        break;
                    case 0xFF:
                        typRetVal = clsBRARIMEXCurveBase.CurveTypes.CUSTOM;
                        break;
                    default:
                        throw new Exception("BRARIMEXBase - DetermineCurveType: Invalid curve type");
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
            return typRetVal;
        }

        /// <summary>
        /// Runs on the reply to the connection byte, whose content is not checked. It moves to the
        /// erase step before sending, so the erase acknowledgement is routed to
        /// HandleUploadFirmwareErase. The two V3 families get erase byte 0xCC and all others get
        /// 0xC0.
        /// </summary>
        private void HandleUploadFirmwareConnect()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] msg = null;

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleUploadFirmwareConnect: Upload Firmware Connect State ... ");

                //Update state
                _steState = STATE.STATE_UPLOAD_FIRMWARE_ERASE_FIRMWARE;

                //Update display
                AddEventHandlers();
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:ErasingFirmware"));

                //Send erase command
                msg = new Byte[1];
                msg[0] = (_typ == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V3 || _typ == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 ? (Byte)0xCC : (Byte)0xC0);

                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleUploadFirmwareConnect: Sending Erase Firmware Command ... ");

                //Send command
                _clsComm.Send(msg, 1, false);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// On the usual path erase is sent twice. HandleUploadFirmwareConnect sends the first; the
        /// first acknowledgement (count 1) sends the second here while the state stays on the erase
        /// step; the second acknowledgement (count 2) moves on to reconnecting.
        /// </summary>
        private void HandleUploadFirmwareErase()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] msg = null;

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleUploadFirmwareErase: Upload Firmware Erase State ... ");

                //Increment erase count. After 2 erase attempts reconnect to the control
                _intEraseCount++;

                if (_intEraseCount < 2)
                {
                    //Update display
                    AddEventHandlers();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:ErasingFirmware"));

                    //Send erase command
                    msg = new Byte[1];
                    msg[0] = (_typ == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V3 || _typ == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 ? (Byte)0xCC : (Byte)0xC0);

                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleUploadFirmwareErase: Sending Erase Firmware Command ... ");

                    //Send command
                    _clsComm.Send(msg, 1, false);
                }
                else
                {
                    //Update display
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:WaitingOnControl"));

                    //Wait 1s for unit to erase firmware
                    Thread.Sleep(1000);

                    //Reconnect to control
                    clsLog.LogMessage("clsBRARIMEXBase - HandleUploadFirmwareErase: Reconnecting to hardware ... ");

                    // No command is sent here. The step waits for the link to raise
                    // NoFirmwareReceived, whose handler sends 0xAA, and that reply reaches
                    // HandleUploadFirmwareReconnect. The one-second sleep above blocks the thread
                    // running this handler.
                    _steState = STATE.STATE_UPLOAD_FIRMWARE_RECONNECT;
                    AddEventHandlers();
                    _clsComm.NoFirmwareReceived += Communications_NoFirmware;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Converts the firmware data once the unit has reconnected. On success it queues the
        /// progress window, moves to STATE_UPLOAD_FIRMWARE and sends the write-firmware command. If
        /// conversion fails, only an error is shown: the handlers stay detached and the state stays
        /// at reconnect, so the upload stops there.
        /// </summary>
        private void HandleUploadFirmwareReconnect()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] msg = null;

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleUploadFirmwareReconnect: Upload Firmware Reconnect State ... ");

                //Update display
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:ConvertingData"));

                //Convert data
                clsLog.LogMessage("clsBRARIMEXBase - HandleUploadFirmwareReconnect: Converting data ... ");
                if (_clsFirmware.ConvertData())
                {
                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleUploadFirmwareReconnect: Data converted. Uploading firmware ... ");

                    //Update display
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:UploadingFirmware"));
                    // Queued with no state object, since the progress method reads the file name
                    // and size from _clsFirmware itself.
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayFirmwareProgress));

                    //Update state
                    _steState = STATE.STATE_UPLOAD_FIRMWARE;

                    AddEventHandlers();
                    msg = new Byte[1];
                    // 0xC6 is chosen for the two V3 families, or for a unit without firmware that
                    // the link marks with NoFirmwareV3; every other case gets 0xA5.
                    if (_typ == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V3 || _typ == clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3 || (_clsComm.NoFirmware && _clsComm.NoFirmwareV3))
                    {
                        msg[0] = 0xC6;
                    }
                    else
                    {
                        msg[0] = 0xA5;
                    }

                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleUploadFirmwareReconnect: Sending Write Firmware Command ... ");

                    //Send command
                    _clsComm.Send(msg, 2, false);
                }
                else
                {
                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleUploadFirmwareReconnect: There was a problem converting data ... ");

                    //Uh oh
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ErrorConvertingData"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Sends one firmware line per acknowledgement, reading each reply by its first byte. 0xAB
        /// asks for the next line; 0xAC, 0xFF, 0xAE and 0xA8 map to the errors that the log lines
        /// name; anything else is an unknown response. Every error path leaves the handlers
        /// detached, which ends the upload.
        /// </summary>
        private void HandleWriteFirmware(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            String strData = string.Empty;
            Byte[] msg = null;
            Int32 intIndex = 0;

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmware: Upload Firmware Write Firmware State ... ");

                // The abort flag is checked before the reply is examined. When it is set, the
                // reply is dropped, the handlers are detached, the state returns to STATE_NONE and
                // an aborted message is shown.
                if (!_blnAbortUploadFirmware)
                {
                    //Check for error
                    if (bytData[0] == 0xAC)
                    {
                        //Log method call
                        clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmware: Communications error received ... ");

                        //Uh oh
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                    }
                    //Check for abort
                    else if (bytData[0] == 0xFF)
                    {
                        //Log method call
                        clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmware: Com abort received ... ");

                        //Uh oh
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                    }
                    //Check for error
                    else if (bytData[0] == 0xAE)
                    {
                        //Log method call
                        clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmware: Memory error received ... ");

                        //Uh oh
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                    }
                    //Check for record type error
                    else if (bytData[0] == 0xA8)
                    {
                        //Log method call
                        clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmware: Record type error received ... ");

                        //Uh oh
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                    }
                    //Check for received status
                    else if (bytData[0] == 0xAB)
                    {
                        //Update display
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversUpdateProgress), _intBytesUploaded);
                        // The progress value queued just above is the count before this line is
                        // added, so views see the bytes acknowledged so far. The index advances
                        // even when the returned line is empty.
                        strData = _clsFirmware.GetUploadData(_intFirmwareCurrentIndex);
                        _intFirmwareCurrentIndex++;
                        if (strData != string.Empty)
                        {
                            AddEventHandlers();
                            // Each pair of hex characters becomes one byte, so a line must have an
                            // even length; an odd length makes the last Substring throw, and the
                            // error handler stops the upload. For example, "10A0FF" gives {0x10,
                            // 0xA0, 0xFF} and adds 3 to _intBytesUploaded.
                            _intBytesUploaded = _intBytesUploaded + (strData.Length / 2);

                            msg = new Byte[strData.Length / 2];
                            intIndex = 0;
                            for (Int32 intPtr = 0; intPtr < strData.Length; intPtr += 2)
                            {
                                msg[intIndex] = Byte.Parse(strData.Substring(intPtr, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                                intIndex++;
                            }

                            //Log method call
                            clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmware: Sending next line of firmware... ");

                            //Send command
                            _clsComm.Send(msg, 2, false);
                        }
                        else
                        {
                            //Update display
                            NotifyObserversCloseProgress();

                            //Update state
                            _steState = STATE.STATE_UPLOAD_FIRMWARE_END;

                            // An empty line marks the end of the data. Progress is closed, the
                            // state moves to STATE_UPLOAD_FIRMWARE_END and the link's
                            // END_OF_RECORD message is sent; its reply leads to the version
                            // records.
                            AddEventHandlers();

                            //Log method call
                            clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmware: Sending Upload Firmware End Of Record ... ");

                            //Send final command
                            _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                        }
                    }
                    else
                    {
                        //Log method call
                        clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmware: Unknown response received ... ");

                        //Uh oh
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknownResponse"));
                    }
                }
                else
                {
                    //Remove events
                    RemoveEventHandlers();

                    //Reset state
                    ResetState();

                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmware: Firmware upload aborted by user ... ");

                    //Update display
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:FirmwareUploadAborted"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Any reply to END_OF_RECORD is accepted without checking its bytes. The state moves to
        /// STATE_UPLOAD_FIRMWARE_WRITE_VERSION_1, and 0xA3, logged as the write-version command, is
        /// sent.
        /// </summary>
        private void HandleWriteFirmwareEndRecord()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] msg = null;

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareEndRecord: Write firmware end of record State ... ");

                //Update state
                _steState = STATE.STATE_UPLOAD_FIRMWARE_WRITE_VERSION_1;

                //Update display
                AddEventHandlers();
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:WritingFirmwareVersion"));
                msg = new Byte[1];
                msg[0] = 0xA3;

                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareEndRecord: Sending Write Version Command ... ");

                //Send command
                _clsComm.Send(msg, 1, false);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Used for firmware whose ControlType is not PHASE_1 or PHASE_3. A reply starting with
        /// 0xAC stops the upload with an error; any other reply moves to the version-2 step and
        /// sends version record 1, converted from hex pairs in the same way as the data lines.
        /// </summary>
        private void HandleWriteFirmwareVersion1(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] msg = null;
            String strData = string.Empty;
            Int32 intIndex = 0;

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareVersion1: Write firmware version 1 State ... ");

                //Check for error
                if (bytData[0] == 0xAC)
                {
                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareVersion1: Communications error received ... ");

                    //Uh oh
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else
                {
                    //Update state
                    _steState = STATE.STATE_UPLOAD_FIRMWARE_WRITE_VERSION_2;

                    //Update display
                    AddEventHandlers();
                    strData = _clsFirmware.GetVersionData(1);
                    msg = new Byte[strData.Length / 2];
                    intIndex = 0;
                    for (Int32 intPtr = 0; intPtr < strData.Length; intPtr += 2)
                    {
                        msg[intIndex] = Byte.Parse(strData.Substring(intPtr, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                        intIndex++;
                    }

                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareVersion1: Sending Firmware Version 1 ... ");

                    //Send command
                    _clsComm.Send(msg, 2, false);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Sends version record 2 and moves to the end-of-record step without inspecting the reply.
        /// For PHASE_1 and PHASE_3 firmware it runs directly on the reply to 0xA3, so those
        /// controls receive only record 2.
        /// </summary>
        private void HandleWriteFirmwareVersion2()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] msg = null;
            string strData = string.Empty;
            Int32 intIndex = 0;

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareVersion2: Write firmware version 2 State ... ");

                //Update state
                _steState = STATE.STATE_UPLOAD_FIRMWARE_WRITE_VERSION_END_OF_RECORD;

                //Update display
                AddEventHandlers();
                strData = _clsFirmware.GetVersionData(2);
                msg = new Byte[strData.Length / 2];
                intIndex = 0;
                for (Int32 intPtr = 0; intPtr < strData.Length; intPtr += 2)
                {
                    msg[intIndex] = Byte.Parse(strData.Substring(intPtr, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                    intIndex++;
                }

                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareVersion2: Sending Firmware Version 2 ... ");

                //Send command
                _clsComm.Send(msg, 2, false);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Success needs 0xAB followed by 0xA9; the state then moves to the final step and
        /// END_OF_RECORD is sent, and its reply completes the upload. 0xAB 0xAE is a memory error,
        /// a leading 0xAC is a communications error, and anything else is unknown; each of these
        /// leaves the handlers detached. A one-byte reply starting with 0xAB throws at the second
        /// index and goes to the error handler.
        /// </summary>
        private void HandleWriteFirmwareVersionEndRecord(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareVersionEndRecord: Write firmware end of record State ... ");

                //Check for success
                if (bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    //Update state
                    _steState = STATE.STATE_UPLOAD_FIRMWARE_WRITE_VERSION_END;

                    //Update display
                    AddEventHandlers();

                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareVersionEndRecord: Sending Write Firmware Version End Of Record ... ");

                    //Send command
                    _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                }
                //Check for mem error
                else if (bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareVersionEndRecord: Memory error received ... ");

                    //Uh oh
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                //Check for communications error
                else if (bytData[0] == 0xAC)
                {
                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareVersionEndRecord: Communication error received ... ");

                    //Uh oh
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                //Unknown response
                else
                {
                    //Log method call
                    clsLog.LogMessage("clsBRARIMEXBase - HandleWriteFirmwareVersionEndRecord: Unknown response received ... ");

                    //Uh oh
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Central dispatcher for every reply, called after the handlers are detached; bytData must
        /// hold at least one byte. A first byte of 0xAC or 0xA2 is shown as an error or a timeout
        /// in any state, which ends the exchange because nothing re-attaches the handlers.
        /// Otherwise the step is chosen from _steState, and the handler it calls sets the next
        /// state and re-attaches before sending.
        /// </summary>
        private void ProcessData(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                //Log method call
                clsLog.LogMessage("clsBRARIMEXBase - ProcessData: Processing Data ... ");

                //Update display
                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:ProcessingData"));

                //Check for error flag
                if (bytData[0] == 0xAC)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:ErrorOccurred"));
                }
                else if (bytData[0] == 0xA2)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:TimeoutOccurred"));
                }
                else
                {
                    //Determine state
                    switch (_steState)
                    {
                        case STATE.STATE_AUTO_DETECT_CONTROL:
                            // TrimMessage strips padding and periodic bytes from the reply in
                            // place. If it found a periodic byte, the unit status becomes
                            // INVALID_SETTINGS.
                            if (TrimMessage(ref bytData))
                            {
                                _ustStatus = UNIT_STATUS.INVALID_SETTINGS;
                            }
                            if (bytData.Length > 3)
                            {
                                // Replies of four or more bytes carry the version in bytes 1 and 2
                                // and the control type in byte 3. For example, bytes 1 and 2 of 5
                                // and 1 give (1*100 + 5) / 100 = 1.05, stored as "1.05" in the
                                // current culture's format. Because of the float division, byte 1
                                // values of 100 or more carry into the whole part.
                                _strFirmwareVersion = ((bytData[2] * 100) + bytData[1]) / 100f + string.Empty;

                                //Log method call
                                clsLog.LogMessage("clsBRARIMEXBase - ProcessData: Setting the found control type to value: " + (bytData[3]).ToString());

                                //Update display
                                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:SettingControlType"));

                                // Formatting the byte as hex and parsing it back as hex gives the
                                // same byte value. Shorter replies take the control type from byte
                                // 1 instead.
                                _bytControlType = Byte.Parse(bytData[3].ToString("X"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                //Log method call
                                clsLog.LogMessage("clsBRARIMEXBase - ProcessData: Setting the found control type to value: " + (bytData[1]).ToString());

                                //Update display
                                ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObservers), _clsResources.FindResourceString("Communications:SettingControlType"));

                                _bytControlType = Byte.Parse(bytData[1].ToString("X"), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                            }
                            // SetControlType runs on the thread pool with no argument, and the
                            // state returns to STATE_NONE here without waiting for it.
                            ThreadPool.QueueUserWorkItem(new WaitCallback(this.SetControlType));
                            ResetState();
                            break;
                        case STATE.STATE_UPLOAD_FIRMWARE_CONNECT:
                            HandleUploadFirmwareConnect();
                            break;
                        case STATE.STATE_UPLOAD_FIRMWARE_ERASE_FIRMWARE:
                            HandleUploadFirmwareErase();
                            break;
                        case STATE.STATE_UPLOAD_FIRMWARE_RECONNECT:
                            HandleUploadFirmwareReconnect();
                            break;
                        case STATE.STATE_UPLOAD_FIRMWARE:
                            HandleWriteFirmware(bytData);
                            break;
                        case STATE.STATE_UPLOAD_FIRMWARE_END:
                            HandleWriteFirmwareEndRecord();
                            break;
                        case STATE.STATE_UPLOAD_FIRMWARE_WRITE_VERSION_1:
                            // PHASE_1 and PHASE_3 firmware skips version record 1, so this reply
                            // to 0xA3 goes straight to record 2.
                            if (_clsFirmware.ControlType == CONTROL_TYPES.PHASE_1 || _clsFirmware.ControlType == CONTROL_TYPES.PHASE_3)
                            {
                                HandleWriteFirmwareVersion2();
                            }
                            else
                            {
                                HandleWriteFirmwareVersion1(bytData);
                            }
                            break;
                        case STATE.STATE_UPLOAD_FIRMWARE_WRITE_VERSION_2:
                            HandleWriteFirmwareVersion2();
                            break;
                        case STATE.STATE_UPLOAD_FIRMWARE_WRITE_VERSION_END_OF_RECORD:
                            HandleWriteFirmwareVersionEndRecord(bytData);
                            break;
                        // The last reply only queues the completion notice. The state is not
                        // reset, and the handlers stay detached.
                        case STATE.STATE_UPLOAD_FIRMWARE_WRITE_VERSION_END:
                            //Log method call
                            clsLog.LogMessage("clsBRARIMEXBase - ProcessData: Firmware upload complete ... ");

                            //Update display
                            ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversFirmwareUploadComplete));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Each removal builds a new delegate of the event's type, which matches the subscribed one
        /// because delegates compare by target and method.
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
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Returns the machine to STATE_NONE, for which ProcessData has no case. It is virtual, so
        /// overrides can reset additional state.
        /// </summary>
        protected virtual void ResetState()
        {
            try
            {
                _steState = clsBRARIMEXBase.STATE.STATE_NONE;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Decodes _bytControlType into the family reported to views and into the detailed
        /// _typInternalControlType, then tells every view the family with status OK. For example,
        /// 0x1F gives THREE_PHASE_V2 and PHASE_3_452_GRN_TIME. 0x28 and any unlisted byte give
        /// UNKNOWN and leave _typInternalControlType as it was. The argument is unused; the
        /// signature matches WaitCallback for the thread-pool call in ProcessData.
        /// </summary>
        public void SetControlType(Object objStateInfo)
        {
            ControlTypes typFound = ControlTypes.NONE;

            try
            {
                clsLogging clsLog = clsLogging.Instance(ref _sfkState);

                switch (_bytControlType)
                {
                    case 0x00:
                        typFound = ControlTypes.SINGLE_PHASE_MVI;
                        _typInternalControlType = CONTROL_TYPES.PHASE_1;
                        break;
                    case 0x09:
                        typFound = ControlTypes.THREE_PHASE_MVI;
                        _typInternalControlType = CONTROL_TYPES.PHASE_3;
                        break;
                    case 0x14:
                        typFound = ControlTypes.SINGLE_PHASE_V2;
                        _typInternalControlType = CONTROL_TYPES.PHASE_1_452;
                        break;
                    case 0x15:
                    case 0x16:
                    case 0x1F:
                    case 0x20:
                        typFound = ControlTypes.THREE_PHASE_V2;
                        if (_bytControlType == 0x15)
                        {
                            _typInternalControlType = CONTROL_TYPES.PHASE_3_452;
                        }
                        else if (_bytControlType == 0x16)
                        {
                            _typInternalControlType = CONTROL_TYPES.PHASE_3_452_V2;
                        }
                        else if (_bytControlType == 0x1F)
                        {
                            _typInternalControlType = CONTROL_TYPES.PHASE_3_452_GRN_TIME;
                        }
                        else if (_bytControlType == 0x20)
                        {
                            _typInternalControlType = CONTROL_TYPES.PHASE_3_452_GRN_TIME_V2;
                        }
                        break;
                    case 0x28:
                        typFound = ControlTypes.UNKNOWN;
                        break;
                    case 0x29:
                    case 0x2A:
                        typFound = ControlTypes.THREE_PHASE_V3;
                        if (_bytControlType == 0x29)
                        {
                            _typInternalControlType = CONTROL_TYPES.PHASE_3_80_V3;
                        }
                        else if (_bytControlType == 0x2A)
                        {
                            _typInternalControlType = CONTROL_TYPES.PHASE_3_INTERNAL_V3;
                        }
                        break;
                    default:
                        typFound = ControlTypes.UNKNOWN;
                        break;
                }

                //Update display
                for (Int32 intIndex = 0; intIndex < _aryObservers.Count; intIndex++)
                {
                    ((IView)_aryObservers[intIndex]).SetControlType(typFound, clsBRARIMEXBase.UNIT_STATUS.OK);
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Swaps the communications object. Handlers already attached stay on the previous object,
        /// and the new one receives handlers only when the next operation attaches them.
        /// </summary>
        public virtual void SetCommunications(ref clsCommunications cls)
        {
            try
            {
                _clsComm = cls;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }
        }

        /// <summary>
        /// Returns true for nine of the eleven CONTROL_TYPES values. UNKNOWN shows a
        /// could-not-verify error, and PHASE_1_V3 or any unnamed value falls to the default branch
        /// with the not-compatible error; both cases return false.
        /// </summary>
        public Boolean VerifyControlTypeSupport(CONTROL_TYPES typ)
        {
            Boolean blnRetVal = false;
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                switch (typ)
                {
                    case CONTROL_TYPES.PHASE_1:
                    case CONTROL_TYPES.PHASE_3:
                    case CONTROL_TYPES.PHASE_1_452:
                    case CONTROL_TYPES.PHASE_3_452:
                    case CONTROL_TYPES.PHASE_3_452_V2:
                    case CONTROL_TYPES.PHASE_3_452_GRN_TIME:
                    case CONTROL_TYPES.PHASE_3_452_GRN_TIME_V2:
                    case CONTROL_TYPES.PHASE_3_80_V3:
                    case CONTROL_TYPES.PHASE_3_INTERNAL_V3:
                        blnRetVal = true;
                        break;
                    case CONTROL_TYPES.UNKNOWN:
                        //Log error
                        clsLog.LogMessage("clsBRARIMEXBase - VerifyControlTypeSupport: Compatibility could not verified with the selected file ... ");

                        //Display error
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:CompatabilityNotVerified"));
                        break;
                    default:
                        //Log error
                        clsLog.LogMessage("clsBRARIMEXBase - VerifyControlTypeSupport: The file you selected is not compatible with E-Set ... ");

                        //Display error
                        ThreadPool.QueueUserWorkItem(new WaitCallback(this.NotifyObserversDisplayError), _clsResources.FindResourceString("Communications:NotCompatable"));
                        break;
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
            }

            return blnRetVal;
        }

        #endregion

        #endregion

    }

}
