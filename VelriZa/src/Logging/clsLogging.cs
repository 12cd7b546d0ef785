/*
 * Background file logger shared as a single instance. Instance builds it from clsState; the
 * constructor deletes any old log file and starts a worker thread. LogMessage stamps each line
 * with the time, queues it and signals the worker, which wakes on that signal or on abort and
 * writes queued lines to the file, reporting its own failures to the event log. Dispose signals
 * abort, waits for the worker to end and clears the shared instance so a later Instance call
 * starts over.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

using VelriZa.ErrorHandling;
using VelriZa.Helpers;
using VelriZa.State;

namespace VelriZa.Logging
{
	[ComVisible(false)]
	public sealed class clsLogging : IDisposable
	{
		#region Variables and members
		/// <summary>
		/// Milliseconds the worker waits before re-checking _blnRunning.
		/// </summary>
		private const int WAIT_HANDLE_TIMEOUT = 100;
		private static volatile clsLogging _instance = null;
		private static object _syncRoot = new Object();

		private clsState _clsState;
		private bool _blnDisposed = false;
		private bool _blnRunning = false;
		private string _strLogFileName = string.Empty;
		private string _strLogFileDirectory = string.Empty;
		private ManualResetEvent _mreAbort; // Set to release the thread
		private ManualResetEvent _mreLogData; // Set when there item(s) in the queue
		private Queue _queLogData;
		/// <summary>
		/// Thread-safe wrapper over _queLogData; enumeration still needs objLockQueue, which both
		/// LogMessage and the worker take.
		/// </summary>
		private Queue _queSynchronized;

		private object objLockQueue;

		private Thread _trdLoggingThread; // Actually does the writing of the logging item
		#endregion

		private clsLogging(ref clsState state)
		{
			string strFilePath = string.Empty;
			string strLogFileDirectory = string.Empty;

			_clsState = state;

			// When logging is disabled or either name is empty, nothing below is set up and the
			// queue, events and thread stay null.
			if (!string.IsNullOrEmpty(_clsState.SystemLogFilename) && !string.IsNullOrEmpty(_clsState.LoggingDirectory) && state.EnableSystemLogging)
			{
				_strLogFileName = _clsState.SystemLogFilename;
				strLogFileDirectory = _clsState.LoggingDirectory;

				if (strLogFileDirectory.Contains("~"))
				{
					// Drops the first character and puts the common documents folder in its place,
					// so ~\Logs becomes the Logs folder under common documents.
					strLogFileDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + strLogFileDirectory.Substring(1, strLogFileDirectory.Length - 1);
				}

				_strLogFileDirectory = strLogFileDirectory;
				strFilePath = _strLogFileDirectory + "\\" + _strLogFileName;

				if (File.Exists(strFilePath))
				{
					File.Delete(strFilePath);
				}

				_queLogData = new Queue();
				_queSynchronized = Queue.Synchronized(_queLogData);
				objLockQueue = new object();

				_mreAbort = new ManualResetEvent(false);
				_mreLogData = new ManualResetEvent(false);
				_blnRunning = true;

				_trdLoggingThread = new Thread(Logging);
				_trdLoggingThread.Name = "Logging";
				_trdLoggingThread.Start();

				LogMessage("Application Version: " + _clsState.Version);
			}
		}

		/// <summary>
		/// Copies file settings from another instance and starts its own queue and thread, without
		/// checking EnableSystemLogging or deleting the file.
		/// </summary>
		private clsLogging(clsLogging logging)
		{
			_clsState = logging._clsState;
			_strLogFileName = logging._strLogFileName;
			_strLogFileDirectory = logging._strLogFileDirectory;

			if (!string.IsNullOrEmpty(_clsState.SystemLogFilename) && !string.IsNullOrEmpty(_clsState.LoggingDirectory))
			{
				_queLogData = new Queue();
				_queSynchronized = Queue.Synchronized(_queLogData);
				objLockQueue = new object();

				_mreAbort = new ManualResetEvent(false);
				_mreLogData = new ManualResetEvent(false);
				_blnRunning = true;

				_trdLoggingThread = new Thread(Logging);
				_trdLoggingThread.Name = "Logging";
				_trdLoggingThread.Start();

				LogMessage("Application Version: " + _clsState.Version);
			}
		}

		public void Dispose()
		{
			// Dispose of unmanaged resources.
			Dispose(true);

			// Suppress finalization.
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if (!_blnDisposed)
			{
				if (_blnRunning)
				{
					_blnRunning = false;
					_mreAbort.Set();

					// Wait for the thread to die
					while (_trdLoggingThread.IsAlive) { };

					if (_mreAbort != null)
					{
						_mreAbort.Dispose();
						_mreAbort = null;
					}

					if (_mreLogData != null)
					{
						_mreLogData.Dispose();
						_mreLogData = null;
					}
				}

				_instance = null;
				_clsState = null;

				_blnDisposed = true;
			}
		}

		/// <summary>
		/// state is used only on the first call; later calls return the existing logger. The
		/// volatile field and the second check under the lock stop two threads from both
		/// constructing one.
		/// </summary>
		public static clsLogging Instance(ref clsState state)
		{
			// Faster more secure singleton pattern for .NET 2.0
			if (_instance == null)
			{
				lock (_syncRoot)
				{
					if (_instance == null)
					{
						_instance = new clsLogging(ref state);
					}
				}
			}

			return _instance;
		}

		public string FileName
		{
			get { return _strLogFileName; }
		}

		public string LogDirectory
		{
			get { return _strLogFileDirectory; }
		}

		public string CompleteLogPath
		{
			get { return _strLogFileDirectory + "\\" + _strLogFileName; }
		}

		private void Logging()
		{
			int intIndex = 0;
			ManualResetEvent[] arrTheads = null;

			try
			{
				arrTheads = new ManualResetEvent[2];
				arrTheads[0] = _mreAbort;
				arrTheads[1] = _mreLogData;

				while (_blnRunning)
				{
					// WaitAny returns the lowest signalled index, so abort takes precedence over
					// pending data, and on abort the loop ends without draining the queue.
					intIndex = WaitHandle.WaitAny(arrTheads, WAIT_HANDLE_TIMEOUT, false);

					switch (intIndex)
					{
						case 0: // Abort
							_mreAbort.Reset();
							_blnRunning = false;
							break;
						case 1: // Log Data
							// Reset comes before draining, so a signal raised during the drain
							// leaves the event set for the next pass, which at worst finds an
							// empty queue.
							_mreLogData.Reset();

							lock (objLockQueue)
							{
								// The lock keeps LogMessage from enqueuing while this enumeration
								// runs, since changing a Queue during enumeration throws.
								foreach (object obj in _queSynchronized)
								{
									WriteLine((string)obj);
								}

								_queSynchronized.Clear();
							}
							break;
						case WaitHandle.WaitTimeout:
							// Do nothing we are waiting for a message to come in
							break;
					} // switch
				} // While
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _clsState, ex);
			}
		}

		public void LogMessage(string message, bool forceLogging = false)
		{
			try
			{
				if (_clsState.EnableSystemLogging || forceLogging)
				{
					// Format is day/month/year with a 12-hour clock, milliseconds and an AM/PM
					// marker.
					message = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - " + message;

					lock (objLockQueue)
					{
						_queSynchronized.Enqueue(message);
					}

					_mreLogData.Set();
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _clsState, ex);
			}
		}

		private void WriteLine(string data)
		{
			StreamWriter swLogFile = null;

			string strFilePath = "";

			try
			{
				strFilePath = _strLogFileDirectory + "\\" + _strLogFileName;

				// The file is opened and closed for each line; a missing directory is created
				// before the first write.
				if (File.Exists(strFilePath))
				{
					swLogFile = File.AppendText(strFilePath);
				}
				else
				{
					if (!Directory.Exists(_strLogFileDirectory))
					{
						Directory.CreateDirectory(_strLogFileDirectory);
					}

					swLogFile = new StreamWriter(strFilePath);
				}

				swLogFile.WriteLine(data);
				swLogFile.Close();
			}
			catch (Exception ex)
			{
				// A failed write loses that line and is reported to the event log; the worker
				// keeps running.
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _clsState, ex);
			}
			finally
			{
				if (swLogFile != null)
				{
					swLogFile.Dispose();
					swLogFile = null;
				}
			}
		}

	}
}
