/*
 * Drives a WPF progress dialog for a byte transfer, and its text and bar values reach the view
 * through PropertyChanged bindings. The caller sets TotalBytes and then reports running counts
 * through UpdateProgress. The first such call records the start time and starts a one-second
 * DispatcherTimer, whose tick works out elapsed time, bytes per second and estimated time left
 * from the shared count fields. The dialog ends through CloseProgressWindow, DisplayError, the
 * Abort button or the title bar, and State then tells the caller which of these happened.
 * CloseProgressWindow and DisplayError re-invoke themselves on the window's dispatcher when called
 * from another thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using VelriZa.State;
using VelriZa.ErrorHandling;
using ESetIII.Interfaces;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;

namespace ESetIII {
    public partial class frmProgress : Window, INotifyPropertyChanged, IView {
        #region General Variables

        /// <summary>
        /// Outcome read through State after the dialog closes. OK is the field's default value, so
        /// a run ended by CloseProgressWindow keeps it, while ABORTED and ERROR are set explicitly
        /// before the window closes.
        /// </summary>
        public enum STATE { OK, ABORTED, ERROR };

        /// <summary>
        /// Passed by ref into the event-log and error-handling calls in every catch block of this
        /// class.
        /// </summary>
        private clsState _sfkState;
        protected clsResources _clsResources;

        /// <summary>
        /// Latest cumulative count from UpdateProgress, read by the timer tick for speed and
        /// remaining time and by the TotalBytes setter when it rebuilds its text.
        /// </summary>
        private int _intBytesProcessed = 0;

        private string _strBytesProcessed = string.Empty;
        private string _strElapsedTime = string.Empty;
        private string _strEstimatedTime = string.Empty;
        private string _strFilename = string.Empty;
        private string _strOperation = string.Empty;
        private string _strTransferSpeed = string.Empty;

        /// <summary>
        /// Created in the constructor but started only by the first UpdateProgress; stopped on
        /// abort, error, completion and closing.
        /// </summary>
        private DispatcherTimer _tmrCalculationTimer;

        /// <summary>
        /// Backs AbortAllowed; true means the Abort button starts visible.
        /// </summary>
        private bool _blnAllowAbort = true;

        private int _intProgress;
        /// <summary>
        /// Guards the one-time start so that the start time and timer are set by the first
        /// UpdateProgress call only.
        /// </summary>
        private bool _blnStarted = false;
        private DateTime _dteStartTime;
        /// <summary>
        /// Starts at OK, the enum's zero value, until an abort, error or title-bar close changes
        /// it.
        /// </summary>
        private STATE _steState;
        private int _intTotalBytes;
        /// <summary>
        /// Whole bytes per second; keeps its last value whenever a tick cannot compute a new one.
        /// </summary>
        private int _intTransferSpeed;
        #endregion

        #region Constructors

        public frmProgress(ref clsState sfkState, ref clsResources clsResource) {
            InitializeComponent();

            _sfkState = sfkState;
            _clsResources = clsResource;

            // Placeholder texts from the resource table stay on screen until the first update or
            // tick replaces them.
            Operation = _clsResources.FindResourceString("Progress:Operation");
            BytesProcessed = _clsResources.FindResourceString("Progress:BytesProcessed");
            ElapsedTime = "00:00:00";
            EstimatedTime = _clsResources.FindResourceString("Progress:EstimatedTime");
            // _intTransferSpeed is still 0 here, so the first speed text reads "0" followed by the
            // unit string.
            TransferSpeed = _intTransferSpeed.ToString() + " " + _clsResources.FindResourceString("Progress:TransferSpeed");

            // These handlers are removed again in Form_Closing, so the window holds no
            // subscriptions after it closes.
            this.Loaded += new RoutedEventHandler(Form_Loaded);
            Closing += new CancelEventHandler(Form_Closing);
            btnAbort.Click += new RoutedEventHandler(Button_Click);
            _tmrCalculationTimer = new DispatcherTimer();
            // One second, the resolution at which elapsed time, speed and estimate are refreshed.
            _tmrCalculationTimer.Interval = new TimeSpan(0, 0, 0, 1, 0);
            _tmrCalculationTimer.Tick += new EventHandler(CalculationTimer_Tick);
        }
        #endregion

        #region Event Handlers

        protected void Button_Click(object sender, System.EventArgs e) {
            clsLogging.Instance(ref _sfkState);
            try {
                switch (((Button)sender).Name) {
                    case ("btnAbort"):
                        // State is set before DialogResult because setting DialogResult on the
                        // modal window closes it and runs Form_Closing, which changes State only
                        // while DialogResult is still null.
                        _steState = STATE.ABORTED;
                        _tmrCalculationTimer.Stop();
                        DialogResult = false;
                        break;
                    default:
                        // Any other sender ends up in the error handler, and the window stays
                        // open.
                        throw new Exception("Button_Click: Invalid Button Name");
                }
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        protected void CalculationTimer_Tick(object sender, EventArgs e) {
            TimeSpan ts;
            int intEstHours = 0;
            int intEstMins = 0;
            int intEstSecs = 0;

            try {
                // Measured from the time the first UpdateProgress call set.
                ts = DateTime.Now - _dteStartTime;
                ElapsedTime = ts.Hours.ToString("00") + ":" + ts.Minutes.ToString("00") + ":" + ts.Seconds.ToString("00");

                try {
                    // Integer division on whole seconds: 50000 bytes after 10 s gives 5000. During
                    // the first second the divisor is 0, so DivideByZeroException is swallowed and
                    // the speed keeps its previous value, 0 at the start.
                    _intTransferSpeed = _intBytesProcessed / (ts.Hours * 3600 + ts.Minutes * 60 + ts.Seconds);
                }
                catch { }

                TransferSpeed = _intTransferSpeed.ToString() + " " + _clsResources.FindResourceString("Progress:TransferSpeed");

                try {
                    // Float division does not throw. As an example, 150000 bytes left at 5000 B/s
                    // gives 30 s, shown as 00:00:30, and 7325 s splits into 2 h, (7325 - 7200) /
                    // 60 = 2 min and 5 s.
                    float fltEstTime = (float)(_intTotalBytes - _intBytesProcessed) / (float)_intTransferSpeed;
                    intEstHours = (int)(fltEstTime / 3600f);
                    intEstMins = (int)((fltEstTime - intEstHours * 3600) / 60);
                    intEstSecs = (int)(fltEstTime - intEstHours * 3600 - intEstMins * 60);

                    // Parts turn negative once the processed count exceeds the total; for instance
                    // -3.5 s leaves hours and minutes at 0 but seconds at -3, so the placeholder
                    // text is shown instead.
                    if (intEstHours >= 0 && intEstMins >= 0 && intEstSecs >= 0) {
                        EstimatedTime = intEstHours.ToString("00") + ":" + intEstMins.ToString("00") + ":" + intEstSecs.ToString("00");
                    }
                    else {
                        EstimatedTime = _clsResources.FindResourceString("Progress:EstimatedTime");
                    }
                }
                catch {
                    // Any failure while building the estimate falls back to the placeholder text
                    // instead of reaching the outer handler.
                    EstimatedTime = _clsResources.FindResourceString("Progress:EstimatedTime");
                }
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Write-only; it raises the notification for AbortAllowed because the view binds to that
        /// Visibility form instead of the bool.
        /// </summary>
        public bool AllowAbort {
            set {
                _blnAllowAbort = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("AbortAllowed"));
            }
        }

        /// <summary>
        /// Hidden, unlike Collapsed, keeps the button's layout space, so the rest of the dialog
        /// does not shift.
        /// </summary>
        public Visibility AbortAllowed {
            get {
                if (_blnAllowAbort)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }

        public string BytesProcessed {
            get {
                return _strBytesProcessed;
            }
            set {
                _strBytesProcessed = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("BytesProcessed"));
            }
        }

        public string ElapsedTime {
            get {
                return _strElapsedTime;
            }
            set {
                _strElapsedTime = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ElapsedTime"));
            }
        }

        public string EstimatedTime {
            get {
                return _strEstimatedTime;
            }
            set {
                _strEstimatedTime = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("EstimatedTime"));
            }
        }

        public string Filename {
            get {
                return _strFilename;
            }
            set {
                // The stored and returned value is the shortened path, never the full one.
                _strFilename = ShortenPath(value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Filename"));
            }
        }

        public string Operation {
            get {
                return _strOperation;
            }
            set {
                _strOperation = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Operation"));
            }
        }

        /// <summary>
        /// Percentage set by UpdateProgress from the processed and total byte counts.
        /// </summary>
        public int Progress {
            get {
                return _intProgress;
            }
            set {
                _intProgress = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        public STATE State {
            get {
                return _steState;
            }
        }

        public int TotalBytes {
            get {
                return _intTotalBytes;
            }
            set {
                // The setter raises no notification for TotalBytes itself; it rebuilds
                // BytesProcessed with the same three-way rule as UpdateProgress, so the text
                // refreshes even before the first update.
                _intTotalBytes = value;

                // KB here means 1000 bytes, and "##0.00" gives two decimals: a total of 2500 with
                // 800 processed yields "800 bytes of 2.50 KB", and 1234 processed reads "1.23 KB".
                if (_intTotalBytes > 1000) {
                    if (_intBytesProcessed > 1000) {
                        BytesProcessed = _clsResources.FindResourceString("Progress:Processed") + " " + (_intBytesProcessed / 1000f).ToString("##0.00") + " KB of " + (_intTotalBytes / 1000f).ToString("##0.00") + " KB";
                    }
                    else {
                        BytesProcessed = _clsResources.FindResourceString("Progress:Processed") + " " + _intBytesProcessed.ToString() + " bytes of " + (_intTotalBytes / 1000f).ToString("##0.00") + " KB";
                    }
                }
                else {
                    BytesProcessed = _clsResources.FindResourceString("Progress:Processed") + " " + _intBytesProcessed.ToString() + " bytes of " + _intTotalBytes.ToString() + " bytes";
                }
            }
        }

        public string TransferSpeed {
            get {
                return _strTransferSpeed;
            }
            set {
                _strTransferSpeed = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TransferSpeed"));
            }
        }

        #endregion

        #region General Methods

        /// <summary>
        /// Keeps the root of a long path and as many trailing segments as fit, putting "..\" in
        /// place of the leading folders it drops.
        /// </summary>
        private string ShortenPath(string strFilename) {
            string strResults = string.Empty;
            string strTemp = string.Empty;
            string strDrive = string.Empty;
            int intStartingPosition = 0;

            try {
                // Paths of 50 characters or fewer are returned unchanged.
                if (strFilename.Length > 50) {
                    // A path with a colon after its first character is treated as drive-rooted,
                    // and its first three characters, such as "C:\", are kept.
                    if (strFilename.IndexOf(":") > 0) {
                        strDrive = strFilename.Substring(0, 3);
                        intStartingPosition = 3;
                    }
                    else {
                        // Otherwise the root runs to the first backslash at or after index 2, so
                        // "\\server\share\..." keeps "\\server\". If no such backslash exists,
                        // IndexOf returns -1, Substring throws, and the catch leaves the result
                        // empty.
                        strDrive = strFilename.Substring(0, strFilename.IndexOf("\\", 2)) + "\\";
                        intStartingPosition = strFilename.IndexOf("\\", 2) + 1;
                    }

                    strTemp = strFilename.Substring(intStartingPosition, strFilename.Length - intStartingPosition);
                    // Leading folders are removed one at a time until the remainder is 45
                    // characters or fewer, or no backslash is left. The file name itself is never
                    // cut, so a long name can still give a result over 50 characters.
                    while (strTemp.Length > 45 && strTemp.IndexOf("\\") >= 0) {
                        strTemp = strTemp.Remove(0, strTemp.IndexOf("\\") + 1);
                    }

                    // For a 60-character path starting with "C:\", the remainder starts at 57
                    // characters and loses whole folders until it fits, giving "C:\..\" plus the
                    // tail.
                    strResults = strDrive + "..\\" + strTemp;
                }
                else {
                    strResults = strFilename;
                }
            }
            catch (Exception ex) {
                // On any failure strResults is still empty, so Filename becomes an empty string.
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return strResults;
        }
        #endregion

        private delegate void dlgCloseProgressWindow();
        public void CloseProgressWindow() {
            try {
                // CheckAccess is true only on the thread that owns the window.
                if (Dispatcher.CheckAccess()) {
                    _tmrCalculationTimer.Stop();
                    // Setting DialogResult to true closes the modal window; Form_Closing then sees
                    // a non-null DialogResult and leaves State at OK.
                    DialogResult = true;
                }
                else {
                    // Invoke blocks the calling thread until the method has run again on the UI
                    // thread, where CheckAccess succeeds.
                    Dispatcher.Invoke(new dlgCloseProgressWindow(CloseProgressWindow));
                }
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void DisplayCalibrationSettings(clsSettings cls) {
            try {
                throw new Exception("frmProgress - DisplayCalibrationSettings: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void DisplayCurveProgressWindow(string strOperation, int intTotalBytes) {
            try {
                throw new Exception("frmProgress - DisplayCurveProgressWindow: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private delegate void dlgDisplayError(string strMessage);

        public void DisplayError(string strMessage) {
            try {
                if (Dispatcher.CheckAccess()) {
                    // The message box is owned by this window and blocks until dismissed, so the
                    // dialog closes only after the user has seen the error.
                    MessageBox.Show(this, strMessage, _clsResources.FindResourceString("MessageBoxTitle:SystemError"), MessageBoxButton.OK, MessageBoxImage.Error);
                    // ERROR is set before DialogResult for the same reason as in Button_Click:
                    // closing runs synchronously inside that assignment.
                    _steState = STATE.ERROR;
                    _tmrCalculationTimer.Stop();
                    DialogResult = false;
                }
                else {
                    // The message travels in the argument array so the re-invoked call receives it
                    // unchanged.
                    Dispatcher.Invoke(new dlgDisplayError(DisplayError), new object[] { strMessage });
                }
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void DisplayFaultData(clsFaultData clsData) {
            try {
                throw new Exception("frmProgress - DisplayFaultData: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void DisplayFaultDataGrid(clsFaultDataGrid clsData) {
            try {
                throw new Exception("frmProgress - DisplayFaultDataGrid: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void DisplayFirmwareProgressWindow(string strOperation, string strFilename, int intTotalBytes) {
            try {
                throw new Exception("frmProgress - DisplayFirmwareProgressWindow: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void DisplayFirmwareVersion(string strFirmwareVersion) {
            try {
                throw new Exception("frmProgress - DisplayFirmwareVersion: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void DisplayMessage(string strMessage) {
            try {
                throw new Exception("frmProgress - DisplayMessage: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void DisplayStatusMessage(string strMessage) {
            // Not Required
        }

        public void FirmwareUploadComplete() {
            try {
                throw new Exception("frmProgress - FirmwareUploadComplete: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void GetPasswordComplete(string strPassword) {
            try {
                throw new Exception("frmProgress - GetPasswordComplete: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {

        }

        public void ReceiveAmpData(clsAmpData cls) {
            try {
                throw new Exception("frmProgress - ReceiveAmpData: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void ResetFaultCounterComplete() {
            try {
                throw new Exception("frmProgress - ResetFaultCounterComplete: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void SetControlType(clsBRARIMEXBase.ControlTypes typ, clsBRARIMEXBase.UNIT_STATUS status) {
            try {
                throw new Exception("frmProgress - SetControlType: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void SetPasswordComplete() {
            try {
                throw new Exception("frmProgress - SetPasswordComplete: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Expects the cumulative byte count, not an increment, because the value replaces the
        /// stored count. Set TotalBytes before calling this.
        /// </summary>
        public void UpdateProgress(int intBytesProccessed) {
            try {
                // The first report is when the clock starts, so time spent before any data moves
                // is left out of the elapsed time and speed.
                if (!_blnStarted) {
                    _blnStarted = true;
                    _dteStartTime = DateTime.Now;
                    _tmrCalculationTimer.Start();
                }
                // The tick reads this value on its next run, so speed and estimate lag the
                // reported count by up to one second.
                _intBytesProcessed = intBytesProccessed;

                if (_intTotalBytes > 1000) {
                    if (_intBytesProcessed > 1000) {
                        BytesProcessed = _clsResources.FindResourceString("Progress:Processed") + " " + (_intBytesProcessed / 1000f).ToString("##0.00") + " KB of " + (_intTotalBytes / 1000f).ToString("##0.00") + " KB";
                    }
                    else {
                        BytesProcessed = _clsResources.FindResourceString("Progress:Processed") + " " + _intBytesProcessed.ToString() + " bytes of " + (_intTotalBytes / 1000f).ToString("##0.00") + " KB";
                    }
                }
                else {
                    BytesProcessed = _clsResources.FindResourceString("Progress:Processed") + " " + _intBytesProcessed.ToString() + " bytes of " + _intTotalBytes.ToString() + " bytes";
                }
                // Truncates toward zero: 50000 of 200000 gives 25, and 999 of 1000 gives 99. With
                // TotalBytes at 0 the float division gives NaN or infinity instead of throwing, so
                // no exception reaches the catch.
                Progress = (int)(((float)_intBytesProcessed / (float)_intTotalBytes) * 100);
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void WriteAmpCalibrationComplete() {
            try {
                throw new Exception("frmProgress - WriteAmpCalibrationComplete: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        public void WriteSettingsComplete() {
            try {
                throw new Exception("frmProgress - WriteSettingsComplete: Not Implemented");
            }
            catch (Exception ex) {
                clsEventLog.WriteError(ref _sfkState, ex);
                VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        #region Event Handlers
        protected void Form_Loaded(object sender, EventArgs e) {
            try {
            }
            finally {
                // The finally block makes sure the cursor is reset to an arrow once the window has
                // loaded.
                this.Cursor = Cursors.Arrow;
            }
        }

        protected void Form_Closing(object sender, CancelEventArgs e) {
            // No DialogResult means the window was closed from the title bar before completion.
            if (DialogResult == null && _steState == STATE.OK) {
                _steState = STATE.ABORTED;
            }

            // The timer is stopped and unhooked so that no tick runs against a closed window.
            if (_tmrCalculationTimer != null) {
                _tmrCalculationTimer.Stop();
                _tmrCalculationTimer.Tick -= new EventHandler(CalculationTimer_Tick);
            }
            
            // Removing with a new delegate instance works because delegates compare equal by
            // target and method.
            this.Loaded -= new RoutedEventHandler(Form_Loaded);
            Closing -= new CancelEventHandler(Form_Closing);
            btnAbort.Click -= new RoutedEventHandler(Button_Click);
        }
        #endregion

        /// <summary>
        /// Raised by each property setter after a null check; with no subscriber, the setters only
        /// store the value.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
