/*
 * Writes timestamped text lines to a per-application log file on a background thread, so callers
 * only queue strings and never wait on disk I/O. Instance builds one logger lazily: it takes the
 * file name from the executable, the directory from the logsDirectory app setting, and deletes any
 * log left by an earlier logger. LogMessage and LogSettings check EnableLogging in the shared
 * state, add lines to a queue while holding objLockQueue, and signal _mreLogData. The Logging
 * thread wakes on that event, writes every queued line through WriteLine and clears the queue
 * under the same lock. Dispose signals _mreAbort and clears the running flag to end the thread,
 * and releases the static instance so a later Instance call builds a new logger. Errors in the
 * queuing, draining and writing methods go to clsErrorHandling.HandleErrors with the shared state
 * and are not rethrown.
 */
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Threading;

using Eset = ESetIII.Classes.BaseClasses.clsBRARIMEXBase;

using VelriZa.ErrorHandling;
using VelriZa.State;

namespace ESetIII.Classes
{
    //-----------------------------------------------------------------------------------
    /// <summary>
    /// Asynchronous file logging for the application.
    /// </summary>
    //-----------------------------------------------------------------------------------
    public class clsLogging : IDisposable
    {
        //******************************
        //** PRIVATE SHARED VARIABLES **
        //******************************
        private static volatile clsLogging _instance = null;
        /// <summary>
        /// Lock used only by Instance, so two threads that both see a null _instance cannot each
        /// construct a logger.
        /// </summary>
        private static object _syncRoot = new Object();

        //***********************
        //** PRIVATE VARIABLES **
        //***********************

        private string _strLogFileName = string.Empty;
        /// <summary>
        /// Directory part of the log path, with no trailing separator; the constructor,
        /// CompleteLogPath and WriteLine each join it to the file name with one backslash and the
        /// .log extension.
        /// </summary>
        private string _strLogFileDirectory = string.Empty;

        /// <summary>
        /// Shared application state: read for EnableLogging and Version, passed by reference to
        /// HandleErrors, and set to null by Dispose.
        /// </summary>
        private clsState _sfkState;

        /// <summary>
        /// Milliseconds the logging thread waits on its events before it rechecks _blnRunning. A
        /// cleared flag is therefore noticed within about this long even when no event is
        /// signalled.
        /// </summary>
        private const int WAIT_HANDLE_TIMEOUT = 100;

        /// <summary>
        /// Set once by Dispose(bool), so repeated Dispose calls do nothing more.
        /// </summary>
        private bool _blnDisposed;
        /// <summary>
        /// Loop condition of the logging thread; cleared by Dispose, and by the thread itself when
        /// it sees the abort event.
        /// </summary>
        private bool _blnRunning;

        /// <summary>
        /// Signalled by Dispose to stop the logging thread. Being manual reset, it stays set until
        /// the thread resets it.
        /// </summary>
        private ManualResetEvent _mreAbort;
        /// <summary>
        /// Signalled after each enqueue. Being manual reset, several Sets before the thread wakes
        /// collapse into one drain pass, and that pass writes every line queued so far.
        /// </summary>
        private ManualResetEvent _mreLogData;

        /// <summary>
        /// Backing store for queued lines; all reads and writes go through _queSynchronized.
        /// </summary>
        private Queue _queLogData;
        /// <summary>
        /// The synchronized wrapper makes single Enqueue and Clear calls atomic. It does not make
        /// the enumerate-then-clear drain atomic, so objLockQueue is also taken.
        /// </summary>
        private Queue _queSynchronized;

        /// <summary>
        /// Lock shared by producers and the logging thread. Holding it for both enqueue and drain
        /// keeps a line from being added between the foreach and Clear, where it would be removed
        /// without being written.
        /// </summary>
        private object objLockQueue;

        /// <summary>
        /// Writer thread running Logging. It is not marked IsBackground, so it is a foreground
        /// thread and the process stays alive until its loop ends, normally through Dispose.
        /// </summary>
        private Thread _trdLoggingThread;

        //************************
        //** CONSTRUCTOR AND END **
        //************************
        private clsLogging(ref clsState sfkState)
        {
            // Builds the single logger: file name and directory, removal of the previous log,
            // queue and events, writer thread, then the version line. Instance is its caller,
            // inside _syncRoot.
            string strLogDirectory = string.Empty;

            // Stored first because LogMessage, called at the end of this constructor, reads
            // EnableLogging through it.
            _sfkState = sfkState;

            //Initializate the log file name with the path and executable name of this application.
            _strLogFileName = System.Windows.Forms.Application.ExecutablePath;
            // Keeps the text after the last backslash. With no backslash, LastIndexOf returns -1
            // and the whole path is kept. Example: a path ending in \Tools\Meter.Setup.exe becomes
            // Meter.Setup.exe.
            _strLogFileName = _strLogFileName.Substring(_strLogFileName.LastIndexOf('\\') + 1);
            // Cuts at the last dot only, so Meter.Setup.exe becomes Meter.Setup. Appending " Log"
            // gives Meter.Setup Log, and the file becomes Meter.Setup Log.log.
            _strLogFileName = _strLogFileName.Substring(0, _strLogFileName.LastIndexOf(".")) + " Log";

            //Get the Log Directory Path
            strLogDirectory = System.Configuration.ConfigurationManager.AppSettings["logsDirectory"];

            // AppSettings returns null for a missing key, so logsDirectory must be configured for
            // Contains to run. If the value holds a tilde anywhere, its first character is dropped
            // and the rest is appended to the common documents folder. Example: ~\Logs becomes
            // that folder followed by \Logs. The tilde is therefore expected first, followed by a
            // backslash.
            if (strLogDirectory.Contains("~"))
                strLogDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments) + strLogDirectory.Substring(1, strLogDirectory.Length - 1);

            // The directory is not created here; WriteLine creates it on the first write. Deleting
            // the old file below means each new logger starts with an empty log.
            _strLogFileDirectory = strLogDirectory;

            //If there was an older logfile, delete it
            if (File.Exists(_strLogFileDirectory + "\\" + _strLogFileName + ".log"))
                File.Delete(_strLogFileDirectory + "\\" + _strLogFileName + ".log");

            //Initializate the logging queue
            _queLogData = new Queue();
            // Queue.Synchronized wraps the same queue instance, so both fields see one set of
            // items.
            _queSynchronized = Queue.Synchronized(_queLogData);

            // Must exist before the thread starts, and before LogMessage at the end of this
            // constructor locks on it.
            objLockQueue = new object();

            // Now the logging thread must be wakeup, so create the corresponding events for this thread.
            _mreAbort = new ManualResetEvent(false);
            // Both events start unsignalled, so the thread blocks until a line or an abort
            // arrives, or the timeout passes.
            _mreLogData = new ManualResetEvent(false);

            // Set before Start so the thread's while loop does not exit at once.
            _blnRunning = true;

            _trdLoggingThread = new Thread(new ThreadStart(Logging));
            // The thread may not be waiting yet when the version line is queued. That does not
            // matter: _mreLogData stays set until reset, so the next WaitAny still returns 1.
            _trdLoggingThread.Start();

            // First entry of each new log; queued only when EnableLogging is true.
            LogMessage("Application Version: " + sfkState.Version);
        }

        /// <summary>
        /// Second private constructor. It takes state, file name and directory from an existing
        /// logger but builds its own queue, lock and events. It does not delete the current log
        /// file.
        /// </summary>
        private clsLogging(clsLogging logging)
        {
            // The same state object as the source logger, so both see one EnableLogging value.
            _sfkState = logging._sfkState;

            //Initializate the log file name with the path and executable name of this application.
            _strLogFileName = logging._strLogFileName;
            _strLogFileDirectory = logging._strLogFileDirectory;

            //Initializate the logging queue
            _queLogData = new Queue();
            // A separate queue per object; lines queued here are never seen by the source logger's
            // thread.
            _queSynchronized = Queue.Synchronized(_queLogData);

            objLockQueue = new object();

            // Now the logging thread must be wakeup, so create the corresponding events for this thread.
            _mreAbort = new ManualResetEvent(false);
            _mreLogData = new ManualResetEvent(false);

            _blnRunning = true;

            _trdLoggingThread = new Thread(new ThreadStart(Logging));

            // Queues the version line into this object's own queue.
            LogMessage("Application Version: " + _sfkState.Version);
        }
        //*******************
        //** DISPOSE METHOD**
        //*******************
        public void Dispose()
        {
            //Call Real Dispose Method
            //True should be passed only when called by a user, cause it has intenal managed resources
            Dispose(true);

            //Tell GC Not to Call The Finalized Method Of This Instance
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The body runs once; the disposing argument is not consulted. Setting both the flag and
        /// _mreAbort gives the thread two ways to stop. The event wakes a waiting thread at once,
        /// and the flag is seen at the next loop test after a drain pass or timeout.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_blnDisposed)
            {
                _blnRunning = false;
                _mreAbort.Set();

                // Clearing the static reference lets the next Instance call construct a new
                // logger. That logger deletes the log file again and starts its own thread.
                _instance = null;
                _sfkState = null;

                // Marks the object so later calls skip the body.
                _blnDisposed = true;
            }
        }

        //**********************
        //** PUBLIC PROPERTIES**
        //**********************
        // Makes operation thread-safe
        public static clsLogging Instance(ref clsState sfkState)
        {
            //If instance is created, do not create a new one.
            if (_instance == null)
            {
                //Lock the non instantiated object
                lock (_syncRoot)
                {
                    //CHECK FOR INSTANCE
                    if (_instance == null)
                        _instance = new clsLogging(ref sfkState);
                }
            }

            // Double-checked locking. The outer test avoids taking _syncRoot once the logger
            // exists, and the inner test stops a thread that waited on the lock from building a
            // second one. _instance is volatile so readers see the finished object. sfkState is
            // used only on the call that creates the logger; later calls return the existing one
            // and ignore it.
            return _instance;
        }

        public string Filename
        {
            // Name without directory or extension, such as Meter.Setup Log.
            get { return _strLogFileName; }
        }

        public string LogDirectory
        {
            // As resolved in the constructor, with any leading tilde already replaced.
            get { return _strLogFileDirectory; }
        }

        public string CompleteLogPath
        {
            // Same path expression used by the constructor and WriteLine; a change to the naming
            // must be made in all three.
            get { return _strLogFileDirectory + "\\" + _strLogFileName + ".log"; }
        }

        //*************
        //**METHODS  **
        //*************
        private void Logging()
        {
            ManualResetEvent[] mreEvents = null;

            try
            {
                // Order matters: when both handles are signalled, WaitAny returns the lowest
                // index. Abort (0) is therefore chosen over pending data (1).
                mreEvents = new ManualResetEvent[2];

                mreEvents[0] = _mreAbort;
                mreEvents[1] = _mreLogData;

                while (_blnRunning)
                {
                    // Blocks up to WAIT_HANDLE_TIMEOUT ms and returns 0, 1 or
                    // WaitHandle.WaitTimeout.
                    int nEvent = System.Threading.WaitHandle.WaitAny(mreEvents, WAIT_HANDLE_TIMEOUT, false);

                    switch (nEvent)
                    {
                        case 0:
                            {
                                // Reset together with clearing the flag, so the while test fails
                                // and the thread returns.
                                _mreAbort.Reset();
                                _blnRunning = false;
                                break;
                            }
                        case 1:
                            {
                                // Reset before draining. If a producer enqueues and sets the event
                                // after this point, the next WaitAny returns 1 again. Resetting
                                // after the drain could instead clear a signal whose lines were
                                // never written.
                                _mreLogData.Reset();
                                // Producers take this same lock to enqueue, so foreach and Clear
                                // see one fixed set of lines, in the order they were queued.
                                // LogMessage and LogSettings callers block while this pass writes
                                // to disk.
                                lock (objLockQueue)
                                {
                                    //Execute the logging of every item in the queue
                                    foreach (string strData in _queSynchronized)
                                        WriteLine(strData);

                                    // Removes only the lines the foreach just wrote, since no
                                    // enqueue can run while the lock is held.
                                    _queSynchronized.Clear();
                                }
                                break;
                            }
                        case System.Threading.WaitHandle.WaitTimeout:
                            {
                                // Timeout only returns to the loop test, so a cleared _blnRunning
                                // ends the thread even without the abort event.
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that reaches here has left the loop, so the thread ends after
                // reporting. Write failures are caught inside WriteLine and do not reach this
                // handler.
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Producer side: the text is timestamped when queued, not when written, and the call
        /// returns before the line reaches disk.
        /// </summary>
        public void LogMessage(string strMessage)
        {
            try
            {
                // With EnableLogging false, nothing is queued and the event is not signalled. The
                // cast requires ApplicationSpecific to be a clsApplicationSpecificState; any other
                // type throws InvalidCastException, which the catch below reports.
                if (((clsApplicationSpecificState)_sfkState.ApplicationSpecific).EnableLogging)
                {
                    // Uses a 12-hour clock with a designator: 14:07:09.123 is written as 02:07:09
                    // 123 PM, after day/month/year. The / separators and the AM/PM text come from
                    // the current culture, and no time zone is recorded.
                    lock (objLockQueue)
                        _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - " + strMessage);

                    // Signalled after the enqueue completes, so the thread finds the line when it
                    // takes the lock.
                    _mreLogData.Set();
                }
            }
            catch (Exception ex)
            {
                // Failures are reported, not thrown, so logging never interrupts the caller.
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Queues a fixed block of setting lines taken from cls. The typ argument, not
        /// cls.ControlType, chooses the block. The whole block is enqueued under one lock so no
        /// LogMessage line lands inside it, and one Set covers it.
        /// </summary>
        public bool LogSettings(clsSettings cls, Eset.ControlTypes typ)
        {
            bool blnReturn = false;

            try
            {
                // Same EnableLogging gate and cast as LogMessage.
                if (((clsApplicationSpecificState)_sfkState.ApplicationSpecific).EnableLogging)
                {
                    lock (objLockQueue)
                    {
                        // A control type not listed here queues nothing, yet the event is still
                        // set, which gives the thread an empty pass.
                        switch (typ)
                        {
                            // Single-phase blocks hold the heading plus 15 phase settings, 16
                            // lines in all. Each line reads DateTime.Now separately, so timestamps
                            // inside one block can differ by milliseconds.
                            case Eset.ControlTypes.SINGLE_PHASE_MVI:
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type is set to single phase MVI");
                                // Each value is wrapped in double quotes, so empty or space-padded
                                // text shows in the log. A null property throws at its ToString.
                                // Lines already queued stay in the queue and are written on the
                                // next signalled pass.
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type: \"" + cls.ControlType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Adder: \"" + cls.Adder.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Name: \"" + cls.CurveName.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Number: \"" + cls.CurveNumber.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Type: \"" + cls.CurveType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Divisor: \"" + cls.Divisor.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Inrush Active Time: \"" + cls.InrushActiveTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Inrush Minimum Trip Multiplier: \"" + cls.InrushMinimumTripMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Instantaneous Trip: \"" + cls.InstantaneousTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Minimum Response Time: \"" + cls.MinimumResponseTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Minimum Trip: \"" + cls.MinimumTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Multiplier: \"" + cls.Multiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - OC Disabled: \"" + cls.OCDisabled.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - OC TimeDelay: \"" + cls.OCTimeDelay.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Scaler: \"" + cls.Scaler.ToString() + "\"");
                                break;

                            // Same fields and order as the single-phase MVI block; only the
                            // heading text differs.
                            case Eset.ControlTypes.SINGLE_PHASE_V2:
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type is set to single phase v2 ");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type: \"" + cls.ControlType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Adder: \"" + cls.Adder.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Name: \"" + cls.CurveName.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Number: \"" + cls.CurveNumber.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Type: \"" + cls.CurveType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Divisor: \"" + cls.Divisor.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Inrush Active Time: \"" + cls.InrushActiveTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Inrush Minimum Trip Multiplier: \"" + cls.InrushMinimumTripMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Instantaneous Trip: \"" + cls.InstantaneousTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Minimum Response Time: \"" + cls.MinimumResponseTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Minimum Trip: \"" + cls.MinimumTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Multiplier: \"" + cls.Multiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - OC Disabled: \"" + cls.OCDisabled.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - OC TimeDelay: \"" + cls.OCTimeDelay.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Scaler: \"" + cls.Scaler.ToString() + "\"");
                                break;

                            // Three-phase blocks add Reverse Fault Data and a Ground section with
                            // the GFI values, and Control Type is logged again under that heading:
                            // 34 lines in all.
                            case Eset.ControlTypes.THREE_PHASE_MVI:
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type is set to three phase MVI");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - ***** Phase Settings *****");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type: \"" + cls.ControlType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Adder: \"" + cls.Adder.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Name: \"" + cls.CurveName.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Number: \"" + cls.CurveNumber.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Type: \"" + cls.CurveType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Divisor: \"" + cls.Divisor.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Inrush Active Time: \"" + cls.InrushActiveTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Inrush Minimum Trip Multiplier: \"" + cls.InrushMinimumTripMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Instantaneous Trip: \"" + cls.InstantaneousTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Minimum Response Time: \"" + cls.MinimumResponseTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Minimum Trip: \"" + cls.MinimumTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Multiplier: \"" + cls.Multiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - OC Disabled: \"" + cls.OCDisabled.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - OC TimeDelay: \"" + cls.OCTimeDelay.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Reverse Fault Data: \"" + cls.ReverseFaultData.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Scaler: \"" + cls.Scaler.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - ***** Ground Settings *****");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type: \"" + cls.ControlType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Adder: \"" + cls.GFIAdder.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI CurveName: \"" + cls.GFICurveName.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Curve Number: \"" + cls.GFICurveNumber.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Curve Type: \"" + cls.GFICurveType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Disabled: \"" + cls.GFIDisabled.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Divisor: \"" + cls.GFIDivisor.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Inrush Active Time: \"" + cls.GFIInrushActiveTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Inrush Minimum Trip Multiplier: \"" + cls.GFIInrushMinimumTripMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI InstantaneousTrip: \"" + cls.GFIInstantaneousTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Minimum Response Time: \"" + cls.GFIMinimumResponseTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Minimum Trip: \"" + cls.GFIMinimumTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Multiplier: \"" + cls.GFIMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI TimeDelay: \"" + cls.GFITimeDelay.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Scaler: \"" + cls.GFIScaler.ToString() + "\"");
                                break;

                            // Same 34 lines as the three-phase MVI block apart from the heading.
                            case Eset.ControlTypes.THREE_PHASE_V2:
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type is set to three phase V2");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - ***** Phase Settings *****");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type: \"" + cls.ControlType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Adder: \"" + cls.Adder.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Name: \"" + cls.CurveName.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Number: \"" + cls.CurveNumber.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Type: \"" + cls.CurveType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Divisor: \"" + cls.Divisor.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Inrush Active Time: \"" + cls.InrushActiveTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Inrush Minimum Trip Multiplier: \"" + cls.InrushMinimumTripMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Instantaneous Trip: \"" + cls.InstantaneousTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Minimum Response Time: \"" + cls.MinimumResponseTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Minimum Trip: \"" + cls.MinimumTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Multiplier: \"" + cls.Multiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - OC Disabled: \"" + cls.OCDisabled.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - OC TimeDelay: \"" + cls.OCTimeDelay.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Reverse Fault Data: \"" + cls.ReverseFaultData.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Scaler: \"" + cls.Scaler.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - ***** Ground Settings *****");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type: \"" + cls.ControlType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Adder: \"" + cls.GFIAdder.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI CurveName: \"" + cls.GFICurveName.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Curve Number: \"" + cls.GFICurveNumber.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Curve Type: \"" + cls.GFICurveType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Disabled: \"" + cls.GFIDisabled.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Divisor: \"" + cls.GFIDivisor.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Inrush Active Time: \"" + cls.GFIInrushActiveTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Inrush Minimum Trip Multiplier: \"" + cls.GFIInrushMinimumTripMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI InstantaneousTrip: \"" + cls.GFIInstantaneousTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Minimum Response Time: \"" + cls.GFIMinimumResponseTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Minimum Trip: \"" + cls.GFIMinimumTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Multiplier: \"" + cls.GFIMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI TimeDelay: \"" + cls.GFITimeDelay.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Scaler: \"" + cls.GFIScaler.ToString() + "\"");
                                break;

                            // Same 34 lines again; only the V3 heading differs.
                            case Eset.ControlTypes.THREE_PHASE_V3:
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type is set to three phase V3");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - ***** Phase Settings *****");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type: \"" + cls.ControlType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Adder: \"" + cls.Adder.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Name: \"" + cls.CurveName.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Number: \"" + cls.CurveNumber.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Curve Type: \"" + cls.CurveType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Divisor: \"" + cls.Divisor.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Inrush Active Time: \"" + cls.InrushActiveTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Inrush Minimum Trip Multiplier: \"" + cls.InrushMinimumTripMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Instantaneous Trip: \"" + cls.InstantaneousTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Minimum Response Time: \"" + cls.MinimumResponseTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Minimum Trip: \"" + cls.MinimumTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Multiplier: \"" + cls.Multiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - OC Disabled: \"" + cls.OCDisabled.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - OC TimeDelay: \"" + cls.OCTimeDelay.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Reverse Fault Data: \"" + cls.ReverseFaultData.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Scaler: \"" + cls.Scaler.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - ***** Ground Settings *****");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - Control Type: \"" + cls.ControlType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Adder: \"" + cls.GFIAdder.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI CurveName: \"" + cls.GFICurveName.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Curve Number: \"" + cls.GFICurveNumber.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Curve Type: \"" + cls.GFICurveType.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Disabled: \"" + cls.GFIDisabled.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Divisor: \"" + cls.GFIDivisor.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Inrush Active Time: \"" + cls.GFIInrushActiveTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Inrush Minimum Trip Multiplier: \"" + cls.GFIInrushMinimumTripMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI InstantaneousTrip: \"" + cls.GFIInstantaneousTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Minimum Response Time: \"" + cls.GFIMinimumResponseTime.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Minimum Trip: \"" + cls.GFIMinimumTrip.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Multiplier: \"" + cls.GFIMultiplier.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI TimeDelay: \"" + cls.GFITimeDelay.ToString() + "\"");
                                _queSynchronized.Enqueue(DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss fff tt") + " - GFI Scaler: \"" + cls.GFIScaler.ToString() + "\"");
                                break;
                        }

                    }

                    // One signal after the whole block.
                    _mreLogData.Set();
                }
            }
            catch (Exception ex)
            {
                // A throw part-way through the block leaves the earlier lines queued without this
                // call's signal.
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return blnReturn;
        }


        /// <summary>
        /// Opens the file, appends one line and closes it on every call, so the line is on disk
        /// when the call returns and no handle stays open between lines. Called only from the
        /// logging thread while objLockQueue is held.
        /// </summary>
        private void WriteLine(string strData)
        {
            StreamWriter swData = null;

            try
            {
                // An existing file is opened by AppendText in append mode with UTF-8 encoding.
                if (File.Exists(_strLogFileDirectory + "\\" + _strLogFileName + ".log"))
                    swData = File.AppendText(_strLogFileDirectory + "\\" + _strLogFileName + ".log");
                else
                {
                    // CreateDirectory also builds any missing parent folders.
                    if (!Directory.Exists(_strLogFileDirectory))
                        Directory.CreateDirectory(_strLogFileDirectory);

                    // The StreamWriter path constructor creates the file. It would overwrite an
                    // existing one, but this branch runs only when File.Exists was false.
                    swData = new StreamWriter(_strLogFileDirectory + "\\" + _strLogFileName + ".log");
                }

                swData.WriteLine(strData);

                // Close flushes the buffered line to disk and releases the handle.
                swData.Close();
            }
            catch (Exception ex)
            {
                // A failed write is reported and only that line is lost; the drain continues with
                // the next line, and Clear then removes it.
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                // Releases the handle when an exception skipped Close; Dispose after Close has no
                // further effect.
                if (swData != null)
                {
                    swData.Dispose();
                    swData = null;
                }
            }
        }
    }
}
