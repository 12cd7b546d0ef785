using System;
using System.Threading;
using System.Windows.Forms;
using VelriZa.ErrorHandling;
using VelriZa.State;
using ESetIII.Classes.Exceptions;

namespace ESetIII.Classes.Helpers
{
    /// <summary>
    /// A single synchronous communication object will only send one message at a time.  If a 
    /// communications request is already in progress a new communications request will 
    /// receive a busy response.
    /// </summary>
    internal class clsSynchronousCommunications
    {
        #region Constructor
        /// <summary>
        /// Initialize the clsSynchronousCommunications module.
        /// </summary>        
        /// <param name="sfkState">The system file kit object.</param>
        /// <param name="commInit">The communications object.</param>
        public clsSynchronousCommunications(ref clsState sfkState, clsCommunications commInit)
        {
            // Save ref.
            _sfkState = sfkState;

            // Save ref.
            _clsComm = commInit;
        }
        #endregion

        #region Private Data Members        
        /// <summary>
        /// The shared state object is passed by ref to logging and error writers.
        /// </summary>
        private clsState _sfkState;
        private clsCommunications _clsComm;

        /// <summary>
        /// Syncs for Data Recieved
        /// </summary>
        private AutoResetEvent _areDataReceived;

        /// <summary>
        /// There is one event per possible outcome. Their order must match the case numbers in
        /// WaitForResponse.
        /// </summary>
        private AutoResetEvent _areErrorOccurred;
        private AutoResetEvent _areErrorReceived;
        private AutoResetEvent _areTimeoutOccurred;
        private AutoResetEvent _areNoFirmwareReceived;
        private AutoResetEvent _areInvalidSettingsReceived;

        /// <summary>
        /// These are written by the comm event handlers and read by WaitForResponse once the
        /// matching event is signaled.
        /// </summary>
        private Byte[] _bytReturnData;
        private String _strErrorMessage;

        /// <summary>
        /// The lock is static, so only one request can be in flight across every instance in the
        /// process, not just per object.
        /// </summary>
        private static object _objCommLock = new object();
        #endregion

        #region Public Methods
        /// <summary>
        /// Send the message.
        /// </summary>
        /// <param name="bytMessage">The message to send.</param>
        /// <param name="intExpectedRxLength">The expected length of the returned message.</param>
        /// <param name="blnVerifyChecksum">True to verify the message checksum.  False otherwise.</param>
        /// <returns>The data returned by the hardware.</returns>
        public Byte[] Send(Byte[] bytMessage, Int32 intExpectedRxLength, Boolean blnVerifyChecksum)
        {
            // TryEnter does not wait, so a second caller fails straight away with a busy
            // exception. The lock is held across Send and the wait, and it is released only in
            // CleanUp. The lock is re-entrant, so a nested call on the thread that holds it (through
            // DoEvents in WaitForResponse) is refused as busy too.
            if (!Monitor.IsEntered(_objCommLock) && Monitor.TryEnter(_objCommLock))
            {
                // Need to add the event handlers BEFORE sending the message out.  Otherwise, the handler might not get called because the
                // handler was not setup yet.
                AddEventHandlers();

                // Send the message
                _clsComm.Send(bytMessage, intExpectedRxLength, blnVerifyChecksum);

                // Wait for a response.
                return WaitForResponse();                
            }
            else
            {
                // If the object is currently busy, throw a CommunicationsBusyException exception.
                throw new CommunicationsBusyException();                
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Adds the event handlers to the communications object.  This is so the communcations
        /// object can signal when it has data or has encountered some sort of error.
        /// </summary>
        private void AddEventHandlers()
        {
            // Fresh events are created for every request, because CleanUp disposes the previous
            // set.
            try
            {
                // Create the managment events handlers.
                _areDataReceived = new AutoResetEvent(false);
                // Each of these events is signaled by exactly one handler below.
                _areErrorOccurred = new AutoResetEvent(false);
                _areErrorReceived = new AutoResetEvent(false);
                _areTimeoutOccurred = new AutoResetEvent(false);
                _areNoFirmwareReceived = new AutoResetEvent(false);
                _areInvalidSettingsReceived = new AutoResetEvent(false);

                // Add the event handlers.
                _clsComm.DataReceived += new clsCommunications.dlgDataReceived(Communications_DataReceived);
                // All six handlers are attached, and whichever fires first detaches them all.
                _clsComm.ErrorOccurred += new clsCommunications.dlgErrorOccurred(Communications_ErrorOccurred);
                _clsComm.ErrorReceived += new clsCommunications.dlgErrorReceived(Communications_ErrorReceived);
                _clsComm.TimeoutOccurred += new clsCommunications.dlgTimeoutOccurred(Communications_TimeoutOccurred);
                _clsComm.NoFirmwareReceived += new clsCommunications.dlgNoFirmware(Communications_NoFirmwareReceived);
                _clsComm.InvalidSettingsReceived += new clsCommunications.dlgInvalidSettings(Communications_InvalidSettingsReceived);
            }
            catch (Exception ex)
            {
                // A failure here is only logged. The send then goes ahead, and the wait may end by
                // the overall timeout.
                clsEventLog.WriteError(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Synchronously waits until a response from the communications object (there is recieved data or an error).
        /// </summary>
        /// <returns>The received data.  An exception is thrown if there is a communications error or the timeout time has expired.</returns>
        private byte[] WaitForResponse()
        {
            // Create the handles for any conditional statements we may need to wait on.
            AutoResetEvent[] areEvents = new AutoResetEvent[] { _areDataReceived, 
                                                               _areErrorOccurred, _areErrorReceived, 
                                                               _areTimeoutOccurred, _areNoFirmwareReceived , 
                                                               _areInvalidSettingsReceived};

            // Get the total milliseconds timeout time.  This is to prevent the program from waiting
            // forever.  It is the timeout time out times the number of retries (plus 1).
            int intTotalMilliSecondsTimeout = _clsComm.TimeoutTime * (_clsComm.RetryCount + 1);

            // Get the start time.  This is to prevent the program from waiting forever.                
            DateTime objStartTime = DateTime.Now;

            // Wait for something to happen with the timeout time being
            // the timeout time specifed by the constructor.
            int intIndex;
            // The overall limit covers every retry. For example, a TimeoutTime of 1000 ms with a
            // RetryCount of 2 gives 1000 × 3 = 3000 ms.
            while (DateTime.Now.Subtract(objStartTime).TotalMilliseconds < intTotalMilliSecondsTimeout)
            {
                // The wait is in 100 ms slices so the UI thread can pump messages between them. If
                // several events are signaled at once, WaitAny returns the lowest index, so data
                // wins over errors.
                switch (intIndex = WaitHandle.WaitAny(areEvents, 100, false))
                {
                    // WaitAny returns the index in the array passed to it for which event is signaled.                        
                    case 0:
                        // We have received the data from the hardware.

                        // Ok, we are done here.  Cleanup.
                        CleanUp();

                        // Return the results.
                        return _bytReturnData;

                    // The error text is set by the handler before the event is signaled, so it is
                    // ready to be read here.
                    case 1:
                        // We have encountered an error.
                        // Ok, we are done here.  Cleanup.
                        CleanUp();
                        // Throw an exception but be sure to include the error message.
                        throw new ErrorOccurredException(this._strErrorMessage);

                    // This carries the error message the hardware reported, which is distinct from
                    // case 1's local communications error.
                    case 2:
                        // We have encountered an error.                                                
                        CleanUp();
                        // Throw an exception but be sure to include the error message.
                        throw new ErrorReceivedException(this._strErrorMessage);

                    // This is the comm object's own timeout, as opposed to the overall time limit
                    // of this loop.
                    case 3:
                        // The communications object timed out.
                        // Ok, we are done here.  Cleanup.
                        CleanUp();
                        // Throw an exception.
                        throw new TimeoutOccurredException();

                    // The device reported that it has no firmware.
                    case 4:
                        // We have no firmware.
                        CleanUp();
                        // Throw an exception
                        throw new NoFirmwareReceivedException();

                    // The device rejected the settings it was sent.
                    case 5:
                        // We have invalid settings.
                        CleanUp();
                        // Throw an exception
                        throw new InvalidSettingsReceivedException();

                    // Only this case goes back to the loop; every other outcome releases the lock
                    // and leaves.
                    case WaitHandle.WaitTimeout:
                        // Nothing signaled yet; keep the UI responsive and wait again.
                        Application.DoEvents();
                        // The loop condition rechecks the elapsed time before the next wait.
                        continue;

                    // This should never happen -- means bad programming
                    default:       
                        // Clean up.
                        CleanUp();
                        // Throw an exception.
                        throw new Exception("Unknown value " + intIndex + " while waiting for synchronous communication");                            
                }
            }

            // Ok, our time ran out since all this waiting.  Clean up.
            RemoveEventHandlers();
            CleanUp();
            // Throw a timeout exception.
            throw new TimeoutOccurredException();                
        }

        /// <summary>
        /// Cleanup when we are done.
        /// </summary>
        private void CleanUp()
        {
            // Dispose of the AutoResetEvent objects.
            _areDataReceived.Dispose();
            // Every path out of WaitForResponse calls this exactly once, which disposes the events
            // and releases the lock.
            _areErrorOccurred.Dispose();
            _areErrorReceived.Dispose();
            _areTimeoutOccurred.Dispose();
            _areNoFirmwareReceived.Dispose();
            _areInvalidSettingsReceived.Dispose();

            // Set to nothing.
            _areDataReceived = null;
            // The fields are nulled so that a late handler call throws, and that throw is caught
            // and logged inside the handler instead of signaling a disposed event.
            _areErrorOccurred = null;
            _areErrorReceived = null;
            _areTimeoutOccurred = null;
            // Monitor.Exit must run on the thread that entered, which holds here because CleanUp
            // is reached from Send's own call chain.
            _areNoFirmwareReceived = null;
            _areInvalidSettingsReceived = null;

            // Release the busy lock.            
            Monitor.Exit(_objCommLock);
        }
        #endregion

        #region Event EventHandler
        /// <summary>
        /// This handler is called when the communications object has data.
        /// </summary>
        /// <param name="bytData">The data in the form of a byte array.</param>
        private void Communications_DataReceived(byte[] bytData)
        {
            // The logger is fetched before the try block, so a failure here is not caught by it.
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                // Every handler follows the same order: detach all handlers, store the result,
                // then signal. Detaching first stops a second outcome from signaling for the same
                // request.
                clsLog.LogMessage("clsVarcomBase - Communications_DataReceived: Data Received ... ");

                // We got data so remove the event handlers.
                RemoveEventHandlers();

                // Create a array to hold the data.
                _bytReturnData = new byte[bytData.Length];

                // Copy the data into the data array.
                Array.Copy(bytData, _bytReturnData, bytData.Length);

                // Let the WaitForResponse know the data is available (the timeout event did not get signaled).
                _areDataReceived.Set();
            }
            catch (Exception ex)
            {
                // If this fails, the data event is never set, and the wait ends by the timeout
                // instead.
                clsEventLog.WriteError(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// This handler is called when the communications object has encounterd an error.
        /// </summary>
        /// <param name="strMessage">The error message.</param>
        private void Communications_ErrorOccurred(String strMessage)
        {
            // This handles errors the comm object detected locally, and it sets index 1 in the
            // wait array.
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsVarcomBase - Communications_ErrorOccurred: Error Occurred ... ");

                // We got an error so remove the event handlers.
                RemoveEventHandlers();

                // Copy the error string.
                _strErrorMessage = strMessage;

                // Let the WaitForResponse know the data is available (the timeout event did not get signaled).
                _areErrorOccurred.Set();
            }
            catch (Exception ex)
            {
                // If this fails, the error event is not signaled, and the caller sees a timeout.
                clsEventLog.WriteError(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// This handler is called when the communications object has received a communications error.
        /// </summary>
        /// <param name="strMessage">The error message.</param>
        private void Communications_ErrorReceived(String strMessage)
        {
            // This handles an error reported by the device, and it sets index 2 in the wait array.
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsVarcomBase - Communications_ErrorReceived: Error Received ... ");

                // We got an error event so remove the event handlers.
                RemoveEventHandlers();

                // Copy the error string.
                _strErrorMessage = strMessage;

                // Let the WaitForResponse know the data is available (the timeout event did not get signaled).
                _areErrorReceived.Set();
            }
            catch (Exception ex)
            {
                // If this fails, the error event is not signaled, and the caller sees a timeout.
                clsEventLog.WriteError(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// This handler is called when the communications objects timeout event occurs.
        /// </summary>
        private void Communications_TimeoutOccurred()
        {
            // This handles the comm object's own timeout after its retries, and it sets index 3 in
            // the wait array.
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsVarcomBase - Communications_TimeoutOccurred: Timeout Occurred ... ");

                // We got a timeout event so remove the event handlers.
                RemoveEventHandlers();

                // Let the WaitForResponse know the data is afvailable (the timeout event did not get signaled).
                _areTimeoutOccurred.Set();
            }
            catch (Exception ex)
            {
                // If this fails, the wait still ends by the overall time limit.
                clsEventLog.WriteError(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// This handler is called when the communications object has recieved a no firmware return.
        /// </summary>
        private void Communications_NoFirmwareReceived()
        {
            // This sets index 4 in the wait array.
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsVarcomBase - Communications_NoFirmwareReceived: NoFirmware Received ... ");

                // We got a timeout event so remove the event handlers.
                RemoveEventHandlers();

                // Let the WaitForResponse know the data is afvailable (the timeout event did not get signaled).
                _areNoFirmwareReceived.Set();
            }
            catch (Exception ex)
            {
                // If this fails, the caller sees a timeout instead of a no-firmware error.
                clsEventLog.WriteError(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// This handler is called when the communications object has recieved an invalid settings return.
        /// </summary>
        private void Communications_InvalidSettingsReceived()
        {
            // This sets index 5 in the wait array.
            clsLogging clsLog = clsLogging.Instance(ref _sfkState);

            try
            {
                clsLog.LogMessage("clsVarcomBase - Communications_InvalidSettingsReceived: InvalidSettings Received ... ");

                // We got a timeout event so remove the event handlers.
                RemoveEventHandlers();

                // Let the WaitForResponse know the data is afvailable (the timeout event did not get signaled).
                _areInvalidSettingsReceived.Set();
            }
            catch (Exception ex)
            {
                // If this fails, the caller sees a timeout instead of an invalid-settings error.
                clsEventLog.WriteError(ref _sfkState, ex);
            }
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// This method removes all the event handler associated with this 
        /// object.
        /// </summary>
        private void RemoveEventHandlers()
        {
            // Removing a newly created delegate works because delegates with the same target and
            // method compare equal. Removing one that is not attached does nothing.
            try
            {
                // Remove the event handlers.
                _clsComm.DataReceived -= new clsCommunications.dlgDataReceived(Communications_DataReceived);
                _clsComm.ErrorOccurred -= new clsCommunications.dlgErrorOccurred(Communications_ErrorOccurred);
                _clsComm.ErrorReceived -= new clsCommunications.dlgErrorReceived(Communications_ErrorReceived);
                _clsComm.TimeoutOccurred -= new clsCommunications.dlgTimeoutOccurred(Communications_TimeoutOccurred);
                _clsComm.NoFirmwareReceived -= new clsCommunications.dlgNoFirmware(Communications_NoFirmwareReceived);
                _clsComm.InvalidSettingsReceived -= new clsCommunications.dlgInvalidSettings(Communications_InvalidSettingsReceived);
            }
            catch (Exception ex)
            {
                // Logged only. A handler that stays attached could fire against the next request's
                // events.
                clsEventLog.WriteError(ref _sfkState, ex);
            }
        }
        #endregion                 
    }
}
