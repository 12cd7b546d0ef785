/*
 * Drives a three-phase control through a request/response exchange over the shared communications
 * object. Each public command sets _steState, subscribes the reply handlers and sends a command.
 * When a reply arrives, Communications_DataReceived unsubscribes and ProcessData routes the bytes
 * by _steState to one Handle method. That method either advances the state, re-subscribes and
 * sends the next request, or reports the outcome to observers on thread-pool work items. The
 * longest chain writes settings (connect, erase, reconnect, curve lines, three settings groups,
 * end of record); it reads curve indices, counters and _clsUploadSettings that
 * WriteCalibrationSettings fills first.
 */
#region --- NameSpaces ---

using System;
using System.Collections;
using VelriZa;
using ESetIII.Classes.BaseClasses;
using VelriZa.State;
using VelriZa.ErrorHandling;

#endregion

namespace ESetIII.Classes.Controls
{
    /// <summary>
    /// Three-phase variant of the base class. Every protocol step for this control lives here,
    /// while fields such as _steState, _clsComm, _clsResources and the curve list come from the
    /// base. A single state field decides how every reply is read, so starting a new command while
    /// a reply is still pending changes which handler that reply reaches.
    /// </summary>
    public sealed class clsBRARIMEXThreePhase : ESetIII.Classes.BaseClasses.clsBRARIMEXBase
    {
        #region --- Constructor(s) ---

        /// <summary>
        /// Adds nothing beyond the base constructor; the ref parameters are forwarded as ref and
        /// the two lists are passed on unchanged.
        /// </summary>
        public clsBRARIMEXThreePhase(ref clsState sfkState, ref clsResources clsResource, ref clsCommunications clsComm, ControlTypes typ,
            ArrayList aryDefaultSettings, ArrayList aryCurvesSettings)
            : base(ref sfkState, ref clsResource, ref clsComm, typ, aryDefaultSettings, aryCurvesSettings) {}

        #endregion

        #region --- Private Methods ---

        #region --- Events ---

        /// <summary>
        /// Entry point for every reply. Removing the handlers first means each subscription
        /// processes at most one reply. Any Handle method that expects another reply must call
        /// AddEventHandlers itself before sending, and a flow ends simply by not re-subscribing, so
        /// the object stops listening once a step reports success or failure.
        /// </summary>
        private void Communications_DataReceived(byte[] bytData)
        {
            // The logger is fetched before the try in this and the other handlers, so a failure
            // while getting it is not caught by the handler's own catch.
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - Communications_DataReceived: Data Received ... ");
                RemoveEventHandlers();
                ProcessData(bytData);
            }
            catch (Exception excError)
            {
                // Every method in this class ends with this pair: the exception is written to the
                // event log and then passed to the shared error handler, and nothing is rethrown
                // from here. A failure inside a reply handler therefore ends the exchange quietly
                // instead of propagating to the caller of the event.
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Stops listening and reports two things: a generic status text from the resources and, as
        /// the displayed error, the message the communications object passed in.
        /// </summary>
        private void Communications_ErrorOccurred(String strMessage)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - Communications_ErrorOccurred: Error Occurred ... ");
                RemoveEventHandlers();
                // Both notifications go through the thread pool rather than being called directly,
                // so observers run on pool threads, this handler returns at once, and the two
                // items may reach observers in either order.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                    strMessage);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Same handling as Communications_ErrorOccurred, including the same status resource; only
        /// the log text differs, so observers can tell the two events apart only by the message
        /// text they display.
        /// </summary>
        private void Communications_ErrorReceived(String strMessage)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - Communications_ErrorReceived: Error Received ... ");
                RemoveEventHandlers();
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:ErrorOccurred"));
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                    strMessage);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Used by WriteCalibrationSettings when the communications object already flags invalid
        /// settings: instead of sending the connect byte right away, that method waits for this
        /// event and lets this handler send it.
        /// </summary>
        private void Communications_InvalidSettings()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - Communications_InvalidSettings: Invalid Settings Received ... ");
                // Unsubscribes itself first so that a second invalid-settings event cannot send
                // the connect byte again. The reply handlers were already added by
                // WriteCalibrationSettings, and the state is already STATE_WRITE_SETTINGS_CONNECT,
                // so the reply to this send reaches HandleWriteSettingsConnect.
                _clsComm.InvalidSettingsReceived -= new clsCommunications.dlgInvalidSettings(Communications_InvalidSettings);
                bytData = new Byte[] {0xAA};
                clsLog.LogMessage("clsBRARIMEXThreePhase - Communications_InvalidSettings: Sending Establishing Connection Command ... ");
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytData, 2, false);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Raises and catches its own exception on every call, so a call only produces an event-log
        /// entry and the error-handler path; no command is sent and neither the state nor the
        /// subscriptions change.
        /// </summary>
        private void Communications_NoFirmware()
        {
            try
            {
                throw new Exception("clsBRARIMEXThreePhase - Communications_NoFirmware: Not Implemented");
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Same shape as the error handlers, but no device message exists here, so the timeout
        /// resource text serves both as the status and as the displayed error.
        /// </summary>
        private void Communications_TimeoutOccurred()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - Communications_TimeoutOccurred: Timeout Occurred ... ");
                RemoveEventHandlers();
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:TimeoutOccurred"));
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                    _clsResources.FindResourceString("Communications:TimeoutOccurred"));
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        #endregion

        #region --- Misc ---

        /// <summary>
        /// Subscribes the four reply handlers together so that any outcome (data, either error or a
        /// timeout) ends the wait by unsubscribing all four. Each call adds one more delegate per
        /// event; it must be balanced by RemoveEventHandlers, which each of those handlers runs on
        /// entry. Calling it twice before a reply would make the reply handler run twice.
        /// InvalidSettingsReceived is not part of this set and is managed separately.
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
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Builds the eight-byte amp calibration record from _phsAmpCalibrationPhase and
        /// _bytAmpCalibrationValue, both set by WriteAmpCalibration before this runs. The layout
        /// is: fixed first bytes, a two-byte field chosen by phase, a zero, the value, the byte
        /// 0x34, then a checksum.
        /// </summary>
        private Byte[] BuildAmpCalibrationMessage()
        {
            Byte[] bytData = null;
            Byte bytCRC = 0x00;

            try
            {
                bytData = new Byte[8];

                bytData[0] = (Byte)0x3A;
                // Byte 1 equals the number of bytes from index 5 up to but not including the
                // checksum, here 2. The same holds in every record this class builds (end of
                // record 8, Group 1 10, Group 2 6, Group 3 12), so changing a layout means
                // changing this count together with the array length.
                bytData[1] = (Byte)0x02;
                
                // Only byte 3 depends on the phase: A, B and C give 0xAC, 0xAE and 0xB0, each 2
                // above the previous.
                switch(_phsAmpCalibrationPhase)
                {
                    case CALIBRATIONS.PHASE_A:
                    {
                        bytData[2] = (Byte)0x3E;
                        bytData[3] = (Byte)0xAC;
                        break;
                    }
                    case CALIBRATIONS.PHASE_B:
                    {
                        bytData[2] = (Byte)0x3E;
                        bytData[3] = (Byte)0xAE;
                        break;
                    }
                    case CALIBRATIONS.PHASE_C:
                    {
                        bytData[2] = (Byte)0x3E;
                        bytData[3] = (Byte)0xB0;
                        break;
                    }
                    default:
                    {
                        // The throw is caught inside this method, so the caller gets the partly
                        // filled array back rather than an exception.
                        throw new Exception("clsBRARIMEXThreePhase - BuildAmpCalibrationMessage: Invalid Phase");
                    }
                }

                bytData[4] = (Byte)0x00;
                bytData[5] = (Byte)_bytAmpCalibrationValue;
                bytData[6] = (Byte)0x34;

                // Checksum over every byte except the first and the checksum slot itself. The loop
                // adds indices 1 to 6; Byte addition wraps at 256, and the negation below makes
                // those bytes plus the checksum sum to zero modulo 256. Example for phase A with
                // value 0x10: 0x02+0x3E+0xAC+0x00+0x10+0x34 = 0x130, kept as 0x30, and the
                // checksum becomes 0xD0, since 0x30+0xD0 = 0x100.
                for(int i=1; i<bytData.Length-1; i++)
                {
                    bytCRC += bytData[i];
                }
                // The ~ operator promotes the byte to int and gives a negative value. Adding 1 and
                // masking with 0xFF yields 256 minus the sum, or 0 when the sum is 0; for a sum of
                // 0x30 this is 0xD0.
                bytCRC = (Byte)((~bytCRC + 0x01) & 0xFF);
                bytData[7] = bytCRC;
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }

            return bytData;
        }

        /// <summary>
        /// Builds a fourteen-byte record carrying the password: fixed header bytes at indices 0 to
        /// 4, eight password bytes at indices 5 to 12, and a checksum at 13 computed the same way
        /// as in BuildAmpCalibrationMessage.
        /// </summary>
        private Byte[] BuildEndOfRecordMessage()
        {
            Byte[] bytData = null;
            Byte[] bytPassword = null;
            Byte bytCRC = 0x00;

            try
            {
                bytData = new Byte[14];
                bytData[0] = (Byte)0x3A;
                bytData[1] = (Byte)0x08;
                bytData[2] = (Byte)0x00;
                bytData[3] = (Byte)0xDB;
                bytData[4] = (Byte)0x00;

                // A non-empty password is written as ASCII from index 5, and ASCIIEncoding turns
                // characters outside ASCII into '?'. A password shorter than eight characters
                // leaves the remaining bytes zero. A nine-character one reaches the checksum slot,
                // which is overwritten below; a longer one makes BlockCopy throw, and the catch
                // logs it.
                if(_strPassword != String.Empty)
                {
                    bytPassword = new System.Text.ASCIIEncoding().GetBytes(_strPassword);
                    Buffer.BlockCopy(bytPassword, 0, bytData, 5, bytPassword.Length);
                }
                else
                {
                    // 13-5 = 8 iterations, filling indices 5 to 12 with 0xFF and stopping just
                    // before the checksum slot.
                    for(int i=0; i<(13-5); i++)
                    {
                        bytData[5 + i] = (Byte)0xFF;
                    }
                }

                // Same wrap-around sum and two's-complement negation as the amp calibration
                // record, here over indices 1 to 12.
                for(int x=1; x<bytData.Length-1; x++)
                {
                    bytCRC += bytData[x];
                }
                bytCRC = (Byte)((~bytCRC + 0x01) & 0xFF);
                bytData[13] = bytCRC;
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }

            return bytData;
        }

        /// <summary>
        /// Reply to the 0xB2 command sent by ReadAmps. Each value is two bytes, low byte first:
        /// bytes 0x34 then 0x12 give 0x12*256 + 0x34 = 4660. A reply shorter than six bytes throws
        /// on indexing and ends in the catch. The fourth value is passed as 0 and the reverse-fault
        /// flag comes from the base field.
        /// </summary>
        private void HandleReadAmps(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleReadAmps: Read Amps State ... ");

                clsAmpData ad = new clsAmpData(ref _sfkState, ControlTypes.THREE_PHASE_MVI, 
                    (ushort)((bytData[1] * 256) + bytData[0]), // Read From Memory
                    (ushort)((bytData[3] * 256) + bytData[2]), // Calculated
                    (ushort)((bytData[5] * 256) + bytData[4]), // Reverse Fault Value
                    0, _blnReverseFaultEnabled);

                // The result goes to observers on a thread-pool item. This handler does not
                // re-subscribe, so the exchange ends here with _steState still at STATE_READ_AMPS.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversReadAmpDataComplete), ad);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Reply to ReadAmpCalibration. Bytes 0 to 5 hold three little-endian 16-bit values decoded
        /// as in HandleReadAmps. They are followed by six single bytes at indices 6 to 11 passed on
        /// unchanged, so the reply must hold at least twelve bytes or the indexing throws.
        /// </summary>
        private void HandleReadAmpCalibration(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleReadAmpCalibration: Read Amp Calibration State ... ");

                clsAmpData ad = new clsAmpData(ref _sfkState, ControlTypes.THREE_PHASE_MVI, 
                                               (ushort)((bytData[1] * 256) + bytData[0]), 
                                               (ushort)((bytData[3] * 256) + bytData[2]),
                                               (ushort)((bytData[5] * 256) + bytData[4]),
                                               (ushort)0,
                                               (ushort)0, // Must be 0 when passing the reverse fault value
                                               _blnReverseFaultEnabled,
                                               bytData[6], bytData[7], bytData[8], bytData[9], bytData[10], bytData[11]);

                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversReadAmpDataComplete), ad);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Second step of ReadFaultData, where the reply to the connect byte decides whether to go
        /// on. A first byte of 0xAB continues with the fault-data request. 0xAC as the first byte,
        /// or 0xAE as the second, only shows an error, and anything else shows an unknown-command
        /// error. None of the error branches re-subscribe, so the exchange stops there.
        /// </summary>
        private void HandleReadFaultDataConnect(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleReadFaultDataConnect: Read Fault Data Connect State ... ");

                if(bytData[0] == 0xAB)
                {
                    // The state must change before the send so that the reply to 0xB7 is routed to
                    // HandleReadFaultData rather than back to this method.
                    _steState = STATE.STATE_READ_FAULT_DATA;
                    AddEventHandlers();
                    bytCommand = new Byte[] {0xB7};
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleReadFaultDataConnect: Sending Request for fault data ... ");
                    _clsComm.Send(bytCommand, 10, true);
                }
                else if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleReadFaultDataConnect: Communications error received ... ");
                    // A rejected connect ends the read. Only the error display is updated here;
                    // the status line is left as it was.
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleReadFaultDataConnect: Memory Error Received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    // Any reply matching none of the tests above is treated as a failed exchange
                    // and gets a generic status plus an unknown-command message.
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Final step of ReadFaultData. Four little-endian 16-bit values from bytes 0 to 7, plus
        /// the single byte at index 8, become one clsFaultData. Example: bytes 0x0A then 0x00 give
        /// 10 for the first value, and bytes 0x00 then 0x01 give 256. The sums are int here rather
        /// than ushort as in the amp handlers, but they range 0 to 65535 either way.
        /// </summary>
        private void HandleReadFaultData(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleReadFaultData: Read Fault Data State ... ");

                clsFaultData fd = new clsFaultData(ref _sfkState, ControlTypes.THREE_PHASE_MVI,
                    bytData[1] * 256 + bytData[0], bytData[3] * 256 + bytData[2], bytData[5] * 256 + bytData[4], bytData[7] * 256 + bytData[6], bytData[8],
                    _blnReverseFaultEnabled);

                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversReadFaultDataComplete), fd);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Reply to the connect byte sent by ReadFirmwareVersion. Byte 0 is ignored and bytes 2 and
        /// 1 form the version as (byte2*100 + byte1)/100. Example: 3 and 7 give 307/100 = 3.07,
        /// shown as "3.07"; 3 and 45 give "3.45". A byte 1 of 100 or more carries into the whole
        /// part, so 3 and 150 give "4.50". The "f2" format uses the current culture, so the
        /// separator may be a comma.
        /// </summary>
        private void HandleReadFirmware(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleReadFirmware: Read Firmware State ... ");
                _strFirmwareVersion = (((bytData[2]*100f) + bytData[1])/100f).ToString("f2");
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleReadFirmware: Firmware is: " + _strFirmwareVersion);
                // This is the only reply handler in this class that calls the base ResetState, and
                // it does so before any notification is queued.
                ResetState();
                // The resource text carries the placeholder FIRMWARE_VERSION, which is replaced by
                // the formatted version before the status goes to observers.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:FirmwareVersion").Replace("FIRMWARE_VERSION", _strFirmwareVersion));
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayFirmware), _strFirmwareVersion);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Mirrors HandleReadFaultDataConnect. On 0xAB it moves to STATE_RESET_FAULT_COUNTER and
        /// sends 0xCF, so the reply is read by HandleResetFaultCounter. The error branches only
        /// report and end the exchange.
        /// </summary>
        private void HandleResetFaultCounterConnect(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleResetFaultCounterConnect: Reset Fault Counter Connect State ... ");

                if(bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_RESET_FAULT_COUNTER;
                    AddEventHandlers();
                    bytCommand = new Byte[] {0xCF};
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleResetFaultCounterConnect: Sending Reset Fault Counter Command ... ");
                    _clsComm.Send(bytCommand, 1, false);
                }
                else if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleResetFaultCounterConnect: Communications error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleResetFaultCounterConnect: Memory Error Received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }
        
        /// <summary>
        /// Expects the control to echo 0xCF. On that echo the same byte is sent once more, but
        /// without AddEventHandlers, so no handler here reads whatever follows; observers are then
        /// told the reset is complete. 0xAC as the first byte, or 0xAE as the second, reports an
        /// error instead.
        /// </summary>
        private void HandleResetFaultCounter(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleResetFaultCounter: Reset Fault Counter State ... ");

                if(bytData[0] == 0xCF)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleResetFaultCounter: Reset Fault Counter was successful");
                    bytCommand = new Byte[] {0xCF};
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleResetFaultCounter: Sending Reset Fault Counter Command ... ");
                    _clsComm.Send(bytCommand, 1, false);
                    // This QueueUserWorkItem overload passes null as the state object to the
                    // callback.
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversResetFaultCounterComplete));
                }
                else if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleResetFaultCounter: Reset Fault Counter was not successful");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Replaces _clsSettings with values decoded from the settings reply; from then on
        /// RetrieveUserSetting returns these values instead of building defaults. Bytes 0, 6 and 8
        /// are not read. Bytes 1 to 5 come back in the same order that Group 1 of the upload sends
        /// its values: curve number, minimum trip, inrush multiplier, inrush time, then the curve
        /// byte.
        /// </summary>
        private void HandleReadSettings(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleReadSettings: Read Settings State ... ");

                _clsSettings = new clsSettings();

                _clsSettings.ControlType = ControlTypes.THREE_PHASE_MVI;

                _clsSettings.CurveNumber = bytData[1];

                if(_clsSettings.CurveNumber < 0)
                {
                    _clsSettings.CurveNumber = 0;
                }

                // Three fields are stored on the control one lower than shown, and the +1 here
                // undoes the -1 that WriteCalibrationSettings applies before upload. Example: a
                // minimum trip of 30 is uploaded as 29 and read back as 29+1, giving "30". The
                // same holds for the inrush multiplier and the inrush active time.
                _clsSettings.MinimumTrip = (bytData[2] + 1).ToString();

                _clsSettings.InrushMinimumTripMultiplier = (bytData[3] + 1).ToString();

                _clsSettings.InrushActiveTime = (bytData[4] + 1).ToString();

                // The byte at index 5 is the counterpart of the DetermineCurveID result that Group
                // 1 uploads; DetermineCurveType turns it back into a curve type.
                _clsSettings.CurveType = DetermineCurveType(bytData[5]);

                // The GFI values are read as one byte each from indices 7 and 9, while Group 3
                // uploads them as two bytes each.
                _clsSettings.GFIMinimumTrip = bytData[7].ToString();

                _clsSettings.GFITimeDelay = bytData[9].ToString();

                // Low byte first: bytes 0x2C then 0x01 give 44 + 256 = 300, stored as "300".
                _clsSettings.OCTimeDelay = (bytData[10] + (bytData[11] * 256)).ToString();

                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversReadSettingsComplete));
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Reply to the 0xC2 command from WriteAmpCalibration. On 0xAB the state moves to
        /// STATE_WRITE_AMP_CALIBRATION before the built record is sent, so its acknowledgement goes
        /// to HandleWriteAmpCalibration. This step has no separate test for a memory error; any
        /// reply other than 0xAB or 0xAC is reported as an unknown command.
        /// </summary>
        private void HandleWriteAmpCalibrationStartRecord(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record State ... ");

                if(bytData[0] == 0xAB)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibrationStartRecord: Write Amp Calibration Start Of Record was successful ... ");
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION;
                    AddEventHandlers();
                    // Uses the phase and value that WriteAmpCalibration stored in fields before it
                    // sent the first command.
                    bytCommand = BuildAmpCalibrationMessage();
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibrationStartRecord: Sending New Amp Calibration Value ... ");
                    _clsComm.Send(bytCommand, 2, false);
                }
                else if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibrationStartRecord: WriteAmp Calibration Start Of Record was not successful ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Accepts only the two-byte acknowledgement 0xAB then 0xA9. A one-byte reply of 0xAB
        /// throws when byte 1 is read and ends in the catch, because this handler does not pad
        /// short replies the way the curve upload does. On success the state moves to the
        /// end-of-record step and the END_OF_RECORD bytes held by the communications object are
        /// sent.
        /// </summary>
        private void HandleWriteAmpCalibration(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibration: Write Amp Calibration State ... ");

                if(bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibration: Write Amp Calibration Value was successful ... ");
                    _steState = STATE.STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD;
                    AddEventHandlers();
                    BuildEndOfRecordMessage();
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibration: Sending Amp Calibration End Of Record ... ");
                    _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                }
                else if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibration: Write Amp Calibration Value was not successful ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Final step of WriteAmpCalibration. On 0xAB, the password held in _strPassword becomes
        /// the current one: a non-empty value turns password use on, and an empty value turns it
        /// off and clears the current password.
        /// </summary>
        private void HandleWriteAmpCalibrationEndRecord(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record State ... ");

                if(bytData[0] == 0xAB)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was successful ... ");
                    if(_strPassword != String.Empty)
                    {
                        _blnUsePassword = true;
                        _strCurrentPassword = _strPassword;
                    }
                    else
                    {
                        _blnUsePassword = false;
                        _strCurrentPassword = String.Empty;
                    }

                    // Thread.Sleep takes milliseconds from the CalibrationRestartDelay app
                    // setting, parsed with the invariant culture and NumberStyles.Number, so
                    // "1,500" reads as 1500. The wait blocks the thread that delivered the reply,
                    // and completion is reported only after it ends. An absent setting makes
                    // ToString throw, which lands in the catch, so completion is not reported.
                    System.Threading.Thread.Sleep(Int32.Parse(System.Configuration.ConfigurationManager.AppSettings["CalibrationRestartDelay"].ToString(),
                        System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(NotifyObserversWriteAmpCalibrationComplete));
                }
                else if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteAmpCalibrationEndRecord: Write Amp Calibration End Of Record was not successful ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// First reply in the write-settings chain. On 0xAB the state moves to
        /// STATE_ERASE_SETTINGS, observers are told settings are being erased, and 0xC1 is sent so
        /// that the reply reaches HandleEraseSettings.
        /// </summary>
        private void HandleWriteSettingsConnect(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                clsLog.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Write Settings Connect State ... ");

                if(bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_ERASE_SETTINGS;
                    AddEventHandlers();
                    bytCommand = new Byte[] {0xC1};
                    clsLog.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Sending Erase Settings Command ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErasingSettings"));
                    _clsComm.Send(bytCommand, 1, false);
                }
                else if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Communications error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsConnect: Memory Error Received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Repeats the erase command until the control moves on. Each echoed 0xC1 sends 0xC1 again
        /// and stays in STATE_ERASE_SETTINGS, with no limit on repeats in this method. A reply of
        /// 0xA6 ends the loop and starts a second connect by moving to
        /// STATE_WRITE_SETTINGS_RECONNECT and sending 0xAA.
        /// </summary>
        private void HandleEraseSettings(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleEraseSettings: Erase Settings State ... ");

                // Handlers are re-added before the repeat send; because the state is unchanged,
                // the next echo is processed by this method again.
                if(bytData[0] == 0xC1)
                {
                    AddEventHandlers();
                    bytCommand = new Byte[] {0xC1};
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleEraseSettings: Sending Erase Settings Command Again ... ");
                    _clsComm.Send(bytCommand, 1, false);
                }
                else if(bytData[0] == 0xA6)
                {
                    _steState = STATE.STATE_WRITE_SETTINGS_RECONNECT;
                    AddEventHandlers();
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleEraseSettings: Reconnecting ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:EstablishConnection"));
                    bytCommand = new Byte[] {0xAA};
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleEraseSettings: Sending Establishing Connection Command ... ");
                    _clsComm.Send(bytCommand, 2, false);
                }
                else if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleEraseSettings: Communications error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleEraseSettings: Memory Error Received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// On 0xAB the curve upload begins. The state becomes STATE_UPLOAD_CURVE, the progress
        /// display gets its maximum, and 0xA4 is sent. Its acknowledgement makes
        /// HandleWriteSettingsUploadCurve send the first curve line, because
        /// WriteCalibrationSettings reset _intCurveCurrentIndex to 0.
        /// </summary>
        private void HandleWriteSettingsReconnect(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                clsLog.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Write Settings Reconnect State ... ");

                if(bytData[0] == 0xAB)
                {
                    _steState = STATE.STATE_UPLOAD_CURVE;
                    // The total curve size is read before the upload starts, so the progress
                    // display has its maximum. With no curve loaded the maximum is zero.
                    int intBytes = _intCurveIndex >= 0 ? ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).TotalCurveBytes : 0;
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayCurveProgress),
                        intBytes);
                    AddEventHandlers();
                    bytCommand = new Byte[] {0xA4};
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:UploadingSettings"));
                    clsLog.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Sending Write Settings Command ... ");
                    _clsComm.Send(bytCommand, 1, false);
                }
                else if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Communications error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXSinlgePhase452 - HandleWriteSettingsReconnect: Memory Error Received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknowCommand"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Sends the over-current curve one line per acknowledgement. Each 0xAB/0xA9 reply reports
        /// progress, fetches line _intCurveCurrentIndex from the selected curve, converts its hex
        /// text to bytes and sends it after re-subscribing. When no line is left, the progress
        /// display is closed and the same reply is handed to the settings upload, so Group 1 goes
        /// out without waiting for another reply.
        /// </summary>
        private void HandleWriteSettingsUploadCurve(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            String strHexValue = String.Empty;
            Byte[] bytCommand = null;
            int i=0;

            // A one-byte reply is padded with 0xA9 so the tests below can always index byte 1; a
            // lone 0xAB therefore counts as a full acknowledgement. Example: {0xAB} becomes {0xAB,
            // 0xA9}. An empty array is not padded and throws inside the try below. A null array
            // fails at the Length check, before this method's try, and is caught in ProcessData.
            if(bytData.Length == 1)
            {
                bytCommand = new Byte[2];
                bytCommand[0] = bytData[0];
                bytCommand[1] = (Byte)0xA9;
                bytData = bytCommand;
                bytCommand = null;
            }

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadCurve: Writing Curve Data ... ");

                // The error codes in byte 0 are tested before the acknowledgement. A memory error
                // that arrives as the second byte after 0xAB has its own test further down.
                if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadCurve: Communications error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[0] == 0xFF)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadCurve: Com abort received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if(bytData[0] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if(bytData[0] == 0xA8)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadCurve: Record type error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if(bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    // Progress is queued with the count from before this line is added, so the
                    // display trails by one line. The last report, made on the reply to the final
                    // line, carries the full total just before the display closes.
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversUpdateProgress), _intBytesUploaded);
                    // With no curve selected (_intCurveIndex is -1) the text is empty, so the
                    // upload goes straight to the settings groups. The line index advances even
                    // when the result is empty.
                    strHexValue = _intCurveIndex >= 0 ? ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).GetUploadCurveData(_intCurveCurrentIndex) : String.Empty;
                    _intCurveCurrentIndex++;

                    if(strHexValue != String.Empty)
                    {
                        AddEventHandlers();
                        // Each pair of hex digits is one byte, so the byte count is half the text
                        // length. A line of odd length makes the last Substring run past the end
                        // and throw, which the catch logs after the counter has already grown.
                        _intBytesUploaded += (strHexValue.Length / 2);
                        bytCommand = new Byte[strHexValue.Length / 2];
                        i = 0;
                        // Example: "3A0204" becomes {0x3A, 0x02, 0x04}, each pair parsed as
                        // hexadecimal with the invariant culture.
                        for(int x=0; x<strHexValue.Length; x+=2)
                        {
                            bytCommand[i] = Byte.Parse(strHexValue.Substring(x, 2), System.Globalization.NumberStyles.HexNumber,
                                System.Globalization.CultureInfo.InvariantCulture);

                            i++;
                        }

                        clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadCurve: Sending next line of curve data... ");
                        _clsComm.Send(bytCommand, 2, false);
                    }
                    else
                    {
                        // The progress display is closed by a direct call rather than through the
                        // thread pool, so it runs before the Group 1 status below is queued.
                        NotifyObserversCloseProgress();
                        // The state changes before the direct call so that the acknowledgement of
                        // Group 1 is routed to HandleWriteSettingsUploadUploadSettings. The reply
                        // passed along already holds 0xAB/0xA9, so it passes that method's
                        // acknowledgement test.
                        _steState = STATE.STATE_UPLOAD_SETTINGS;
                        HandleWriteSettingsUploadUploadSettings(bytData);
                    }
                }
                else if(bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadCurve: Memory Error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    // A reply matching none of the tests stops the upload with an unknown-response
                    // error and no re-subscription.
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadCurve: Unknown response received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Sends the settings as three records, one per acknowledgement, and then the end-of-record
        /// bytes. _ussState, set to GROUP_1 by WriteCalibrationSettings, picks the record and
        /// advances from GROUP_1 to GROUP_2, GROUP_3, COMPLETE and then NONE; with NONE an
        /// acknowledgement matches no case and only re-subscribes. The values come from
        /// _clsUploadSettings after WriteCalibrationSettings rescaled them.
        /// </summary>
        private void HandleWriteSettingsUploadUploadSettings(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;
            Byte bytCRC = 0x00;

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Writing Curve Data ... ");
                if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Communications error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[0] == 0xFF)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Com abort received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if(bytData[0] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if(bytData[0] == 0xA8)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Record type error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else if(bytData[0] == 0xAB && bytData[1] == 0xA9)
                {
                    // Handlers are added before the switch, so the COMPLETE case also listens for
                    // the reply to END_OF_RECORD, and the state change in that case routes that
                    // reply to HandleWriteSettingsComplete.
                    AddEventHandlers();

                    switch(_ussState)
                    {
                        case UPLOAD_SETTINGS_STATE.GROUP_1:
                        {
                            // Sixteen bytes: a header, then five values each followed by 0x34,
                            // then the checksum. Byte 1 is 10, the count of bytes between index 5
                            // and the checksum.
                            bytCommand = new Byte[16];
                            bytCommand[0] = (Byte)0x3A;
                            bytCommand[1] = (Byte)0x0A;
                            bytCommand[2] = (Byte)0x3F;
                            bytCommand[3] = (Byte)0xCE;
                            bytCommand[4] = (Byte)0x00;
                            bytCommand[5] = (Byte)_clsUploadSettings.CurveNumber;
                            bytCommand[6] = (Byte)0x34; //For Amp Data 52
                            // MinimumTrip was already lowered by 1 in WriteCalibrationSettings, so
                            // this byte is one below the user value. Byte.Parse throws for text
                            // outside 0 to 255, for example "-1" from a minimum trip of 0; the
                            // catch then logs it and nothing is sent.
                            bytCommand[7] = Byte.Parse(_clsUploadSettings.MinimumTrip, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture);
                            bytCommand[8] = (Byte)0x34; //For Amp Data 52
                            bytCommand[9] = Byte.Parse(_clsUploadSettings.InrushMinimumTripMultiplier, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture);
                            bytCommand[10] = (Byte)0x34;
                            bytCommand[11] = Byte.Parse(_clsUploadSettings.InrushActiveTime, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture);
                                bytCommand[12] = (Byte)0x34;
                            bytCommand[13] = (Byte)DetermineCurveID(_clsUploadSettings.CurveType);
                            bytCommand[14] = (Byte)0x34;

                            // Same wrap-around sum and negation as the other records. bytCRC
                            // starts at 0 on every call, because only one case runs per call.
                            for(int x=1; x<bytCommand.Length-1; x++)
                            {
                                bytCRC += bytCommand[x];
                            }

                            bytCRC = (Byte)((~bytCRC + 0x01) & 0xFF);
                            bytCommand[bytCommand.Length - 1] = bytCRC;
                            _ussState = UPLOAD_SETTINGS_STATE.GROUP_2;
                            clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Sending Group 1 Data ... ");
                            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                                _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytCommand, 2, false);
                            break;
                        }
                        case UPLOAD_SETTINGS_STATE.GROUP_2:
                        {
                            // Twelve bytes carrying three values: divisor, scaler and a byte
                            // chosen from the curve number. Divisor and scaler fall back to 1 when
                            // their text is not a number from 0 to 255, unlike Group 1, whose
                            // parses throw. bytTemp is shared by both TryParse calls, and each
                            // call overwrites it before it is read.
                            bytCommand = new Byte[12];
                            bytCommand[0] = (Byte)0x3A;
                            bytCommand[1] = (Byte)0x06;
                            bytCommand[2] = (Byte)0x3F;
                            bytCommand[3] = (Byte)0xD8;
                            bytCommand[4] = (Byte)0x00;
                            byte bytTemp = 0;
                            bytCommand[5] = Byte.TryParse(_clsUploadSettings.Divisor, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture, out bytTemp) ? bytTemp : (Byte)1;
                            bytCommand[6] = (Byte)0x34;
                            bytCommand[7] = Byte.TryParse(_clsUploadSettings.Scaler, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture, out bytTemp) ? bytTemp : (Byte)1;
                            bytCommand[8] = (Byte)0x34;
                            // Curve numbers 40 and 100 share 0x15, while 41, 42 and 43 each have
                            // their own byte. Any other number, including the 0 set when the
                            // over-current curve is disabled, leaves byte 9 at its default of 0.
                            switch(_clsUploadSettings.CurveNumber)
                            {
                                case 42:
                                {
                                    bytCommand[9] = (Byte)0x16;
                                    break;
                                }
                                case 41:
                                {
                                    bytCommand[9] = (Byte)0x11;
                                    break;
                                }
                                case 43:
                                {
                                    bytCommand[9] = (Byte)0x12;
                                    break;
                                }
                                case 40:
                                case 100:
                                {
                                    bytCommand[9] = (Byte)0x15;
                                    break;
                                }
                            }
                            bytCommand[10] = (Byte)0x34;

                            for(int x=1; x<bytCommand.Length-1; x++)
                            {
                                bytCRC += bytCommand[x];
                            }

                            bytCRC = (Byte)((~bytCRC + 0x01) & 0xFF);
                            bytCommand[bytCommand.Length - 1] = bytCRC;
                            _ussState = UPLOAD_SETTINGS_STATE.GROUP_3;
                            clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Sending Group 2 Data ... ");
                            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                                _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytCommand, 2, false);
                            break;
                        }
                        case UPLOAD_SETTINGS_STATE.GROUP_3:
                        {
                            // Eighteen bytes carrying three 16-bit values, each sent as low byte
                            // then high byte, with every byte followed by 0x34: GFI time delay, OC
                            // time delay, then GFI minimum trip. Example: OCTimeDelay "300" is
                            // 0x012C, giving 0x2C at index 9 and 0x01 at index 11. Int16.Parse
                            // throws for values above 32767, and the upload then ends in the
                            // catch.
                            bytCommand = new Byte[18];
                            bytCommand[0] = (Byte)0x3A;
                            bytCommand[1] = (Byte)0x0C;
                            bytCommand[2] = (Byte)0x3F;
                            bytCommand[3] = (Byte)0xDE;
                            bytCommand[4] = (Byte)0x00;
                            bytCommand[5] = (Byte)(Int16.Parse(_clsUploadSettings.GFITimeDelay, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture));
                            bytCommand[6] = (Byte)0x34;
                            bytCommand[7] = (Byte)
                                ((Int16.Parse(_clsUploadSettings.GFITimeDelay, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture)) >> 8);
                            bytCommand[8] = (Byte)0x34;
                            bytCommand[9] = (Byte)(Int16.Parse(_clsUploadSettings.OCTimeDelay, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture));
                            bytCommand[10] = (Byte)0x34;
                            bytCommand[11] = (Byte)(
                                (Int16.Parse(_clsUploadSettings.OCTimeDelay, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture)) >> 8);
                            bytCommand[12] = (Byte)0x34;
                            bytCommand[13] = (Byte)(Int16.Parse(_clsUploadSettings.GFIMinimumTrip, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture));
                            bytCommand[14] = (Byte)0x34;
                            bytCommand[15] = (Byte)
                                ((Int16.Parse(_clsUploadSettings.GFIMinimumTrip, System.Globalization.NumberStyles.Number,
                                System.Globalization.CultureInfo.InvariantCulture)) >> 8);
                            bytCommand[16] = (Byte)0x34;

                            for(int x=1; x<bytCommand.Length-1; x++)
                            {
                                bytCRC += bytCommand[x];
                            }

                            bytCRC = (Byte)((~bytCRC + 0x01) & 0xFF);
                            bytCommand[bytCommand.Length - 1] = bytCRC;
                            _ussState = UPLOAD_SETTINGS_STATE.COMPLETE;
                            clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Sending Group 2 Data ... ");
                            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                                _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(bytCommand, 2, false);
                            break;
                        }
                        // Nothing is built here. The end-of-record bytes come from the
                        // communications object, and the state change routes their acknowledgement
                        // to HandleWriteSettingsComplete.
                        case UPLOAD_SETTINGS_STATE.COMPLETE:
                        {
                            _steState = STATE.STATE_WRITE_SETTINGS_COMPLETE;
                            _ussState = UPLOAD_SETTINGS_STATE.NONE;
                            clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Sending End Of Record ... ");
                            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                                _clsResources.FindResourceString("Communications:UploadingSettings"));
                            _clsComm.Send(_clsComm.END_OF_RECORD, 1, false);
                            break;
                        }
                    }
                }
                else if(bytData[0] == 0xAB && bytData[1] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Memory Error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsUploadUploadSettings: Unknown response received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Last step of the write chain. 0xAB reports success to observers. Every test reads only
        /// byte 0, so one-byte replies are handled without an index error. This method never
        /// re-subscribes, so the chain ends here whatever the reply.
        /// </summary>
        private void HandleWriteSettingsComplete(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsComplete: Writing Curve Data ... ");

                if(bytData[0] == 0xAB)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversWriteSettingsComplete));
                }
                else if(bytData[0] == 0xAC)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsComplete: Communications error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedError"));
                }
                else if(bytData[0] == 0xFF)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsComplete: Com abort received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedAbort"));
                }
                else if(bytData[0] == 0xAE)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsComplete: Memory Error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedMemError"));
                }
                else if(bytData[0] == 0xA8)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsComplete: Record type error received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:ControlReturnedInvalidRecordType"));
                }
                else
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - HandleWriteSettingsComplete: Unknown response received ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:UnknownResponse"));
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Routes each reply by _steState, which the previous step set before it sent. A state
        /// value with no case throws, and the catch logs it, so a reply arriving in an unexpected
        /// state is dropped after the processing status has already been queued.
        /// </summary>
        private void ProcessData(Byte[] bytData)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - ProcessData: Processing Data ... ");
                // Queued for every reply before dispatch, so observers see this status even when
                // the handler then reports an error.
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:ProcessingData"));

                switch(_steState)
                {
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_READ_AMPS:
                    {
                        HandleReadAmps(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_READ_AMP_CALIBRATION:
                    {
                        HandleReadAmpCalibration(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_READ_FAULT_DATA_CONNECT:
                    {
                        HandleReadFaultDataConnect(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_READ_FAULT_DATA:
                    {
                        HandleReadFaultData(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_RESET_FAULT_COUNTER_CONNECT:
                    {
                        HandleResetFaultCounterConnect(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_RESET_FAULT_COUNTER:
                    {
                        HandleResetFaultCounter(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_READ_FIRMWARE:
                    {
                        HandleReadFirmware(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_WRITE_AMP_CALIBRATION_CONNECT:
                    {
                        HandleWriteAmpCalibrationStartRecord(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_WRITE_AMP_CALIBRATION:
                    {
                        HandleWriteAmpCalibration(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_WRITE_AMP_CALIBRATION_END_OF_RECORD:
                    {
                        HandleWriteAmpCalibrationEndRecord(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_READ_SETTINGS:
                    {
                        HandleReadSettings(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_WRITE_SETTINGS_CONNECT:
                    {
                        HandleWriteSettingsConnect(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_ERASE_SETTINGS:
                    {
                        HandleEraseSettings(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_WRITE_SETTINGS_RECONNECT:
                    {
                        HandleWriteSettingsReconnect(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_UPLOAD_CURVE:
                    {
                        HandleWriteSettingsUploadCurve(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_UPLOAD_SETTINGS:
                    {
                        HandleWriteSettingsUploadUploadSettings(bytData);
                        break;
                    }
                    case ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_WRITE_SETTINGS_COMPLETE:
                    {
                        HandleWriteSettingsComplete(bytData);
                        break;
                    }
                    default:
                    {
                        throw new Exception("clsBRARIMEXThreePhase - ProcessData: Invalid State");
                    }
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Removes one subscription of each handler. Using -= with a new delegate for the same
        /// method and instance removes a matching earlier one and does nothing when none is
        /// present, so an extra call is harmless.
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
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        #endregion

        #endregion

        #region --- Public Methods ---

        #region --- Commands ---

        /// <summary>
        /// Sends 0xB2 directly, without the connect step that the fault, firmware and
        /// settings-write commands use; HandleReadAmps reads the reply. The state is set and the
        /// handlers are added before Send, so a reply that arrives at once finds both in place.
        /// </summary>
        public override void ReadAmps()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                _steState = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_READ_AMPS;
                clsLog.LogMessage("clsBRARIMEXThreePhase - ReadAmps: Read Amps ... ");
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:ReadingAmps"));
                AddEventHandlers();
                bytCommand = new Byte[] {0xB2};
                clsLog.LogMessage("clsBRARIMEXThreePhase - ReadAmps: Sending Read Amps Command ... ");
                _clsComm.Send(bytCommand, 7, true);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Same pattern as ReadAmps with 0xB3. The reply must hold at least twelve bytes for
        /// HandleReadAmpCalibration.
        /// </summary>
        public override void ReadAmpCalibration()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                _steState = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_READ_AMP_CALIBRATION;
                clsLog.LogMessage("clsBRARIMEXThreePhase - ReadAmpCalibration: Read Amp Calibration ... ");
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:ReadingAmpCalibration"));
                AddEventHandlers();
                bytCommand = new Byte[] {0xB3};
                clsLog.LogMessage("clsBRARIMEXThreePhase - ReadAmpCalibration: Sending Read Amp Calibration Command ... ");
                _clsComm.Send(bytCommand, 13, true);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Same pattern with 0xB4. HandleReadSettings replaces _clsSettings with the decoded reply,
        /// which later calls to RetrieveUserSetting return.
        /// </summary>
        public override void ReadCalibrationSettings()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                _steState = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_READ_SETTINGS;
                clsLog.LogMessage("clsBRARIMEXThreePhase - ReadCalibrationSettings: Read Settings ... ");
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:ReadingSettings"));
                AddEventHandlers();
                bytCommand = new Byte[] {0xB4};
                clsLog.LogMessage("clsBRARIMEXThreePhase - ReadCalibrationSettings: Sending Read Settings Command ... ");
                _clsComm.Send(bytCommand, 13, false);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Two-step read: this sends the connect byte 0xAA in STATE_READ_FAULT_DATA_CONNECT, and
        /// HandleReadFaultDataConnect sends the actual request once the control answers 0xAB.
        /// </summary>
        public override void ReadFaultData()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                _steState = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_READ_FAULT_DATA_CONNECT;
                clsLog.LogMessage("clsBRARIMEXThreePhase - ReadFaultData: Reading Fault Data ... ");
                AddEventHandlers();
                bytCommand = new Byte[] {0xAA};
                clsLog.LogMessage("clsBRARIMEXThreePhase - ReadFaultData: Sending Establishing Connection Command ... ");
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytCommand, 5, false);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// While _ustStatus is INVALID_SETTINGS, this reports an error and sends nothing. Otherwise
        /// it sends only the connect byte, and HandleReadFirmware reads the version from the reply
        /// to that byte, so no separate firmware command is sent.
        /// </summary>
        public override void ReadFirmwareVersion()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                if(_ustStatus == UNIT_STATUS.INVALID_SETTINGS)
                {
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ErrorOccurred"));
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                        _clsResources.FindResourceString("Communications:InvalidSettings"));
                }
                else
                {
                    _steState = STATE.STATE_READ_FIRMWARE;
                    clsLog.LogMessage("clsBRARIMEXThreePhase - ReadFirmwareVersion: Reading Firmware Version ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:ReadingFirmwareVersion"));
                    AddEventHandlers();
                    bytCommand = new Byte[] {0xAA};
                    clsLog.LogMessage("clsBRARIMEXThreePhase - ReadFirmwareVersion: Sending Establishing Connection Command ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:EstablishConnection"));
                    _clsComm.Send(bytCommand, 5, false);
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Does not contact the control. It clears the current password and tells observers the
        /// read is complete, so they see an empty password.
        /// </summary>
        public override void ReadPassword()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                _strCurrentPassword = String.Empty;
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(NotifyObserversGetPasswordComplete));
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Two-step like ReadFaultData: the connect byte goes out first, and
        /// HandleResetFaultCounterConnect sends the reset command once the control answers 0xAB.
        /// </summary>
        public override void ResetFaultCounter()
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytCommand = null;

            try
            {
                _steState = ESetIII.Classes.BaseClasses.clsBRARIMEXBase.STATE.STATE_RESET_FAULT_COUNTER_CONNECT;
                clsLog.LogMessage("clsBRARIMEXThreePhase - ResetFaultCounter: Resetting Fault Counter ... ");
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:ResettingtFaultCounter"));
                AddEventHandlers();
                bytCommand = new Byte[] {0xAA};
                clsLog.LogMessage("clsBRARIMEXThreePhase - ResetFaultCounter: Sending Establishing Connection Command ... ");
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:EstablishConnection"));
                _clsComm.Send(bytCommand, 5, false);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Returns the cached _clsSettings and builds it from defaults only when none exists yet;
        /// after a successful ReadCalibrationSettings the decoded device values are returned
        /// instead. The first default entry whose curve type is NONE supplies every value, and
        /// later NONE entries are ignored. When no entry matches, the result has only its control
        /// type set. On an exception the field is returned as it stands, possibly partly filled.
        /// </summary>
        public override clsSettings RetrieveUserSetting()
        {
            try
            {
                if(_clsSettings == null)
                {
                    _clsSettings = new clsSettings();
                    _clsSettings.ControlType = ControlTypes.THREE_PHASE_MVI;

                    foreach(ESetIII.Classes.BaseClasses.clsControlSettings cls in _aryDefaultSettings)
                    {
                        if(cls.CurveType == clsBRARIMEXCurveBase.CurveTypes.NONE) // Three phase only has one curve type, None
                        {
                            _clsSettings.CurveType = clsBRARIMEXCurveBase.CurveTypes.NONE;
                            _clsSettings.CurveNumber = cls.CurveNumber;

                            _clsSettings.MinimumTrip = cls.MinTrip.Default;
                            _clsSettings.Adder = cls.Adder.Default;
                            _clsSettings.Multiplier = cls.Multiplier.Default;
                            _clsSettings.MinimumResponseTime = cls.MinResponseTime.Default;
                            _clsSettings.InrushMinimumTripMultiplier = cls.InrushMinTripMultiplier.Default;
                            _clsSettings.InrushActiveTime = cls.InrushActiveTime.Default;
                            _clsSettings.InstantaneousTrip = cls.InstantTrip.Default;
                            _clsSettings.OCTimeDelay = cls.OCTimeDelay.Default;
                            // Over-current trip starts enabled and the ground curve upload starts
                            // off, whatever the default entry holds.
                            _clsSettings.OCDisabled = false;

                            _clsSettings.GFICurveType = clsBRARIMEXCurveBase.CurveTypes.NONE;
                            // The ground curve number reuses the over-current curve number from
                            // the same default entry.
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
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }

            return _clsSettings;
        }

        #endregion

        #region --- Upload/Download Methods ---

        /// <summary>
        /// Starts a three-step write: 0xC2 first, then the built calibration record, then the
        /// end-of-record bytes, with each reply read by its own handler. Phase and value are kept
        /// in fields because the record is built only when the control acknowledges 0xC2.
        /// </summary>
        public override void WriteAmpCalibration(CALIBRATIONS phase, Byte bytValue)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);
            Byte[] bytData = null;

            try
            {
                _steState = STATE.STATE_WRITE_AMP_CALIBRATION_CONNECT;
                clsLog.LogMessage("clsBRARIMEXThreePhase - WriteAmpCalibration: Writing Amp Calibration ... ");
                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                    _clsResources.FindResourceString("Communications:WrittingAmpCalibration"));
                AddEventHandlers();
                // Stored before Send, so both are in place before any reply can reach
                // HandleWriteAmpCalibrationStartRecord.
                _phsAmpCalibrationPhase = phase;
                _bytAmpCalibrationValue = bytValue;
                bytData = new Byte[] {0xC2};
                clsLog.LogMessage("clsBRARIMEXThreePhase - WriteAmpCalibration: Sending Write Amp Calibration Command ... ");
                _clsComm.Send(bytData, 1, false);
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        /// <summary>
        /// Prepares everything the write chain needs, then sends the first connect byte. It finds
        /// and loads the over-current curve and, when asked, the ground curve, then rescales the
        /// settings into the units the upload records use. Only when every curve step succeeded
        /// does it set STATE_WRITE_SETTINGS_CONNECT and start talking to the control. On a curve
        /// failure observers get an error and nothing is sent.
        /// </summary>
        public override void WriteCalibrationSettings(clsSettings cls)
        {
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            bool blnResult = true, blnLoadCurveFile = false;
            Byte[] bytData = null;

            try
            {
                clsLog.LogMessage("clsBRARIMEXThreePhase - WriteCalibrationSettings: Writing Calibration Settings ... ");
                // All later steps, and all upload handlers, read and rewrite _clsUploadSettings
                // rather than the cls argument.
                _clsUploadSettings = new clsSettings(cls);

                // Every piece of per-upload state is reset here, so indices, line positions or
                // byte counts from a previous upload cannot carry into this one. -1 means no curve
                // selected, and the upload handlers test for that value.
                _intCurveIndex = -1;
                _strCurveFilename = String.Empty;
                _intGroundCurveIndex = -1;
                _strGroundCurveFilename = String.Empty;
                _intCurveCurrentIndex = 0;
                _intGroundCurveCurrentIndex = 0;
                _intBytesUploaded = 0;

                // Starting at GROUP_1 makes the first acknowledgement after the curve lines send
                // Group 1.
                _ussState = UPLOAD_SETTINGS_STATE.GROUP_1;

                // When the over-current curve is disabled, no curve is loaded and fixed values are
                // used instead: curve number 0, divisor and scaler 1, and minimum trip 30, which
                // the scaling below lowers to 29.
                if(_clsUploadSettings.CurveType != clsBRARIMEXCurveBase.CurveTypes.DISABLED)
                {
                    clsLog.LogMessage("clsBRARIMEXThreePhase - WriteCalibrationSettings: Loading over current curve file ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:GeneratingCurveData"));

                    // Picks the first curve whose name matches case-insensitively and whose type
                    // matches the requested type. ToLower uses the current culture.
                    for(int i=0; i<_aryCurves.Count; i++)
                    {
                        if(((clsBRARIMEXCurveBase)_aryCurves[i]).Name.ToLower() == _clsUploadSettings.CurveName.ToLower() &&
                            ((clsBRARIMEXCurveBase)_aryCurves[i]).CurveType == _clsUploadSettings.CurveType)
                        {
                            _intCurveIndex = i;
                            break;
                        }
                    }

                    // The search leaves either a valid index or -1, so this test fails only when
                    // no curve matched.
                    if(_intCurveIndex >= 0 && _intCurveIndex < _aryCurves.Count)
                    {
                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveData();
                        ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).SetValues(_clsUploadSettings);
                        _strCurveFilename = _clsUploadSettings.CurveFile;

                        // The record text is passed unchanged to the curve's hex loader.
                        // blnLoadCurveFile comes back from that call and is stored as
                        // SentCurveTypeRec even when loading fails.
                        if(!((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LoadCurveHEXUploadDataTypeI(_strCurveFilename, ":083FD600FF34", out blnLoadCurveFile))
                        {
                            clsLog.LogMessage("clsBRARIMEXThreePhase - WriteCalibrationSettings: There was an error loading curve HEX data ... ");
                            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                                _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                            blnResult = false;
                        }

                        _clsUploadSettings.SentCurveTypeRec = blnLoadCurveFile;
                    }
                    else
                    {
                        clsLog.LogMessage("clsBRARIMEXThreePhase - WriteCalibrationSettings: The curve index was larger than the array. Index: " +
                            _intCurveIndex.ToString() + " Curve Name: " + _clsUploadSettings.CurveName.ToLower() + " Curve Type: " +
                            clsBRARIMEXCurveBase.GetCurveTypeString(_clsUploadSettings.CurveType));
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                            _clsResources.FindResourceString("Communications:ErrorLoadingCurveData"));
                        blnResult = false;
                    }
                }
                else
                {
                    _clsUploadSettings.CurveNumber = 0;
                    _clsUploadSettings.Divisor = "1";
                    _clsUploadSettings.MinimumTrip = "30";
                    _clsUploadSettings.Scaler = "1";
                }

                // The ground curve is handled only when the over-current step succeeded.
                if(blnResult)
                {
                    if(_clsUploadSettings.UploadGroundCurve)
                    {
                        clsLog.LogMessage("clsBRARIMEXThreePhase - WriteCalibrationSettings: Generating ground curve file ... ");
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                            _clsResources.FindResourceString("Communications:GeneratingGroundCurveData"));

                        // The ground curve search adds a third test: the curve's setting type must
                        // be GROUND.
                        for(int i=0; i<_aryCurves.Count; i++)
                        {
                            if(((clsBRARIMEXCurveBase)_aryCurves[i]).Name.ToLower() == _clsUploadSettings.GFICurveName.ToLower() &&
                                ((clsBRARIMEXCurveBase)_aryCurves[i]).CurveType == _clsUploadSettings.GFICurveType &&
                                ((clsBRARIMEXCurveBase)_aryCurves[i]).SettingType == ESetIII.Classes.BaseClasses.clsControlSetting.SettingTypes.GROUND)
                            {
                                _intGroundCurveIndex = i;
                                break;
                            }
                        }

                        if(_intGroundCurveIndex >= 0 && _intGroundCurveIndex < _aryCurves.Count)
                        {
                            ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).LoadCurveData();
                            ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).SetValues(_clsUploadSettings);

                            // The two PHASE_3_452_GRN_TIME control types build the ground file
                            // with CreateUploadGrndCurveFile. All other types derive it with
                            // CreateUploadGrndCurveFileOCTime from the over-current curve's last
                            // generated data and three GFI values.
                            if(_typInternalControlType == CONTROL_TYPES.PHASE_3_452_GRN_TIME ||
                                _typInternalControlType == CONTROL_TYPES.PHASE_3_452_GRN_TIME_V2)
                            {
                                _strGroundCurveFilename = ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).CreateUploadGrndCurveFile(true, true);
                            }
                            else
                            {
                                // The grnd curve for these types of controls is copied from the over current curve settings;
                                // with the over current curve disabled its own points give the times
                                ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).LastGeneratedData = _intCurveIndex >= 0 ? ((clsBRARIMEXCurveBase)_aryCurves[_intCurveIndex]).LastGeneratedData : null;
                                // These GFI values are parsed before the scaling further down, so
                                // GFIMultiplier and GFIAdder enter unscaled. Example:
                                // GFIMinimumTrip "50" gives 50 * 0.1 = 5 as the first argument.
                                Double ocTimeDelay =(Double.Parse(_clsUploadSettings.GFIMinimumTrip, System.Globalization.NumberStyles.Number,
                                    System.Globalization.CultureInfo.InvariantCulture)) * 0.1;
                                Double ocDead = 10000;
                                Double ocOffset = Double.Parse(_clsUploadSettings.GFIMultiplier, System.Globalization.NumberStyles.Number,
                                    System.Globalization.CultureInfo.InvariantCulture);
                                Double ocMin = Double.Parse(_clsUploadSettings.GFIAdder, System.Globalization.NumberStyles.Number,
                                        System.Globalization.CultureInfo.InvariantCulture);
                                _strGroundCurveFilename =
                                    ((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).CreateUploadGrndCurveFileOCTime(ocTimeDelay, ocDead, ocOffset, ocMin, true);
                            }

                            // The generated file is loaded as ground hex data. A failure reports
                            // an error and, through blnResult, prevents the connect below.
                            if(!((clsBRARIMEXCurveBase)_aryCurves[_intGroundCurveIndex]).LoadGroundCurveHEXUploadData(_strGroundCurveFilename))
                            {
                                clsLog.LogMessage("clsBRARIMEXThreePhase - WriteCalibrationSettings: There was an error loading ground curve HEX data ... ");
                                System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                                    _clsResources.FindResourceString("Communications:ErrorLoadingGroundCurveData"));
                                blnResult = false;
                            }
                        }
                        else
                        {
                            clsLog.LogMessage("clsBRARIMEXThreePhase - WriteCalibrationSettings: The ground curve index was larger than the array. Index: " +
                                _intGroundCurveIndex.ToString() + " Curve Name: " + _clsUploadSettings.GFICurveName.ToLower() + " Curve Type: " +
                                clsBRARIMEXCurveBase.GetCurveTypeString(_clsUploadSettings.GFICurveType));
                            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObserversDisplayError),
                                _clsResources.FindResourceString("Communications:ErrorLoadingGroundCurveData"));
                            blnResult = false;
                        }
                    }
                    else
                    {
                        // Disable ground trip by choosing the RELAY curve which does not have a ground curve
                        _clsUploadSettings.GFICurveType = clsBRARIMEXCurveBase.CurveTypes.RELAY;
                        _clsUploadSettings.GFICurveNumber = 2;
                        _clsUploadSettings.GFIDivisor = "1";
                        _clsUploadSettings.GFIScaler = "1";
                    }
                }

                // Scale values as needed
                _clsUploadSettings.OCTimeDelay = (Single.Parse(_clsUploadSettings.OCTimeDelay, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture) * 1).ToString("###0");
                // The *1 does not change the value but rounds it to a whole number through "###0":
                // "12.6" becomes "13". The time delays must be whole numbers for the Int16 parses
                // in Group 3. This scaling runs even when a curve step failed, and a non-numeric
                // value throws here, which skips the connect.
                _clsUploadSettings.GFITimeDelay = (Single.Parse(_clsUploadSettings.GFITimeDelay, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture) * 1).ToString("###0");
                // The inrush active time and multiplier are lowered by 1, matching the +1 in
                // HandleReadSettings: "5" becomes "4".
                _clsUploadSettings.InrushActiveTime = ((Single.Parse(_clsUploadSettings.InrushActiveTime, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture)) - 1).ToString("###0");
                _clsUploadSettings.InrushMinimumTripMultiplier = ((Single.Parse(_clsUploadSettings.InrushMinimumTripMultiplier,
                    System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture)) - 1).ToString("###0");
                // The GFI inrush active time is multiplied by 10: "1.5" becomes "15".
                _clsUploadSettings.GFIInrushActiveTime = ((Single.Parse(_clsUploadSettings.GFIInrushActiveTime, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture)) * 10).ToString("###0");
                // A trip value equal to the localized Disabled text becomes "0"; any other text
                // passes through unchanged.
                _clsUploadSettings.InstantaneousTrip = _clsUploadSettings.InstantaneousTrip == _clsResources.FindResourceString("Constant:Disabled")
                    ? "0" : (_clsUploadSettings.InstantaneousTrip);
                _clsUploadSettings.GFIInstantaneousTrip = _clsUploadSettings.GFIInstantaneousTrip == _clsResources.FindResourceString("Constant:Disabled")
                    ? "0" : (_clsUploadSettings.GFIInstantaneousTrip);

                // Adders, multipliers and response times are multiplied by 100 and rounded to
                // whole numbers: "0.25" becomes "25".
                _clsUploadSettings.Adder = (Single.Parse(_clsUploadSettings.Adder, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.GFIAdder = (Single.Parse(_clsUploadSettings.GFIAdder, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                // Minimum trip is lowered by 1 like the inrush values, and Group 1 sends this
                // lowered value as a single byte.
                _clsUploadSettings.MinimumTrip = ((Single.Parse(_clsUploadSettings.MinimumTrip, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture)) - 1).ToString("###0");
                _clsUploadSettings.Multiplier = (Single.Parse(_clsUploadSettings.Multiplier, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.GFIMultiplier = (Single.Parse(_clsUploadSettings.GFIMultiplier, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.MinimumResponseTime = (Single.Parse(_clsUploadSettings.MinimumResponseTime, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");
                _clsUploadSettings.GFIMinimumResponseTime = (Single.Parse(_clsUploadSettings.GFIMinimumResponseTime, System.Globalization.NumberStyles.Number,
                    System.Globalization.CultureInfo.InvariantCulture) * 100).ToString("##0");

                // Logs the final scaled values that the upload records are built from.
                clsLog.LogSettings(_clsUploadSettings, ControlTypes.THREE_PHASE_MVI);

                if(blnResult)
                {
                    // The state is set before the connect byte goes out, so the reply reaches
                    // HandleWriteSettingsConnect.
                    _steState = STATE.STATE_WRITE_SETTINGS_CONNECT;
                    clsLog.LogMessage("clsBRARIMEXThreePhase - WriteCalibrationSettings: Sending Establishing Connection Command ... ");
                    System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(this.NotifyObservers),
                        _clsResources.FindResourceString("Communications:EstablishConnection"));
                    // Handlers are added before the three-second wait, so a reply that arrives
                    // during the wait is already processed in STATE_WRITE_SETTINGS_CONNECT.
                    AddEventHandlers();

                    // NOTE: Due to amp readings require that the invalid settings gets read first to read amps otherwise an advs is applied,
                    //       I added a delay to give the serial port enough time to read any potential invalid settings response.
                    System.Threading.Thread.Sleep(3000);

                    // If the communications object holds the invalid-settings flag after the wait,
                    // the connect byte is left to Communications_InvalidSettings, which sends it
                    // when that event fires. Otherwise it is sent here at once.
                    if(_clsComm.InvalidSettings)
                    {
                        _clsComm.InvalidSettingsReceived += new clsCommunications.dlgInvalidSettings(Communications_InvalidSettings);
                    }
                    else
                    {
                        bytData = new Byte[] {0xAA};
                        _clsComm.Send(bytData, 5, false);
                    }
                }
            }
            catch (Exception excError)
            {
                clsEventLog.WriteError(ref _sfkState, excError);
                clsErrorHandling.HandleErrors(ref _sfkState, excError);
            }
        }

        #endregion

        #endregion
    }
}
