using System;
using System.IO.Ports;
using System.Threading;
using System.Text;
using System.Configuration;
using System.Globalization;
using System.IO;
using VelriZa.ErrorHandling;
using VelriZa.State;

///////////////////////////////////////////////////////////////////////////////
//  FILE:   clsCommunications.cs
//
//  Desc:   This class will handle all communications to and from a
//          control.
///////////////////////////////////////////////////////////////////////////////

namespace ESetIII.Classes {
	public class clsCommunications : IDisposable {
		/// <summary>
		/// Define the delegate to raise the data received event.
		/// </summary>
		/// <param name="bytData">Data received </param>
		public delegate void dlgDataReceived(byte[] bytData);


		/// <summary>
		/// Defines the delegate to raise the error received event.
		/// </summary>
		/// <param name="strMessage"></param>
		public delegate void dlgErrorReceived(string strMessage);


		/// <summary>
		/// Defines the delegate to raise the timeout occurred event.
		/// </summary>
		public delegate void dlgTimeoutOccurred();


		/// <summary>
		/// Define the delegate to raise the error occurred event.
		/// </summary>
		/// <param name="strMessage">Exception message</param>
		public delegate void dlgErrorOccurred(string strMessage);


		/// <summary>
		/// Defines the delegate for no firmware received.
		/// </summary>
		public delegate void dlgNoFirmware();


		/// <summary>
		/// Defines the delegate for INVALID SETTINGS messages.
		/// </summary>
		public delegate void dlgInvalidSettings();


		/// <summary>
		/// Define the loging constant
		/// </summary>
		public const string DEBUG_TRACE_FILENAME = "DebugTrc.log";


		/// <summary>
		/// Defines the buffer lengths.
		/// </summary>
		private enum BUFFER_LENGTHS {
			/// <summary>
			/// RX_BUFFER caps one accumulated reply; TX_BUFFER caps one outgoing command.
			/// </summary>
			RX_BUFFER = 512,
			TX_BUFFER = 64
		};

		
		/// <summary>
		/// The commands received in response to the
		/// original command that was transmitted.
		/// </summary>
		public enum COMMANDS {
			NONE                		= 0x00,
			FIRMWARE_ERASED     		= 0x01,
			SETTINGS_INVALID    		= 0x02,
			MAX_STATUS         	 		= 0x03,
			/// <summary>
			/// In C#, enum members may share a value, for example WRITE_CAL and WRITE_CAL_A, or
			/// WRITE_AMPS and WRITE_UNIT_PASSWORD. ToString or a cast back from a number may return
			/// any name that has that value.
			/// </summary>
			AMP_CALIBRATION_STD_SETTING = 0x034,

			//
			// Direct command to write to the unit's memory
			//
			WRITE_MEMORY_DIRECT = 0x3A,


			MIN_COM_CODE        = 0xA0,
			TIME_OUT           	= 0xA2,
			WRITE_VERSION      	= 0xA3,
			WRITE_SETTINGS     	= 0xA4,
			WRITE_FIRMWARE     	= 0xA5,
			NO_SETTINGS        	= 0xA6,
			REQ_VERSION        	= 0xA7,
			RECORD_TYPE_ERR    	= 0xA8,
			MEMORY_OK          	= 0xA9,
			COM_START          	= 0xAA,
			COM_OK             	= 0xAB,
			COM_ERR            	= 0xAC,
			NO_FIRMWARE        	= 0xAD,
			MEM_ERR            	= 0xAE,
			TEST_MODE          	= 0xAF,
			READ_VERSION    	= 0xB0,
			READ_COUNTS     	= 0xB1,
			READ_AMPS       	= 0xB2,             
			READ_CAL        	= 0xB3,              
			READ_SETTINGS   	= 0xB4,
			READ_BUF_SIZE   	= 0xB5,
			READ_CTRL_TYPE  	= 0xB6,
            READ_FAULT_DATA     = 0xB7,
            READ_UNIT_PASSWORD  = 0xB8,

            READ_FAULT_COUNTER = 0xBF,
			ERASE_FIRMWARE  	= 0xC0,             
			ERASE_SETTINGS  	= 0xC1,

			//
			// T2 Communications commands
			//             
			WRITE_CAL     		= 0xC2,

			//
			// T3 Communications commands
			//
			WRITE_CAL_A   		= 0xC2,              
			WRITE_CAL_B     	= 0xC3,              
			WRITE_CAL_C     	= 0xC4,
			WRITE_CAL_A_MIN 	= 0xC5,
			WRITE_CAL_B_MIN 	= 0xC6,
			WRITE_CAL_C_MIN 	= 0xC7,

			WRITE_AMPS      	= 0xC8,
			WRITE_FIRMWARE_T3	= 0xC6,
			WRITE_SETTINGS_T3	= 0xC7,
			WRITE_UNIT_PASSWORD = 0xC8,

			RESET_UNIT      	= 0xC9,             
			NO_FIRMWARE_T3  	= 0xCA,
			NO_SETTINGS_T3  	= 0xCB,
			ERASE_FIRMWARE_T3	= 0xCC,
			ERASE_SETTINGS_T3	= 0xCD,

            RESET_FAULT_DATA    = 0xCF,

			MAX_COM_CODE        = 0xCF,
			COM_ABORTED         = 0xFF
		};


		/// <summary>
		/// Defines the response message lengths.
		/// </summary>
		public enum MESSAGE_LENGTHS {
			/// <summary>
			/// These are the byte counts passed to Send as the expected reply length. When checksum
			/// verification is requested, ProcessMessage treats the last of these bytes as the
			/// checksum.
			/// </summary>
			LENGTH_COM_START                      = 5,
			LENGTH_COM_START_INVALID_SETTINGS     = 2,  
			LENGTH_COM_START_NO_FIRMWARE          = 1,
            LENTH_DIRECT_MEMORY_WRITE             = 2,
			LENGTH_END_OF_RECORD                  = 1,
			LENGTH_ERASE_FIRMWARE                 = 1,  
			LENGTH_ERASE_SETTINGS                 = 1,  
			LENGTH_READ_AMP_CALIBRATION           = 13, 
			LENGTH_READ_AMP_CALIBRATION_V3        = 17, 
			LENGTH_READ_AMP_CALIBRATION_V1        = 5,  
			LENGTH_READ_AMPS                      = 7,
			LENGTH_READ_AMPS_V1                   = 3, 
			LENGTH_READ_AMPS_V3                   = 9,  
			LENGTH_READ_SETTINGS                  = 38, 
			LENGTH_READ_SETTINGS_V1_1P            = 7,  
			LENGTH_READ_SETTINGS_V1_1P_OC         = 9,  
			LENGTH_READ_SETTINGS_V1_3P            = 13, 
			LENGTH_START_OF_RECORD                = 2, 
			LENGTH_WRITE_AMP_CALIBRATION          = 1, 
			LENGTH_WRITE_FIRMWARE                 = 2, 
			LENGTH_WRITE_FIRMWARE_VERSION_1       = 1, 
			LENGTH_WRITE_FIRMWARE_VERSION_2       = 2, 
			LENGTH_WRITE_SETTINGS                 = 1,
			LENGTH_RESET_FAULT_COUNTER            = 1,
			LENGTH_READ_FAULT_DATA_V1             = 6,
			LENGTH_READ_FAULT_DATA                = 10,
			LENGTH_READ_FAULT_DATA_V3             = 260,
			LENGTH_READ_PASSWORD                  = 9,
			LENGTH_WRITE_PASSWORD                 = 1
		};


		/// <summary>
		/// Defines the different processes that take place 
		/// when communicating with the unit.
		/// </summary>
		private enum STATE {
			STATE_NONE,
			STATE_ESTABLISH_COMMUNICATIONS,
			STATE_RE_ESTABLISH_COMMUNICATIONS,
			STATE_SEND_MESSAGE,
			STATE_RECONNECT
		} 


		/// <summary>
		/// Defines the different types of transactions.
		/// </summary>
		private enum TransactionType {
			TRANSMIT,
			RECEIVE,
		}


		public byte[] START_OF_RECORD = new byte[] { 0x3A, 0x02, 0x00, 0x00, 0x04, 0x00, 0xF0, 0x0A };
		public byte[] START_OF_CURVE_RECORD = new byte[] { 0x3A, 0x02, 0x00, 0x00, 0x04, 0x00, 0x00, 0xFA };
		public byte[] END_OF_RECORD = new byte[] { 0x3A, 0x00, 0x00, 0x00, 0x01, 0xFF };


		/// <summary>
		/// Define the events
		/// </summary>
		public event dlgDataReceived DataReceived;
		public event dlgErrorReceived ErrorReceived;
		public event dlgTimeoutOccurred TimeoutOccurred;
		public event dlgErrorOccurred ErrorOccurred;
		public event dlgNoFirmware NoFirmwareReceived;
		public event dlgInvalidSettings InvalidSettingsReceived;


		/// <summary>
		/// Member variables.
		/// </summary>
		private clsState _sfkState;
		protected clsResources _clsResources;
		private bool _blnDisposed;
		private string _strCOMPort = String.Empty;
		private int _intBaudRate;
		private int _intDataBits;
		private StopBits _sbt = StopBits.One;
		private Parity _pty;
		private Classes.BaseClasses.clsPortSettings _pts;
		private SerialPort _port;
		private Timer _tmrTimeoutTimer;
		private int _intTimeoutTime;
		private int _intRetryCount;
		private int _intRetries;
		private bool _blnMessageSent;
		private byte[] _bytTxMessage;
		private byte[] _bytPreviousTxMessage;
		private int _intTxLength;
		private int _intPreviousTxLength;
		private byte[] _bytRxMessage;
		private int _intRxLength;
		private int _intOffset;
		private bool _blnDataReceived;
		private STATE _steState;
		private int _intExpectedResponseLength;
		private bool _blnVerifyChecksum;
		private bool _blnNoFirmware;
		private bool _blnNoFirmwareV3;
		private bool _blnInvalidSettings;
		private object _objLockFileWrite;



		/// <summary>
		/// Class constructor.  Used to initialize member variables.
		/// </summary>
		public clsCommunications(ref clsState sfkState, ref clsResources clsResource, Classes.BaseClasses.clsPortSettings cls) {
			try {
				_sfkState = sfkState;
				_clsResources = clsResource;
				_pts = cls;

				_strCOMPort = _pts.Port;
				_intBaudRate = _pts.BaudRate;
				_intDataBits = _pts.DataBits;
				_sbt = _pts.StopBits;
				_pty = _pts.Parity;

				CreateSerialPortObject();

				_bytRxMessage = new byte[(int) BUFFER_LENGTHS.RX_BUFFER];
				_bytTxMessage = new byte[(int) BUFFER_LENGTHS.TX_BUFFER];
				_bytPreviousTxMessage = new byte[(int) BUFFER_LENGTHS.TX_BUFFER];

				// The timer is created stopped. Each start uses the same due time and period, so
				// every handler stops it first, and it keeps firing until something stops it.
				_tmrTimeoutTimer = new Timer(this.HandlTimeoutTimer, null, Timeout.Infinite, Timeout.Infinite);
				// These settings must exist and parse as integers; otherwise the exception is
				// caught below and the remaining fields, including the lock object, are left
				// unset. The timeout value is in milliseconds, as the Timer API expects.
				_intTimeoutTime = int.Parse(ConfigurationManager.AppSettings["CommunicationsTimeout"].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
				_intRetryCount = int.Parse(ConfigurationManager.AppSettings["RetryCount"].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);

				//
				// Determine if the DebugTrc.log file is there, if it is 
				// delete it.  This application appends to the file so this isn't a problem.
				//
				string strDirectory = System.Configuration.ConfigurationManager.AppSettings["logsDirectory"];
				// A leading "~" is replaced by the shared Documents folder. For example, "~\Logs"
				// becomes "<CommonDocuments>\Logs". Substring(1) drops only the first character,
				// so the "~" is assumed to be at the start.
				if (strDirectory.Contains("~")) {
					strDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments) + strDirectory.Substring(1, strDirectory.Length - 1);
				}
				// The trace file is deleted once per instance, so each session's appends begin in
				// an empty file.
				if (File.Exists(strDirectory + "\\" + DEBUG_TRACE_FILENAME)) {
					File.Delete(strDirectory + "\\" + DEBUG_TRACE_FILENAME);
				}

				_objLockFileWrite = new Object();
			}
			catch (Exception ex) {
				clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
        }


		/// <summary>
		/// This event handler is used to manage the serial port DataRecevied
		/// event.  This event is raised when the serial port receives data and will be called
		/// as many times as the event is raised.
		///
		/// The event contains no information about the amount of data in the buffer,
		/// the contents of the buffer, or anything other then the fact that something
		/// was written to the buffer.
		///
		/// Messages could possibly span multiple iterations of this event.
		/// For example, the event could be raised after we read the first
		/// 3 bytes of a 10 byte message.  The received bytes are accumulated until
		/// the expected response length is reached.
		/// </summary>
		private void SerialPort_DataReceived(object sender, EventArgs e) {
			int intBytesRead = 0;
			byte[] bytData = null;
			clsLogging log = clsLogging.Instance(ref _sfkState);

			try {
				_blnDataReceived = true;

				//
				// As soon as we get something. Stop the timer.
				// We will restart it if there is more to receive from the unit.
				//
				_tmrTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);

				log.LogMessage("clsCommunications - SerialPort_DataReceived: Data Received ... ");

				//
				// As long as we continually get data raise our event so the higher
				// level classes can process the data.
				//
				intBytesRead = _port.BytesToRead;
				if (intBytesRead > 0) {

					//
					// Get the data from the port buffer
					//
					bytData = new byte[intBytesRead];
					_ = _port.Read(bytData, 0, intBytesRead);


					//
					// Update our aggregate received message total
					//
					_intRxLength += intBytesRead;


					//
					// Determine if the unit does not have firmware.  If that is the case
					// we need to handle it specially.  We don't want the normal processing
					// to take place, but rather we want to tell the application that the unit does
					// not have firmware.
					//
					// Sometimes the unit will not have settings nor firmware when starting up the communications with it. Must check whether a message was sent,
					// because this byte could have been part of a motor status upload.
					if ((bytData[(int) COMMANDS.NONE] == (byte) COMMANDS.NO_FIRMWARE || bytData[(int) COMMANDS.NONE] == (byte) COMMANDS.NO_FIRMWARE_T3) && !_blnMessageSent) {
						log.LogMessage("clsCommunications - SerialPort_DataReceived: No Firmware Received ... ");
						LogTransaction(TransactionType.RECEIVE, bytData, intBytesRead);
						_blnNoFirmware = true;
						//Used to display a modal window that says firmware is being installed on a T3 relay.
						_blnNoFirmwareV3 = (bytData[(int)COMMANDS.NONE] == (byte)COMMANDS.NO_FIRMWARE_T3);
						if (NoFirmwareReceived != null) {
							NoFirmwareReceived.Invoke();
							return;
						}
						return;
					}


					//
					// Determine if the unit has firmware, but invalid settings.  Handle this special.
					//
					// Sometimes the unit will not have settings nor firmware when starting up the communications with it. Must check whether a message was sent,
					// because this byte could have been part of a motor status upload.
					if ((bytData[(int) COMMANDS.NONE] == (byte) COMMANDS.NO_SETTINGS || bytData[(int) COMMANDS.NONE] == (byte) COMMANDS.NO_SETTINGS_T3) && !_blnMessageSent) {
						log.LogMessage("clsCommunications - SerialPort_DataReceived: Invalid Settings Received ... ");
						LogTransaction(TransactionType.RECEIVE, bytData, intBytesRead);
						_blnInvalidSettings = true;
						if (InvalidSettingsReceived != null) {
							InvalidSettingsReceived.Invoke();
							return;
						}
						return;
					}

					//
					// Process the message.
					//
					log.LogMessage("clsCommunications - SerialPort_DataReceived: Data Received ... ");
					// The status flags are cleared only after a normal message has been handed to
					// ProcessMessage.
					ProcessMessage(bytData);
					_blnNoFirmware = false;
					_blnNoFirmwareV3 = false;
					_blnInvalidSettings = false;
				}
			}
			catch (Exception ex) {
				StopCommunications();
				log.LogMessage("clsCommunications - SerialPort_DataReceived - Exception: " + ex.Message);
				clsEventLog.WriteError(ref _sfkState, ex, String.Empty);

				if (ErrorOccurred != null) {
					ErrorOccurred.Invoke(ex.Message);
				}
			}
		}


		/// <summary>
		/// This event handler is used to manage the serial port ErrorReceived
		/// event.  This event is raised when the serial port reports an error.
		/// </summary>
		private void SerialPort_ErrorReceived(object sender, EventArgs e) {
			clsLogging log = clsLogging.Instance(ref _sfkState);

			try {
				//
				// Stop the communications timer.
				//
				_tmrTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);

				log.LogMessage("clsCommunications - SerialPort_ErrorReceived: Error Received ... ");

				//
				// Close and re-open the port to recover from the error.
				//
				StopCommunications();
				StartCommunications();

				//
				// After we re started the communications raise and event to tell
				// the higher level that we had a failure.
				//
				if (ErrorReceived != null) {
					ErrorReceived.Invoke(_clsResources.FindResourceString("Communications:SerialPortError"));
				}

				return;
			}
			catch ( Exception ex ) {
				StopCommunications();
				log.LogMessage("clsCommunications - SerialPort_ErrorReceived - Exception: " + ex.Message);
				clsEventLog.WriteError(ref _sfkState, ex, String.Empty);

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(ex.Message);
				}

				return;
			}
			finally {
				// This runs on every path, so a timeout tick that is already pending will not
				// retry a command sent on the port that was just reopened.
				_blnMessageSent = false;
			}
		}		

		/// <summary>
		/// Handles the timeout expiration of the serial port timer.
		/// </summary>
		/// <param name="state">State of the timer object</param>
		private void HandlTimeoutTimer(object state) {
			clsLogging log = clsLogging.Instance(ref _sfkState);
			StringBuilder sb = null;

			try {

				//
				// Stop the timeout timer since it is expired.
				//
				_tmrTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);

				log.LogMessage("clsCommunications - HandlTimeoutTimer: Timeout Expired ... ");

				//
				// Handle communications failures by retrying the transmit if we 
				// haven't reached our limit.  If we have reached our limit then
				// raise the timeout event.  NOTE: We want to protect
				// against this method being called if the port is closed.
				//
				if ( !_blnDataReceived && _blnMessageSent ) {
					// _intRetries counts retransmissions only. With RetryCount = 3, the command
					// goes out at most four times before TimeoutOccurred is raised.
					if ( ( _intRetries < _intRetryCount ) && ( _port != null )) {
						log.LogMessage("clsCommunications - Retry message: " + ( _intRetries + 1 ).ToString());

						//
						// Clear the receive buffer.
						//
						ClearBuffers(false, true);
						_intRxLength = 0;
						_port.Write(_bytTxMessage, 0, _intTxLength);
						sb = new StringBuilder("clsCommunications - Sending message: ");

						for ( int intCount = 0; intCount < _intTxLength; intCount++ ) {
							sb.AppendFormat("{0:X2}", _bytTxMessage[intCount]);
							sb.Append(" ");
						}

						log.LogMessage(sb.ToString());
						_intRetries++;

						//
						// Restart the timer
						//
						_tmrTimeoutTimer.Change(_intTimeoutTime, _intTimeoutTime);
					}
					else {
						// Clearing this flag makes later timer ticks do nothing until the next
						// Send.
						_blnMessageSent = false;
						log.LogMessage("clsCommunications - HandlTimeoutTimer: Maximum retries reached");

						if ( TimeoutOccurred != null ) {
							TimeoutOccurred.Invoke();
						}
					}
				}
			}
			catch ( Exception ex) {
				log.LogMessage("clsCommunications - HandlTimeoutTimer - Exception: " + ex.Message);
				clsEventLog.WriteError(ref _sfkState, ex, String.Empty);
				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(ex.Message);
				}
			}
		}


		/// <summary>
		/// Perform cleanup of this object instance.
		/// </summary>
		public void Dispose() { 
		    Dispose(true); 
		    GC.SuppressFinalize(this);
		}


		/// <summary>
		/// Perform cleanup of the class see Microsoft recommended
		/// dispose pattern.
		/// </summary>
		/// <param name="disposing">Boolean value indicating if managed objects should be disposed.</param>
		protected virtual void Dispose( bool disposing ) {

			//
			// If the class has NOT BEEN DISPOSED
			//
			if ( !_blnDisposed ) {
				// The timer is stopped and disposed first so that no timeout callback tries to
				// write to the port while it is being closed.
				if ( _tmrTimeoutTimer != null ) {
					_tmrTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
					_tmrTimeoutTimer.Dispose();
					_tmrTimeoutTimer = null;
				}

				if ( _port != null ) {
					if ( _port.IsOpen ) {
						_port.Close();
					}
					_port.DataReceived -= new SerialDataReceivedEventHandler(SerialPort_DataReceived);
					_port.ErrorReceived -= new SerialErrorReceivedEventHandler(SerialPort_ErrorReceived);
					_port.Dispose();
					_port = null;
				}

				_clsResources = null;
				_objLockFileWrite = null;
				_sfkState = null;
				// A second Dispose call does nothing.
				_blnDisposed = true;
			}
		}


		#region properties
		/// <summary>
		/// Port property.  Used to change the port name.
		/// </summary>
		public string Port {
			get {
				return _strCOMPort;
			}
			set {
				_strCOMPort = value;
			}
		}


		/// <summary>
		/// BaudRate property.  Used to change the baud rate.
		/// </summary>
		public int BaudRate {
			get {
				return _intBaudRate;
			}
			set {
				_intBaudRate = value;
			}
		}


		/// <summary>
		/// DataBits property.  Used to change the number of data bits.
		/// </summary>
		public int DataBits {
			get {
				return _intDataBits;
			}
			set {
				_intDataBits = value;
			}
		}


		/// <summary>
		/// StopBits property.  Used to change the number of Stop bits.
		/// </summary>
		public StopBits StopBits {
			get {
				return _sbt;
			}
			set {
				_sbt = value;
			}
		}


		/// <summary>
		/// Parity property.  Used to change the parity.
		/// </summary>
		public Parity Parity {
			get {
				return _pty;
			}
			set {
				_pty = value;
			}
		}


		/// <summary>
		/// Port Settings property.  
		/// </summary>
		public Classes.BaseClasses.clsPortSettings Settings {
			get {
				return _pts;
			}
			set {
				_pts = value;

				_strCOMPort = _pts.Port;
				_intBaudRate = _pts.BaudRate;
				_intDataBits = _pts.DataBits;
				_sbt = _pts.StopBits;
				_pty = _pts.Parity;
				// Assigning Settings closes and replaces any open port. The caller must call
				// StartCommunications or Send to open it again.
				CreateSerialPortObject();
			}
		}


		/// <summary>
		/// Property indicating if the unit does not have firmware.
		/// </summary>
		public bool NoFirmware {
			get {
				return _blnNoFirmware;
			}
		}


		/// <summary>
		/// Property indicating if a T3 unit does not have firmware.
		/// </summary>
		public bool NoFirmwareV3 {
			get {
				return _blnNoFirmwareV3;
			}
		}


		/// <summary>
		/// Property indcating if the unit has invalid settings.
		/// </summary>
		public bool InvalidSettings {
			get {
				return _blnInvalidSettings;
			}
		}


		/// <summary>
		/// Read the Timeout Time value.
		/// </summary>
		public int TimeoutTime {
			get {
				return _intTimeoutTime;
			}
		}


		/// <summary>
		/// Read the Retry Count value.
		/// </summary>
		public int RetryCount {
			get {
				return _intRetryCount;
			}
		}
		#endregion properties


		/// <summary>
		/// Clears the contents of the receive and transmit buffers.
		/// </summary>
		/// <param name="blnClearTransmit">Indicates if the transmit buffer is to be cleared</param>
		/// <param name="blnClearReceive">Indicates if the receive buffer is to be cleared</param>
		private void ClearBuffers(bool blnClearTransmit, bool blnClearReceive) {
			byte[] bytRx = new byte[(int)BUFFER_LENGTHS.RX_BUFFER];
			byte[] bytTx = new byte[(int)BUFFER_LENGTHS.TX_BUFFER];

			try {
				if ( blnClearTransmit ) {
					Buffer.BlockCopy(bytTx, 0, _bytTxMessage, 0, bytTx.Length);
				}

				if ( blnClearReceive ) {
					Buffer.BlockCopy(bytRx, 0, _bytRxMessage, 0, bytRx.Length );
					_intOffset = 0;
				}
			}
			catch (Exception ex) {
				clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}


		/// <summary>
		/// Create the serial port object based on the member variables.
		/// </summary>
		private void CreateSerialPortObject() {
			clsLogging log = clsLogging.Instance(ref _sfkState);

			try {
				log.LogMessage("clsCommunications - CreateSerialPortObject: Creating serial port object ... ");
				if ( _port != null ) {

					if ( _port.IsOpen ) {
						_port.Close();
					}

					// The handlers are detached before Dispose so the old port object cannot call
					// back into this instance.
					_port.DataReceived -= new SerialDataReceivedEventHandler(this.SerialPort_DataReceived);
					_port.ErrorReceived -= new SerialErrorReceivedEventHandler(this.SerialPort_ErrorReceived);
					_port.Dispose();
					_port = null;
				}

                // The port is always built from _pts. The Port, BaudRate, DataBits, StopBits and
                // Parity setters change only the stored fields and have no effect here until
                // Settings is assigned.
                _port = new SerialPort(_pts.Port, _pts.BaudRate, _pts.Parity, _pts.DataBits, _pts.StopBits) {
                    DtrEnable = true
                };

                //
                // Set the buffer size on the write and the read buffers.
                //
                _port.RtsEnable = true;
				// Both OS buffers are 4096 bytes: 512 * 8 for reading and 64 * 64 for writing.
				_port.ReadBufferSize = (int) BUFFER_LENGTHS.RX_BUFFER * 8;
				_port.WriteBufferSize = (int)BUFFER_LENGTHS.TX_BUFFER * 64;

				//
				// Hookup events
				//
				_port.DataReceived += new SerialDataReceivedEventHandler(this.SerialPort_DataReceived);
				_port.ErrorReceived += new SerialErrorReceivedEventHandler(this.SerialPort_ErrorReceived);
			}
			catch (Exception ex) {
				clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}


		/// <summary>
		/// Fake a return message based on a msg passed in.
		/// Used to test the application when we don't actually 
		/// have a unit in the system.
		/// </summary>
		/// <param name="msg">Example message 3A0100000155</param>
		private void FakeReturnMessage(string msg) {
			byte[] bytMessage = null;

			//
			// Skip x3A and Checksum from input string
			//
			bytMessage = new byte[msg.Length / 4];
			// Each group of four characters yields one byte, parsed from characters 1 and 2 of the
			// group. The array therefore holds msg.Length / 4 bytes.
			for ( int i = 0; i < msg.Length; i += 4 ) {
				bytMessage[i/4] = byte.Parse(msg.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			}
			
			// The fake reply is delivered on a pool thread after 100 ms, the same way a real reply
			// reaches ProcessMessage.
			ThreadPool.QueueUserWorkItem(
                state => {
                    Thread.Sleep(100);
					_blnDataReceived = true;
					_tmrTimeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);
					_intRxLength = ((byte[])state).Length;
					ProcessMessage((byte[]) state);
					_blnNoFirmware = false;
					_blnInvalidSettings = false;
					return;
				}, bytMessage);
		}


		/// <summary>
		/// Gets a predefined response for debugging the firmware without a 
		/// unit present.
		/// </summary>
		/// <returns></returns>
		private string GetDebugResponse( byte[] bytMessage ) {
			return null;
		}


		/// <summary>
		/// Log the actual bytes transmitted and/or received to the selected 
		/// port.
		/// </summary>
		/// <param name="typ">Transaction type</param>
		/// <param name="bytData">The message bytes</param>
		/// <param name="intLength">Message length</param>
		private void LogTransaction(TransactionType typ, byte[] bytData, int intLength) {
			StreamWriter stm = null;
			string strDirectory = string.Empty;
			StringBuilder sb = null;

			try {

				//
				// Open the debug text file.
				//
				strDirectory = System.Configuration.ConfigurationManager.AppSettings["logsDirectory"];
				if (strDirectory.Contains("~")) {
					strDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments) + strDirectory.Substring(1, strDirectory.Length - 1);
				}

				if (!Directory.Exists(strDirectory)) {
					Directory.CreateDirectory(strDirectory);
				}

				//
				// This object only be used by one thread at a time.
				//
				lock (_objLockFileWrite) {

					if (File.Exists(strDirectory + "\\" + DEBUG_TRACE_FILENAME)) {

						// Append to the existing file.
						stm = File.AppendText(strDirectory + "\\" + DEBUG_TRACE_FILENAME);
					}
					else {

						// The file does not exist so create it
						stm = new StreamWriter(strDirectory + "\\" + DEBUG_TRACE_FILENAME);
					}

					// Each entry is the direction name followed by every byte as bracketed hex,
					// for example "[3A][01]", and then a blank line.
					sb = new StringBuilder(typ + "\r\n");

					for ( int intCount = 0; intCount < intLength; intCount++ ) {
						sb.Append("[");
						sb.AppendFormat("{0:X2}", bytData[intCount]);
						sb.Append("]");
					}
					sb.Append("\r\n\r\n");

					// Write to the file
					stm.Write(sb.ToString());

					// Close the stream writer
                    stm.Close();
				}
            }
			catch ( Exception ex) {
				clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}


		/// <summary>
		/// Open the COM port that we're trying to communicate on.
		/// </summary>
		private void OpenPort() {
			clsLogging log = clsLogging.Instance(ref _sfkState);

			try {
				log.LogMessage("clsCommunications - OpenPort: Opening Port ...");
				_port.Open();
				// Bytes left over from an earlier session are discarded so that they are not taken
				// as part of the next reply.
				_port.DiscardInBuffer();
				_port.DiscardOutBuffer();
				log.LogMessage("clsCommunications - OpenPort: Port Open: " + ( _port.IsOpen ? "true" : "false"));
			}
			catch ( IOException ex ) { 
				log.LogMessage("clsCommunications - Exception: " + ex.Message);
				clsEventLog.WriteError( ref _sfkState, ex, string.Empty);
			}
			catch ( Exception ex ) {
				log.LogMessage("clsCommunications - Exception: " + ex.Message);
				clsEventLog.WriteError( ref _sfkState, ex, string.Empty );
			}
		}


		/// <summary>
		/// Handles receipt of the messages that have been read in.  The bytes are
		/// accumulated until the expected response length is reached, then the
		/// checksum of the message is checked for accuracy if requested.
		/// </summary>
		/// <param name="bytData">Data received</param>
		private void ProcessMessage(byte[] bytData) {
			clsLogging log = clsLogging.Instance(ref _sfkState);
			StringBuilder sb = null;
			byte[] bytMessage = null;
			byte[] bytDat = null;

			try {

				log.LogMessage("clsCommunications - ProcessMessage: Processing Message ... ");

				try {
					// This throws if the accumulated bytes would run past the 512-byte receive
					// buffer. The port is closed first, and the rethrow reaches the outer catch,
					// which raises ErrorOccurred.
					Buffer.BlockCopy(bytData, 0, _bytRxMessage, _intOffset, bytData.Length);
				}
				catch {
					StopCommunications();
					throw;
				}
				_intOffset += bytData.Length;


				sb = new StringBuilder("clsCommunications - Data Received: ");
				foreach ( byte bytX in bytData ) {
					sb.AppendFormat("{0:X2}", bytX);
					sb.Append(" ");
				}

				//
				// Determine if the unit has sent ERROR for communication faults
				//
				if ( _intOffset == bytData.Length && bytData[(int) COMMANDS.NONE] == (int) COMMANDS.COM_ERR ) {
					if ( ErrorReceived != null ) {
						ErrorReceived.Invoke(_clsResources.FindResourceString("Communications:ErrorOccurred"));
					}
				}


				//
				// Determine if the unit has sent TIMEOUT for communicaton faults
				//
				else if ( _intOffset == bytData.Length && bytData[(int) COMMANDS.NONE] == (int) COMMANDS.TIME_OUT ) {
					if ( ErrorReceived != null ) {
						ErrorReceived.Invoke(_clsResources.FindResourceString("Communications:TimeoutOccurred"));
					}
				}

				//
				// Process the message
				//
				else {
					log.LogMessage(sb.ToString());

					//
					// Determine if the received message length 
					// exceeded the buffer size.  If it did then
					// we want to back off the calculated receive 
					// message length so we don't blow through the end of
					// the array.
					//
					if ( _intRxLength > _bytRxMessage.Length ) {
						_intRxLength = _bytRxMessage.Length;
					}


					//
					// Determine if the full message has been received.  If
					// it has we can start processing the message, otherwise
					// we have to wait for the full message
					//
					if ( _intRxLength >= _intExpectedResponseLength ) {
						log.LogMessage("clsCommunications - ProcessMessage: Full message received ... ");
						sb = new StringBuilder("clsCommunications - Full Message: ");
						for ( int intC = 0; intC < _intRxLength; intC++ ) {
							sb.AppendFormat("{0:X2}", _bytRxMessage[intC]);
							sb.Append(" ");
						}

						log.LogMessage(sb.ToString());

						//
						// Log the data to the log file specified
						//
						LogTransaction(TransactionType.RECEIVE, _bytRxMessage, _intRxLength);

						//
						// Parse the message.
						//
						if ( _blnVerifyChecksum ) {
							// The last received byte is taken as the checksum and the bytes before
							// it as the data. For a 5-byte reply, 4 bytes are summed and compared
							// with byte 5. _intRxLength is at least 1 here whenever at least one
							// byte was read.
							bytMessage = new byte[_intRxLength - 1];
							Buffer.BlockCopy(_bytRxMessage, 0, bytMessage, 0, bytMessage.Length);

							log.LogMessage("clsCommunications - ProcessMessage: Verifying Checksum ... ");
							if ( VerifyChecksum(bytMessage, _bytRxMessage[_intRxLength -1]) ) {
								log.LogMessage("clsCommunications - ProcessMessage: Checksum verification passed ... ");
								_blnMessageSent = false;

								// The listener receives a new array of exactly _intRxLength bytes,
								// including the checksum byte, so it never sees the reusable
								// receive buffer.
								if ( DataReceived != null ) {

									// Messages coming back vary in length.
									bytDat = new byte[_intRxLength];
									Buffer.BlockCopy(_bytRxMessage, 0, bytDat, 0, bytDat.Length);
									DataReceived.Invoke(bytDat);
								}
							}
							else {
								log.LogMessage("clsCommunications - ProcessMessage: Checksum verification failed ... ");
								log.LogMessage("clsCommunications - ProcessMessage: Resending Message ... ");

								//
								// Save the previous message,  and transmit the old message
								//
								Buffer.BlockCopy(_bytTxMessage, 0, _bytPreviousTxMessage, 0, _bytTxMessage.Length);
								_intPreviousTxLength = _intTxLength;

								ResendMessage();
							}
						}
						else {
							_blnMessageSent = false;

							if ( DataReceived != null ) {

								// Messages coming back vary in length.
								bytDat = new byte[_intRxLength];
								Buffer.BlockCopy(_bytRxMessage, 0, bytDat, 0, bytDat.Length);
								DataReceived.Invoke(bytDat);
							}
						}


					}
					else {
						log.LogMessage("clsCommunications - ProcessMessage: Received " + _intRxLength + " of " + _intExpectedResponseLength + " bytes.");
						_blnDataReceived = false;

						//
						// We haven't received the expected response.
						// Wait for the timeout or the entire response length.
						//
						_tmrTimeoutTimer.Change(_intTimeoutTime, _intTimeoutTime);

					}
				}
			}
			catch ( Exception ex ) {
				StopCommunications();
				log.LogMessage("clsCommunications - ProcessMessage - Exception: " + ex.Message);
				clsEventLog.WriteError(ref _sfkState, ex, string.Empty);

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(ex.Message);
				}
			}
		}


		/// <summary>
		/// Handle the resending of a message as a result of the checksum being 
		/// mismatched.
		/// </summary>
		private void ResendMessage() {
			clsLogging log = clsLogging.Instance(ref _sfkState);
			StringBuilder sb = null;

			try {

				log.LogMessage("clsCommunications - ResendMessage: Resending message ... ");

				//
				// Reset the receive state before transmitting.
				//
				_blnDataReceived = false;
				_intRetries = 0;
				_intRxLength = 0;

				ClearBuffers(true, true);
				Buffer.BlockCopy(_bytPreviousTxMessage, 0, _bytTxMessage, 0, _bytPreviousTxMessage.Length);
				_intTxLength = _intPreviousTxLength;

				//
				// Determine if we need to open the port
				//
				if ( !_port.IsOpen ) {
					OpenPort();
				}

				//
				// After we open make sure that it is still open.  This will
				// help against closing unit locations from causing a thrown exception.
				//
				if ( _port.IsOpen  ) {
					_port.Write(_bytTxMessage, 0, _intTxLength);
					_blnMessageSent = true;

					sb = new StringBuilder("clsCommunications - Resending message: ");
					for ( int intCount = 0; intCount < _intTxLength; intCount++ ) {
						sb.AppendFormat("{0:X2}", _bytTxMessage[intCount]);
						sb.Append(" ");
					}
					log.LogMessage(sb.ToString());

					_tmrTimeoutTimer.Change(_intTimeoutTime, _intTimeoutTime);
				}
				else {
					if ( ErrorOccurred != null ) {
						ErrorOccurred.Invoke(_clsResources.FindResourceString("Communications:ErrorOpeningPort").Replace("PORT_NAME", _strCOMPort));
					}
				}
			}
			catch ( IOException ex ) {
				StopCommunications();
				log.LogMessage("clsCommunications - ResendMessage - IOException: " + ex.Message);
				clsEventLog.WriteError( ref _sfkState, ex, string.Empty );

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(ex.Message);
				}

			}
			catch ( UnauthorizedAccessException ex ) {
				StopCommunications();
				log.LogMessage("clsCommunications - ResendMessage - UnauthorizedAccessException: " + ex.Message);
				clsEventLog.WriteError(ref _sfkState, ex, string.Empty);

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(_clsResources.FindResourceString("Communications:UnauthorizedAccess").Replace("PORT_NAME", _strCOMPort));
				}
			}
			catch ( Exception ex ) {
				StopCommunications();
				log.LogMessage("clsCommunications - ResendMessage - Exception: " + ex.Message);
				clsEventLog.WriteError( ref _sfkState, ex, string.Empty );

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(ex.Message);
				}
			}
		}


		/// <summary>
		/// Sends a message to the COM port.  This is an asynchronous method.
		/// </summary>
		/// <param name="bytMessage">Entire message to send to the unit.</param>
		/// <param name="intExpectedResponseLength">Expected response meseage length.</param>
		/// <param name="blnVerifyChecksum">Flag indicating if the checksum should be verified.</param>
		public void Send(byte[] bytMessage, int intExpectedResponseLength, bool blnVerifyChecksum) {
			clsLogging log = clsLogging.Instance(ref _sfkState);

			try {

				log.LogMessage("clsCommunications - Send: Sending message ... ");

				//
				// Record the state so when the timeout occurs we know where we are at
				// and what we should do.
				//
				_steState = STATE.STATE_SEND_MESSAGE;
				_intExpectedResponseLength = intExpectedResponseLength;
				_blnVerifyChecksum = blnVerifyChecksum;

				SendMessage(bytMessage);
			}
			catch ( Exception ex ) {
				clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}


		/// <summary>
		/// Sends a message to the COM port.
		/// </summary>
		/// <param name="bytMessage"></param>
		private void SendMessage(byte[] bytMessage) {
			clsLogging log = clsLogging.Instance(ref _sfkState);
			StringBuilder sb = null;

			try {

				log.LogMessage("clsCommunications - SendMessage: Sending message ... ");

				//
				// Reset the receive state before transmitting.
				//
				_blnDataReceived = false;
				_intRetries = 0;
				_intRxLength = 0;

				//
				// Clear the transmit and receive buffers.
				//
				ClearBuffers(true, true);
				// Messages longer than TX_BUFFER (64 bytes) make this throw; the exception is
				// handled by the general catch, which closes the port.
				Buffer.BlockCopy(bytMessage, 0, _bytTxMessage, 0, bytMessage.Length);
				_intTxLength = bytMessage.Length;

				//
				// Determine if we need to open the port
				//
				if (_port == null)
				{
					//Just in case we had to re-create the serial port object, call the Start Communications method, which takes care of everything.
					StartCommunications();
				}
				else if (!_port.IsOpen)
				{
					//Serial port object exists, but is not open.
					OpenPort();
				}
				else
				{
					//Serial port object exists and is open. Clear both buffers and go.
					_port.DiscardInBuffer();
					_port.DiscardOutBuffer();
				}

				//
				// After we open make sure that it is still open.  This will
				// help against closing unit locations from causing a thrown exception.
				//
				if ( _port.IsOpen  ) {
					_port.Write(_bytTxMessage, 0, _intTxLength);
					_blnMessageSent = true;

					sb = new StringBuilder("clsCommunications - Sending message: ");
					for ( int intCount = 0; intCount < _intTxLength; intCount++ ) {
						sb.AppendFormat("{0:X2}", _bytTxMessage[intCount]);
						sb.Append(" ");
					}

					//
					// Log the transaction to a log file
					//
					LogTransaction(TransactionType.TRANSMIT, _bytTxMessage, _intTxLength);
					log.LogMessage(sb.ToString());

					// The timer is started only after a successful write; if the port is not open,
					// ErrorOccurred is raised and no retry takes place.
					_tmrTimeoutTimer.Change(_intTimeoutTime, _intTimeoutTime);
				}
				else {
					if ( ErrorOccurred != null ) {
						ErrorOccurred.Invoke(_clsResources.FindResourceString("Communications:ErrorOpeningPort").Replace("PORT_NAME", _strCOMPort));
					}
				}
			}
			catch ( IOException ex ) {
				StopCommunications();
				log.LogMessage("clsCommunications - SendMessage - IOException: " + ex.Message);
				clsEventLog.WriteError(ref _sfkState, ex, string.Empty);

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(ex.Message);
				}

			}
			catch ( UnauthorizedAccessException ex ) {
				StopCommunications();
				log.LogMessage("clsCommunications - SendMessage - UnauthorizedAccessException: " + ex.Message);
				clsEventLog.WriteError(ref _sfkState, ex, string.Empty);

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(_clsResources.FindResourceString("Communications:UnauthorizedAccess").Replace("PORT_NAME", _strCOMPort));
				}
			}
			catch ( Exception ex ) {
				StopCommunications();
				log.LogMessage("clsCommunications - SendMessage - Exception: " + ex.Message);
				clsEventLog.WriteError(ref _sfkState, ex, string.Empty);

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(ex.Message);
				}
			}
		}


		/// <summary>
		/// Sends a message to the COM port.  This syncronous method.
		/// </summary>
		/// <param name="bytMessage">Entire message to send to the unit.</param>
		/// <param name="intExpectedResponseLength">Expected response meseage length.</param>
		/// <param name="blnVerifyChecksum">Flag indicating if the checksum should be verified.</param>
		public byte[] SendSync(byte[] bytMessage, int intExpectedResponseLength, bool blnVerifyChecksum) {
			Classes.Helpers.clsSynchronousCommunications sync = null;
			byte[] bytRet = null;

			sync = new Classes.Helpers.clsSynchronousCommunications(ref _sfkState, this);
			// This blocks on the helper, which drives this same instance; the shown code has no
			// lock against an overlapping Send.
			bytRet = sync.Send(bytMessage, intExpectedResponseLength, blnVerifyChecksum);

			return bytRet;
		}



		/// <summary>
		/// Open the Com Port.
		/// </summary>
		public void StartCommunications() {
			clsLogging log = clsLogging.Instance( ref _sfkState );

			try {
				log.LogMessage("clsCommunications - StartCommunications: Starting Communications ...");
				if ( _port == null ) {
					CreateSerialPortObject();
				}
				OpenPort();
				log.LogMessage("clsCommunications - StartCommunications: Port Open: " + ( _port.IsOpen ? "true" : "false" ) );
			}
			catch ( Exception ex ) {
				clsEventLog.WriteError( ref _sfkState, ex, string.Empty );
				clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}


		/// <summary>
		/// Stop Communication with the COM port by closing it and      
		/// unhooking all events associated with it.       
		/// </summary>
		public void StopCommunications() {
			clsLogging log = clsLogging.Instance(ref _sfkState);

			try {
				if ( _port != null ) {
					log.LogMessage("clsCommunications - StopCommunications: Closing Port ...");
					// Close followed by Dispose releases the port. _port is set to null so that
					// the next Send or StartCommunications creates a fresh object.
					_port.Close();

					_port.DataReceived -= new SerialDataReceivedEventHandler(this.SerialPort_DataReceived);
					_port.ErrorReceived -= new SerialErrorReceivedEventHandler(this.SerialPort_ErrorReceived);

					_port.Dispose();
					_port = null;
				}
			}
			catch ( IOException ex ) {
				log.LogMessage("clsCommunications - StopCommunications - IOException: " + ex.Message);
				clsEventLog.WriteError( ref _sfkState, ex, string.Empty );

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(ex.Message);
				}

			}
			catch ( UnauthorizedAccessException ex ) {
				log.LogMessage("clsCommunications - StopCommunications - UnauthorizedAccessException: " + ex.Message);
				clsEventLog.WriteError( ref _sfkState, ex, string.Empty );

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(_clsResources.FindResourceString("Communications:UnauthorizedAccess").Replace("PORT_NAME", _strCOMPort));
				}
			}
			catch ( Exception ex ) {
				log.LogMessage("clsCommunications - StopCommunications - Exception: " + ex.Message);
				clsEventLog.WriteError( ref _sfkState, ex, string.Empty );

				if ( ErrorOccurred != null ) {
					ErrorOccurred.Invoke(ex.Message);
				}
			}
        }


		/// <summary>
		/// Verify the checksum that we just received is accurate.
		/// </summary>
		/// <param name="bytData">Data</param>
		/// <param name="bytChecksum">Checksum</param>
		/// <returns>true if the checksum is accurate, false otherwise</returns>
		public bool VerifyChecksum(byte[] bytData, byte bytChecksum) {
			bool blnValid = false;
			clsLogging log = clsLogging.Instance(ref _sfkState);
			byte bytTempChecksum = 0;

			try {
				log.LogMessage("clsCommunications - VerifyChecksum: Verifying Checksum ... ");

				// The sum is kept in a byte, so it wraps modulo 256. For example, 0xF0 + 0x20 =
				// 0x110, which is stored as 0x10. Only the low eight bits are compared with
				// bytChecksum. An empty array gives 0.
				foreach ( byte bytX in bytData ) {
					bytTempChecksum += bytX;
				}

				if ( bytTempChecksum == bytChecksum ) {
					blnValid = true;
					log.LogMessage("clsCommunications - VerifyChecksum: Checksum is valid ... ");
				}
				else {
					log.LogMessage("clsCommunications - VerifyChecksum: Checksum is not valid ... ");
				}
			}
			catch ( Exception ex ) {
				clsEventLog.WriteError( ref _sfkState, ex, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}

			return blnValid;
		}
	}
}
