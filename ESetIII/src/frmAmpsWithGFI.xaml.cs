/*
 * A WPF dialog that shows phase and GFI current readings from a connected unit and, when
 * calibration is allowed, lets the user step each calibration factor through a fixed table and
 * write one factor back to the unit. Form_Loaded starts a one-shot read timer whose thread-pool
 * callback asks the IController for amp data, or amp plus calibration data. The controller answers
 * through ReceiveAmpData, DisplayError or WriteAmpCalibrationComplete, each of which re-enters
 * itself on the UI thread through Dispatcher.Invoke. ReceiveAmpData either reschedules the read
 * or, once HandleCalibrate has set _blnWantToWrite, starts the write timer, whose callback sends
 * the byte built by GetCalibrationValue. The _blnCommunicating flag keeps reads and writes from
 * overlapping, and three arrays indexed [row, column] share one layout: rows 0–2 are phases A–C in
 * column 0, and GFI low and high are rows 0 and 1 in column 1.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ESetIII.Classes;
using ESetIII.Interfaces;
using VelriZa.ErrorHandling;
using VelriZa.State;
using Xceed.Wpf.Toolkit;
using static ESetIII.Classes.BaseClasses.clsBRARIMEXBase;

namespace ESetIII
{
    /// <summary>
    /// Interaction logic for frmAmpsWithGFI.xaml
    /// </summary>
    public partial class frmAmpsWithGFI : Window, IView
    {

        #region Constants

        /// <summary>
        /// Number of entries in CAL_FACTORS, so spinner positions run from 0 to 64;
        /// ButtonSpinner_Spin uses CAL_FACTOR_COUNT - 1 as its upper bound.
        /// </summary>
        private const int CAL_FACTOR_COUNT = 65;

        #endregion

        #region Public Commands

        /// <summary>
        /// Static routed commands, one per calibration target; each CanExecute handler below
        /// reports the matching _bln...CanExecute flag, and each Executed handler calls
        /// HandleCalibrate, as the Update buttons do.
        /// </summary>
        public static RoutedCommand CalibratePhaseACMD = new RoutedCommand();
        public static RoutedCommand CalibratePhaseBCMD = new RoutedCommand();
        public static RoutedCommand CalibratePhaseCCMD = new RoutedCommand();
        public static RoutedCommand CalibrateGFILowCMD = new RoutedCommand();
        public static RoutedCommand CalibrateGFIHighCMD = new RoutedCommand();

        #endregion Public Commands

        #region Private Constants

        /// <summary>
        /// Selectable calibration values, indexed by spinner position: ascending negatives from
        /// index 0 (-4) to index 31 (-127), 0 at index 32, then 127 at index 33 back down to 4 at
        /// index 64. A position p is shown as 1 / CAL_FACTORS[p] * 100 percent, so p = 0 shows
        /// -25.00% and p = 64 shows 25.00%.
        /// </summary>
        private int[] CAL_FACTORS = { -4, -5, -6, -7, -8, -9, -10, -11, -12, -13, -14, -15, -16, -17, -18, -19, -20, -21, -23, -25, -27, -29, -31, -33, -40, -44, -50, -57, -67, -80, -100, -127, 0, 127, 100, 80, 67, 57, 50, 44, 40, 33, 31, 29, 27, 25, 23, 21, 20, 19, 18, 17, 16, 15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4 };

        #endregion Private Constants

        #region Types

        /// <summary>
        /// Delegate types let the thread-pool timer callbacks and controller calls re-invoke these
        /// methods on the window's Dispatcher.
        /// </summary>
        private delegate void dlgAmpData(clsAmpData cls);

        private delegate void dlgDisplayError(string strMessage);

        private delegate void dlgDisplayStatusMessage(string strMessage);

        private delegate void dlgHandleCalibrate(CALIBRATIONS phase);

        private delegate void dlgWriteAmpCalibration();

        /// <summary>
        /// STATE_CALIBRATION is set by HandleCalibrate and cleared to STATE_NONE by
        /// WriteAmpCalibrationComplete; HandleState accepts only STATE_CALIBRATION.
        /// </summary>
        private enum STATE
        {
            STATE_NONE,
            STATE_CALIBRATION
        }

        #endregion Types

        #region Locals

        private VelriZa.State.clsState _sfkState;
        protected clsResources _clsResources;
        private CultureInfo _cicCultureInfo;
        private bool _blnDisposed;
        private bool _blnFormLoading;
        /// <summary>
        /// Both timers are one-shot: every Change call passes Timeout.Infinite as the period, so
        /// each read or write is scheduled again explicitly.
        /// </summary>
        private System.Threading.Timer _tmrReadDataTimer, _tmrWriteDataTimer;
        /// <summary>
        /// Delays in milliseconds from the ReadAmpsTimer and WriteAmpsTimer app settings, passed as
        /// the due time to Timer.Change.
        /// </summary>
        private int _intReadAmpsTime;
        private int _intWriteAmpsTime;
        private IController _Controller;
        private ControlTypes _typ;
        private bool _blnAllowCalibration;
        private bool _blnCalibrationDataReceived;
        /// <summary>
        /// Enable flags for the five calibration commands. ButtonSpinner_Spin sets a flag when the
        /// chosen percentage differs from the unit's current one, and HandleControls(false) clears
        /// the three phase flags.
        /// </summary>
        private bool _blnCalibratePhaseACanExecute, _blnCalibratePhaseBCanExecute, _blnCalibratePhaseCCanExecute;
        private bool _blnCalibrateGFILowCanExecute, _blnCalibrateGFIHighCanExecute;
        private STATE _steState;
        /// <summary>
        /// True from the moment a read or write is requested until the controller reports back
        /// through ReceiveAmpData, WriteAmpCalibrationComplete or DisplayError; the timer callbacks
        /// check it so only one transfer runs at a time.
        /// </summary>
        private bool _blnCommunicating;
        /// <summary>
        /// Calibration values from the unit, indexed [row, column]. ProcessCalFactors overwrites
        /// each entry in place with its signed form, and GetCalibrationValue stores the newly
        /// selected table value back into it.
        /// </summary>
        private int[,] _intUnitCalibrationFactors;
        /// <summary>
        /// Percentage for each unit value as read (1 / value * 100, or 0 for a value of 0); spin
        /// results are compared with it to decide whether a command may run.
        /// </summary>
        private float[,] _fltDefaultCalibrationFactors;
        /// <summary>
        /// Spinner positions into CAL_FACTORS for each [row, column]; it stays null until
        /// ProcessCalFactors runs, and ButtonSpinner_Spin does nothing before then.
        /// </summary>
        private int[,] _intFactorCalibrationFactors;
        /// <summary>
        /// Copied from each amp data read; when true, the screen's Phase A and Phase C controls
        /// work on rows 2 and 0 instead of 0 and 2.
        /// </summary>
        private bool _blnReverseFaultEnabled;
        /// <summary>
        /// Set by any spin that changes a position, cleared after a successful write; CheckDirty
        /// asks before closing while it is set.
        /// </summary>
        private bool _blnIsDirty;
        /// <summary>
        /// Target chosen by HandleCalibrate, already swapped for reverse fault, and read by
        /// HandleWriteDataTimer.
        /// </summary>
        private CALIBRATIONS _calibration;
        /// <summary>
        /// Set by HandleCalibrate; the next ReceiveAmpData clears it and starts the write timer
        /// instead of scheduling another read.
        /// </summary>
        private bool _blnWantToWrite;
        /// <summary>
        /// True while a calibration write is outstanding; Form_Closing cancels every close request
        /// until WriteAmpCalibrationComplete or DisplayError clears it.
        /// </summary>
        private bool _blnWritingCalData;

        #endregion Locals

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        public frmAmpsWithGFI(ref clsState sfkState, ref clsResources clsResource, ref IController Controller)
        {
            try
            {
                // Form_Loaded clears this flag and restores the arrow cursor in its finally block.
                _blnFormLoading = true;
                Cursor = System.Windows.Input.Cursors.Wait;
                InitializeComponent();
                _sfkState = sfkState;
                _clsResources = clsResource;
                _Controller = Controller;

                Loaded += new RoutedEventHandler(Form_Loaded);
                Closing += new System.ComponentModel.CancelEventHandler(Form_Closing);
                btnClose.Click += new RoutedEventHandler(Button_Click);
                btnPhaseAUpdate.Click += new RoutedEventHandler(Button_Click);
                btnPhaseBUpdate.Click += new RoutedEventHandler(Button_Click);
                btnPhaseCUpdate.Click += new RoutedEventHandler(Button_Click);
                btnGFILowUpdate.Click += new RoutedEventHandler(Button_Click);
                btnGFIHighUpdate.Click += new RoutedEventHandler(Button_Click);
                spnPhaseACal.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);
                spnPhaseBCal.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);
                spnPhaseCCal.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);
                spnGFILowCal.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);
                spnGFIHighCal.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);

                // Parsed with the invariant culture so the configured number reads the same on any
                // locale; a missing or non-numeric setting throws into the catch below, before the
                // timers are created.
                _intReadAmpsTime = int.Parse(ConfigurationManager.AppSettings["ReadAmpsTimer"].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);
                _intWriteAmpsTime = int.Parse(ConfigurationManager.AppSettings["WriteAmpsTimer"].ToString(), NumberStyles.Number, CultureInfo.InvariantCulture);

                // Created with Timeout.Infinite as the due time, so neither callback runs until
                // Form_Loaded or another caller schedules it with Change.
                _tmrReadDataTimer = new System.Threading.Timer(new TimerCallback(HandleReadDataTimer), null, Timeout.Infinite, Timeout.Infinite);
                _tmrWriteDataTimer = new System.Threading.Timer(new TimerCallback(HandleWriteDataTimer), null, Timeout.Infinite, Timeout.Infinite);
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Determines if the Calibrate Phase A Command Executed event is handled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibratePhaseACanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            // Marking the event handled keeps it from routing further up the tree once this window
            // has answered.
            e.CanExecute = _blnCalibratePhaseACanExecute;
            e.Handled = true;
        }

        /// <summary>
        /// Calls the HandleCalibrate method to calibrate Phase or GFI values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibratePhaseAExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            HandleCalibrate(CALIBRATIONS.PHASE_A);
        }

        /// <summary>
        /// Determines if the Calibrate Phase B Command Executed event is handled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibratePhaseBCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _blnCalibratePhaseBCanExecute;
            e.Handled = true;
        }

        /// <summary>
        /// Calls the HandleCalibrate method to calibrate Phase or GFI values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibratePhaseBExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            HandleCalibrate(CALIBRATIONS.PHASE_B);
        }

        /// <summary>
        /// Determines if the Calibrate Phase C Command Executed event is handled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibratePhaseCCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _blnCalibratePhaseCCanExecute;
            e.Handled = true;
        }

        /// <summary>
        /// Calls the HandleCalibrate method to calibrate Phase or GFI values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibratePhaseCExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            HandleCalibrate(CALIBRATIONS.PHASE_C);
        }

        /// <summary>
        /// Determines if the Calibrate GFI Low Command Executed event is handled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibrateGFILowCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _blnCalibrateGFILowCanExecute;
            e.Handled = true;
        }

        /// <summary>
        /// Calls the HandleCalibrate method to calibrate Phase or GFI values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibrateGFILowExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            HandleCalibrate(CALIBRATIONS.GFI_LOW);
        }

        /// <summary>
        /// Determines if the Calibrate GFI High Command Executed event is handled.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibrateGFIHighCanExecute(Object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = _blnCalibrateGFIHighCanExecute;
            e.Handled = true;
        }

        /// <summary>
        /// Calls the HandleCalibrate method to calibrate Phase or GFI values
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CalibrateGFIHighExecuted(Object sender, ExecutedRoutedEventArgs e)
        {
            HandleCalibrate(CALIBRATIONS.GFI_HIGH);
        }


        /// <summary>
        /// Handles the Button_Click event for each of the form's Buttons
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Button_Click(Object sender, System.EventArgs e)
        {
            try
            {
                // Dispatches on the control's Name, so renaming a button in the XAML without
                // changing these cases leads to the default branch's exception, which the catch
                // logs.
                switch (((Button)sender).Name)
                {
                    case "btnClose":
                        // Setting DialogResult closes the dialog, which raises Form_Closing; that
                        // handler can still cancel the close while a write is pending or when the
                        // user keeps unsaved changes.
                        this.DialogResult = true;
                        break;
                    case "btnPhaseAUpdate":
                        HandleCalibrate(CALIBRATIONS.PHASE_A);
                        break;
                    case "btnPhaseBUpdate":
                        HandleCalibrate(CALIBRATIONS.PHASE_B);
                        break;
                    case "btnPhaseCUpdate":
                        HandleCalibrate(CALIBRATIONS.PHASE_C);
                        break;
                    case "btnGFILowUpdate":
                        HandleCalibrate(CALIBRATIONS.GFI_LOW);
                        break;
                    case "btnGFIHighUpdate":
                        HandleCalibrate(CALIBRATIONS.GFI_HIGH);
                        break;
                    default:
                        throw (new Exception("Button_Click: Invalid Button Name"));
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Handles the ButtonSpinner_Spin event for each of the form's ButtonSpinners
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ButtonSpinner_Spin(Object sender, SpinEventArgs e)
        {
            // intIndex1 is the row and intIndex2 the column into the shared calibration arrays;
            // blnExceeded records a spin that would leave the range 0..CAL_FACTOR_COUNT - 1.
            int intIndex1 = -1, intIndex2 = -1;
            float fltPT;
            bool blnExceeded = false;
            try
            {
                // No spin has any effect until the first calibration read has built the spinner
                // positions in ProcessCalFactors.
                if (_intFactorCalibrationFactors != null)
                {
                    switch (((ButtonSpinner)sender).Name)
                    {
                        case "spnPhaseACal":
                            // With reverse fault enabled the Phase A spinner edits row 2 and the
                            // Phase C spinner edits row 0, matching the swapped display in
                            // DisplayAmpData and DisplayCalibrationData and the target swap in
                            // HandleCalibrate.
                            if (_blnReverseFaultEnabled)
                            {
                                intIndex1 = 2;
                            }
                            else
                            {
                                intIndex1 = 0;
                            }
                            intIndex2 = 0;
                            break;
                        case "spnPhaseBCal":
                            intIndex1 = 1;
                            intIndex2 = 0;
                            break;
                        case "spnPhaseCCal":
                            if (_blnReverseFaultEnabled)
                            {
                                intIndex1 = 0;
                            }
                            else
                            {
                                intIndex1 = 2;
                            }
                            intIndex2 = 0;
                            break;
                        // GFI values live in column 1: low in row 0, high in row 1.
                        case "spnGFILowCal":
                            intIndex1 = 0;
                            intIndex2 = 1;
                            break;
                        case "spnGFIHighCal":
                            intIndex1 = 1;
                            intIndex2 = 1;
                            break;
                        default:
                            throw (new Exception("ButtonSpinner_Spin: Invalid ButtonSpinner Name"));
                    }
                    // Increase moves one position up the table, decrease one down; at position 64
                    // an increase, or at position 0 a decrease, only sets blnExceeded.
                    if (e.Direction == SpinDirection.Increase)
                    {
                        if (_intFactorCalibrationFactors[intIndex1, intIndex2] < (CAL_FACTOR_COUNT - 1))
                        {
                            _intFactorCalibrationFactors[intIndex1, intIndex2]++;
                        }
                        else
                        {
                            blnExceeded = true;
                        }
                    }
                    else
                    {
                        if (_intFactorCalibrationFactors[intIndex1, intIndex2] > 0)
                        {
                            _intFactorCalibrationFactors[intIndex1, intIndex2]--;
                        }
                        else
                        {
                            blnExceeded = true;
                        }
                    }
                    // A spin at either end changes neither the displayed value, the command flags
                    // nor the dirty flag.
                    if (!blnExceeded)
                    {
                        // Table entries already lie between -127 and 127, so this call returns the
                        // entry unchanged; for example position 34 gives 100.
                        fltPT = NegateCalValues(CAL_FACTORS[_intFactorCalibrationFactors[intIndex1, intIndex2]], false);
                        // The centre entry 0 is shown as 0.00% rather than divided; any other
                        // entry becomes 1 / value * 100, so 100 gives 1.00% and -4 gives -25.00%.
                        if (fltPT != 0)
                        {
                            fltPT = 1 / fltPT * 100;
                        }
                        switch (((ButtonSpinner)sender).Name)
                        {
                            case "spnPhaseACal":
                                txtPhaseACal.Text = $"{string.Format("{0:###0.00}", fltPT)}%";
                                // The command is enabled only while the selected percentage
                                // differs from the unit's current one, so spinning back to the
                                // value read from the unit disables it again.
                                _blnCalibratePhaseACanExecute = ((fltPT != _fltDefaultCalibrationFactors[intIndex1, intIndex2]) ? true : false);
                                break;
                            case "spnPhaseBCal":
                                txtPhaseBCal.Text = $"{string.Format("{0:###0.00}", fltPT)}%";
                                _blnCalibratePhaseBCanExecute = ((fltPT != _fltDefaultCalibrationFactors[intIndex1, intIndex2]) ? true : false);
                                break;
                            case "spnPhaseCCal":
                                txtPhaseCCal.Text = $"{string.Format("{0:###0.00}", fltPT)}%";
                                _blnCalibratePhaseCCanExecute = ((fltPT != _fltDefaultCalibrationFactors[intIndex1, intIndex2]) ? true : false);
                                break;
                            case "spnGFILowCal":
                                txtGFILowCal.Text = $"{string.Format("{0:###0.00}", fltPT)}%";
                                _blnCalibrateGFILowCanExecute = ((fltPT != _fltDefaultCalibrationFactors[intIndex1, intIndex2]) ? true : false);
                                break;
                            case "spnGFIHighCal":
                                txtGFIHighCal.Text = $"{string.Format("{0:###0.00}", fltPT)}%";
                                _blnCalibrateGFIHighCanExecute = ((fltPT != _fltDefaultCalibrationFactors[intIndex1, intIndex2]) ? true : false);
                                break;
                            default:
                                throw (new Exception("ButtonSpinner_Spin: Invalid ButtonSpinner Name"));
                        }
                        // Only a spin that changed a position marks the form dirty.
                        _blnIsDirty = true;
                    }
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Called as a callback for the ReadDataTimer to periodically read the Amp Section data from the unit.
        /// </summary>
        /// <param name="state"></param>
        private void HandleReadDataTimer(object state)
        {
            // Runs on a thread-pool thread; the controller replies later through ReceiveAmpData or
            // DisplayError, not through this callback.
            var log = clsLogging.Instance(ref _sfkState);
            try
            {
                if (!_blnDisposed)
                {
                    // The timer is stopped first so it cannot fire again while this request is
                    // outstanding; ReceiveAmpData schedules the next read.
                    _tmrReadDataTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    // If a transfer is already running, this tick returns without rescheduling;
                    // the running transfer's reply schedules the next step.
                    if (!_blnCommunicating)
                    {
                        _blnCommunicating = true;
                        // In calibration mode every read also fetches calibration data, which
                        // ReceiveAmpData needs before any spinner works.
                        if (_blnAllowCalibration)
                        {
                            log.LogMessage($"frmAmpsWithGFI - HandleReadDataTimer: Reading Amp & Cal Data ... ");
                            _Controller.ReadAmpCalibration();
                        }
                        else
                        {
                            log.LogMessage($"frmAmpsWithGFI - HandleReadDataTimer: Reading Amp Data ... ");
                            _Controller.ReadAmps();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

        /// <summary>
        /// Called as a callback for the WriteDataTimer to periodically write the Amp Section data to the unit.
        /// </summary>
        /// <param name="state"></param>
        private void HandleWriteDataTimer(object state)
        {
            try
            {
                if (!_blnDisposed)
                {
                    // Stopped first so a retry is scheduled only by the else branch below.
                    _tmrWriteDataTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    if (!_blnCommunicating)
                    {
                        _blnCommunicating = true;
                        // Set before the controller call so Form_Closing refuses to close while
                        // the write is outstanding.
                        _blnWritingCalData = true;
                        // This class only allows writing Calibration values
                        _Controller.SetAmpCalibration(_calibration, GetCalibrationValue(_calibration));
                    }
                    else
                    {
                        // A read is still running, so the write is retried after another write
                        // interval instead of being dropped.
                        _tmrWriteDataTimer.Change(_intWriteAmpsTime, Timeout.Infinite);
                    }
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Handles the Form Loaded event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Form_Loaded(Object sender, System.EventArgs e)
        {
            try
            {
                // Layout depends on ControlType and Calibration, so both properties must be set
                // before the window loads.
                SetupForm();
                lblStatus.Content = _clsResources.FindResourceString("StatusMessage:ReadAmpData");
                // Starts the read cycle; each later read is scheduled by ReceiveAmpData after the
                // previous reply arrives.
                _tmrReadDataTimer.Change(_intReadAmpsTime, Timeout.Infinite);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                Cursor = System.Windows.Input.Cursors.Arrow;
                _blnFormLoading = false;
            }
        }

        /// <summary>
        /// Handles the Form Closing event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Form_Closing(Object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled while a calibration write is outstanding.
            if (!_blnWritingCalData)
            {
                // CheckDirty returns true when nothing changed or the user agrees to discard
                // changes; otherwise the close is cancelled.
                if (CheckDirty())
                {
                    // Clears any queued write request before the timers are torn down.
                    _blnWantToWrite = false;
                    // Each timer is stopped before Dispose, and the field is set to null after it.
                    _tmrReadDataTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _tmrReadDataTimer.Dispose();
                    _tmrReadDataTimer = null;
                    _tmrWriteDataTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _tmrWriteDataTimer.Dispose();
                    _tmrWriteDataTimer = null;
                    Loaded -= new RoutedEventHandler(Form_Loaded);
                    Closing -= new System.ComponentModel.CancelEventHandler(Form_Closing);
                    btnClose.Click -= new RoutedEventHandler(Button_Click);
                    btnPhaseAUpdate.Click -= new RoutedEventHandler(Button_Click);
                    btnPhaseBUpdate.Click -= new RoutedEventHandler(Button_Click);
                    btnPhaseCUpdate.Click -= new RoutedEventHandler(Button_Click);
                    spnPhaseACal.Spin -= new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);
                    spnPhaseBCal.Spin -= new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);
                    spnPhaseCCal.Spin -= new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);
                    // A close by the window's own close control leaves DialogResult unset, so it
                    // is reported as false; Close sets it to true first.
                    if (DialogResult == null)
                    {
                        this.DialogResult = false;
                    }
                    // Callbacks and controller replies that arrive after this point check
                    // _blnDisposed and return without touching the form.
                    _blnDisposed = true;
                }
                else
                {
                    e.Cancel = true;
                }
            }
            else
            {
                e.Cancel = true;
            }
        }

        #endregion

        #region Methods

        public void CloseProgressWindow()
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - CloseProgressWindow: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void DisplayCalibrationSettings(clsSettings cls)
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - DisplayCalibrationSettings: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void DisplayCurveProgressWindow(string strOperation, int intTotalBytes)
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - DisplayCurveProgressWindow: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Displays the specified Error.  Called by the Controller if a Communication error occurs during a read or write operation.
        /// </summary>
        /// <param name="strMessage">Error message to display</param>
        public void DisplayError(string strMessage)
        {
            try
            {
                // The controller may report errors from another thread; that case is re-run on the
                // UI thread below.
                if (Dispatcher.CheckAccess())
                {
                    // Reading stops after an error and is restarted by SetControlType or HandleCalibrate.
                    _tmrReadDataTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    // Shows the error, then clears both transfer flags so a later read or write
                    // and a close request are no longer blocked.
                    lblStatus.Content = _clsResources.FindResourceString("StatusMessage:CommunicationError");
                    System.Windows.MessageBox.Show(this, strMessage, _clsResources.FindResourceString("MessageBoxTitle:SystemError"), MessageBoxButton.OK, MessageBoxImage.Error);
                    _blnCommunicating = false;
                    _blnWritingCalData = false;
                    // Re-enables the controls disabled by HandleCalibrate so the user can try
                    // again.
                    HandleControls(true);
                }
                else
                {
                    Dispatcher.Invoke(new dlgDisplayError(DisplayError), strMessage);
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void DisplayFaultData(clsFaultData clsData)
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - DisplayFaultData: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void DisplayFaultDataGrid(clsFaultDataGrid clsData)
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - DisplayFaultDataGrid: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void DisplayFirmwareProgressWindow(string strOperation, string strFilename, int intTotalBytes)
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - DisplayFirmwareProgressWindow: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void DisplayFirmwareVersion(string strFirmwareVersion)
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - DisplayFirmwareVersion: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void DisplayMessage(string strMessage)
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - DisplayMessage: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Displays the specified status message.  Called by the Controller.
        /// </summary>
        /// <param name="strMessage">Message to display</param>
        public void DisplayStatusMessage(string strMessage)
        {
            try
            {
                // Replies arriving after the form has closed are ignored.
                if (!_blnDisposed)
                {
                    // Uses the label's own Dispatcher to move a call from another thread onto the
                    // UI thread.
                    if (lblStatus.Dispatcher.CheckAccess())
                    {
                        lblStatus.Content = strMessage;
                    }
                    else
                    {
                        lblStatus.Dispatcher.Invoke(new dlgDisplayStatusMessage(DisplayStatusMessage), strMessage);
                    }
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void FirmwareUploadComplete()
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - FirmwareUploadComplete: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void GetPasswordComplete(string strPassword)
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - GetPasswordComplete: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Displays the Amp data that has been read from the unit.
        /// Called by the Controller after the Controller has received the Amp data.
        /// </summary>
        /// <param name="cls">Amp Data</param>
        public void ReceiveAmpData(clsAmpData cls)
        {
            var log = clsLogging.Instance(ref _sfkState);
            try
            {
                if (!_blnDisposed)
                {
                    // On the UI thread the data is shown directly; otherwise the call is
                    // marshalled below and the same checks run again there.
                    if (Dispatcher.CheckAccess())
                    {
                        // Refreshed on every read, so the phase A/C swap used by spinners and
                        // HandleCalibrate follows the unit's current setting.
                        _blnReverseFaultEnabled = cls.ReverseFaultEnabled;
                        // Calibration reads arrive when Calibration is true; plain amp reads take
                        // the else branch and only refresh the readings.
                        if (cls.DataType == clsAmpData.DATA_TYPE.TYPE_CALIBRATION)
                        {
                            log.LogMessage($"frmAmpsWithGFI - DisplayAmps: Received Amp/Calibration Data ... ");
                            lblStatus.Content = _clsResources.FindResourceString("StatusMessage:ReceivedAmpCalData");

                            // Factors are processed and shown only on the first calibration read
                            // after loading or after a write, so later reads do not undo the
                            // user's spinner positions.
                            if (!_blnCalibrationDataReceived)
                            {
                                log.LogMessage($"frmAmpsWithGFI - DisplayAmps: Processing Calibration Data ... ");
                                lblStatus.Content = _clsResources.FindResourceString("StatusMessage:ProcessingCalibrationData");
                                // ProcessCalFactors converts these values in place and builds the
                                // spinner positions and default percentages that
                                // DisplayCalibrationData shows.
                                _intUnitCalibrationFactors = cls.UnitCalibrationData;
                                ProcessCalFactors();
                                log.LogMessage($"frmAmpsWithGFI - DisplayAmps: Displaying Calibration Data ... ");
                                lblStatus.Content = _clsResources.FindResourceString("StatusMessage:DisplayingCalibrationData");
                                DisplayCalibrationData(cls);
                            }
                            log.LogMessage($"frmAmpsWithGFI - DisplayAmps: Displaying Amp Data ... ");
                            lblStatus.Content = _clsResources.FindResourceString("StatusMessage:DisplayingAmpData");
                            DisplayAmpData(cls);
                            // Set after the first calibration read and cleared by
                            // WriteAmpCalibrationComplete so the factors are processed again after
                            // a write.
                            _blnCalibrationDataReceived = true;
                            // Re-enables controls that HandleCalibrate or an earlier error
                            // disabled.
                            HandleControls(true);
                        }
                        else
                        {
                            log.LogMessage($"frmAmpsWithGFI - DisplayAmps: Received Amp Data ... ");
                            lblStatus.Content = _clsResources.FindResourceString("StatusMessage:ReceivedAmpData");
                            log.LogMessage($"frmAmpsWithGFI - DisplayAmps: Displaying Amp Data ... ");
                            lblStatus.Content = _clsResources.FindResourceString("StatusMessage:DisplayingAmpData");
                            DisplayAmpData(cls);
                        }
                        // The transfer is finished, so the next read or write may start.
                        _blnCommunicating = false;
                        // When HandleCalibrate has requested a write, this read finishes the cycle
                        // and the write timer starts instead of another read.
                        if (!_blnWantToWrite)
                        {
                            _tmrReadDataTimer.Change(_intReadAmpsTime, Timeout.Infinite);
                        }
                        else
                        {
                            log.LogMessage($"frmAmpsWithGFI - HandleCalibrate: Handling Calibrate {_calibration.ToString()} ... ");
                            lblStatus.Content = _clsResources.FindResourceString("StatusMessage:UpdatingCalSettings");
                            _tmrWriteDataTimer.Change(_intWriteAmpsTime, Timeout.Infinite);
                            _blnWantToWrite = false;
                        }
                    }
                    else
                    {
                        // Invoke blocks the controller's thread until the UI thread has shown the
                        // data.
                        Dispatcher.Invoke(new dlgAmpData(ReceiveAmpData), cls);
                    }
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void ResetFaultCounterComplete()
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - ResetFaultCounterComplete: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Called by the controller after it determines the control type connected.  Restarts the read timer.
        /// </summary>
        /// <param name="typ">The detected control type</param>
        /// <param name="status">The unit operating mode</param>
        public void SetControlType(ControlTypes typ, UNIT_STATUS status)
        {
            try
            {
                // Only restarts the read timer; the type and status arguments are not stored here,
                // so ControlType must be set through its property.
                _tmrReadDataTimer.Change(_intReadAmpsTime, Timeout.Infinite);
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void SetPasswordComplete()
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - SetPasswordComplete: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void UpdateProgress(int intBytesProccessed)
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - UpdateProgress: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Called by the Controller after the Controller has written the Amp Calibration data to the unit.
        /// Displays a final message in the status label of the form and sets a flag to indicate writing is complete.
        /// </summary>
        public void WriteAmpCalibrationComplete()
        {
            var log = clsLogging.Instance(ref _sfkState);
            try
            {
                // Resets the transfer, write and dirty flags and clears
                // _blnCalibrationDataReceived so the next calibration read reloads the factors the
                // unit now holds.
                if (Dispatcher.CheckAccess())
                {
                    this._steState = STATE.STATE_NONE;
                    log.LogMessage($"frmAmpsWithGFI - WriteAmpCalibrationComplete: Calibration Complete");
                    lblStatus.Content = _clsResources.FindResourceString("StatusMessage:CalibrationComplete");
                    _blnCommunicating = false;
                    _blnCalibrationDataReceived = false;
                    _blnIsDirty = false;
                    _blnWritingCalData = false;
                    // Reading does not resume here; the read timer is restarted only by
                    // SetControlType, HandleCalibrate or Form_Loaded.
                    _Controller.AutoDetectControlType();
                }
                else
                {
                    Dispatcher.Invoke(new dlgWriteAmpCalibration(WriteAmpCalibrationComplete));
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        public void WriteSettingsComplete()
        {
            try
            {
                throw (new Exception("frmAmpsWithGFI - WriteSettingsComplete: Not Implemented"));
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the disposed flag
        /// </summary>
        public bool Disposed
        {
            get
            {
                return _blnDisposed;
            }
        }

        /// <summary>
        /// Gets/Sets the control type (1-phase or 3-phase) for this instance.
        /// </summary>
        public ControlTypes ControlType
        {
            get
            {
                return _typ;
            }
            set
            {
                _typ = value;
            }
        }

        /// <summary>
        /// Gets/Sets the function's ability to calibrate or just display.
        /// </summary>
        public bool Calibration
        {
            get
            {
                return _blnAllowCalibration;
            }
            set
            {
                _blnAllowCalibration = value;
            }
        }

        #endregion Properties

        #region Helpers

        /// <summary>
        /// Displays a messagebox asking the user for a preference regarding closing the form.
        /// </summary>
        /// <returns>True if it is OK to proceed with closing the form, otherwise False</returns>
        private bool CheckDirty()
        {
            // Starts false so an exception while asking the user prevents the close.
            bool blnProceed = false;
            try
            {
                // With no unsaved spinner changes the form may close without asking.
                if (_blnIsDirty)
                {
                    if (System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:DiscardChangesConfirm"), _clsResources.FindResourceString("MessageBoxTitle:Confirmation"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        blnProceed = true;
                    }
                }
                else
                {
                    blnProceed = true;
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
            return blnProceed;
        }

        private void DisplayAmpData(clsAmpData cls)
        {
            // Each reading above 12500 is shown as 65535.
            uint intPhaseA = 0, intPhaseB = 0, intPhaseC = 0, intGFIAmps = 0, intGFILow = 0, intGFIHigh = 0;
            try
            {
                // Any control type not listed makes this method throw, and the catch logs it.
                switch (_typ)
                {
                    case ControlTypes.SINGLE_PHASE_MVI:
                    case ControlTypes.SINGLE_PHASE_V2:
                        if (cls.PhaseAAmps > 12500)
                        {
                            txtPhaseAAmps.Text = 65535.ToString();
                        }
                        else
                        {
                            txtPhaseAAmps.Text = cls.PhaseAAmps.ToString();
                        }
                        break;
                    case ControlTypes.THREE_PHASE_MVI:
                    case ControlTypes.THREE_PHASE_V2:
                    case ControlTypes.THREE_PHASE_V3:
                        if (cls.PhaseAAmps > 12500)
                        {
                            intPhaseA = 65535;
                        }
                        else
                        {
                            intPhaseA = cls.PhaseAAmps;
                        }
                        if (cls.PhaseBAmps > 12500)
                        {
                            intPhaseB = 65535;
                        }
                        else
                        {
                            intPhaseB = cls.PhaseBAmps;
                        }
                        if (cls.PhaseCAmps > 12500)
                        {
                            intPhaseC = 65535;
                        }
                        else
                        {
                            intPhaseC = cls.PhaseCAmps;
                        }
                        // With reverse fault enabled the unit's Phase C reading appears in the
                        // Phase A box and Phase A in the Phase C box.
                        if (cls.ReverseFaultEnabled)
                        {
                            txtPhaseAAmps.Text = intPhaseC.ToString();
                            txtPhaseBAmps.Text = intPhaseB.ToString();
                            txtPhaseCAmps.Text = intPhaseA.ToString();
                        }
                        else
                        {
                            txtPhaseAAmps.Text = intPhaseA.ToString();
                            txtPhaseBAmps.Text = intPhaseB.ToString();
                            txtPhaseCAmps.Text = intPhaseC.ToString();
                        }
                        // Only THREE_PHASE_V3 units show GFI readings.
                        if (_typ == ControlTypes.THREE_PHASE_V3)
                        {
                            // In calibration mode the separate low and high GFI readings are
                            // shown; otherwise the single GFIAmps reading goes into txtGFILowAmps,
                            // which SetupForm has moved and relabeled for that mode.
                            if (_blnAllowCalibration)
                            {
                                if (cls.GFILowAmps > 12500)
                                {
                                    intGFILow = 65535;
                                }
                                else
                                {
                                    intGFILow = cls.GFILowAmps;
                                }
                                if (cls.GFIHighAmps > 12500)
                                {
                                    intGFIHigh = 65535;
                                }
                                else
                                {
                                    intGFIHigh = cls.GFIHighAmps;
                                }
                                txtGFILowAmps.Text = intGFILow.ToString();
                                txtGFIHighAmps.Text = intGFIHigh.ToString();
                            }
                            else
                            {
                                if (cls.GFIAmps > 12500)
                                {
                                    intGFIAmps = 65535;
                                }
                                else
                                {
                                    intGFIAmps = cls.GFIAmps;
                                }
                                txtGFILowAmps.Text = intGFIAmps.ToString();
                            }
                        }
                        break;
                    default:
                        throw (new Exception("frmAmpsWithGFI - DisplayAmpData: Invalid control type"));
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        private void DisplayCalibrationData(clsAmpData cls)
        {
            // Displays the default percentages computed by ProcessCalFactors, so that method must
            // run first.
            float fltPhaseA = -1, fltPhaseB = -1, fltPhaseC = -1, fltGFILow = -1, fltGFIHigh = -1;
            try
            {
                switch (_typ)
                {
                    case ControlTypes.SINGLE_PHASE_MVI:
                    case ControlTypes.SINGLE_PHASE_V2:
                        fltPhaseA = _fltDefaultCalibrationFactors[0, 0];
                        txtPhaseACal.Text = $"{string.Format("{0:###0.00}", fltPhaseA)}%";
                        break;
                    case ControlTypes.THREE_PHASE_MVI:
                    case ControlTypes.THREE_PHASE_V2:
                    case ControlTypes.THREE_PHASE_V3:
                        fltPhaseA = _fltDefaultCalibrationFactors[0, 0];
                        fltPhaseB = _fltDefaultCalibrationFactors[1, 0];
                        fltPhaseC = _fltDefaultCalibrationFactors[2, 0];
                        // The same A/C swap as in DisplayAmpData keeps each calibration box beside
                        // its reading.
                        if (cls.ReverseFaultEnabled)
                        {
                            txtPhaseACal.Text = $"{string.Format("{0:###0.00}", fltPhaseC)}%";
                            txtPhaseBCal.Text = $"{string.Format("{0:###0.00}", fltPhaseB)}%";
                            txtPhaseCCal.Text = $"{string.Format("{0:###0.00}", fltPhaseA)}%";
                        }
                        else
                        {
                            txtPhaseACal.Text = $"{string.Format("{0:###0.00}", fltPhaseA)}%";
                            txtPhaseBCal.Text = $"{string.Format("{0:###0.00}", fltPhaseB)}%";
                            txtPhaseCCal.Text = $"{string.Format("{0:###0.00}", fltPhaseC)}%";
                        }
                        // GFI calibration values are shown only for THREE_PHASE_V3.
                        if (_typ == ControlTypes.THREE_PHASE_V3)
                        {
                            fltGFILow = _fltDefaultCalibrationFactors[0, 1];
                            fltGFIHigh = _fltDefaultCalibrationFactors[1, 1];
                            txtGFILowCal.Text = $"{string.Format("{0:###0.00}", fltGFILow)}%";
                            txtGFIHighCal.Text = $"{string.Format("{0:###0.00}", fltGFIHigh)}%";
                        }
                        break;
                    default:
                        throw (new Exception("frmAmpsWithGFI - DisplayCalibrationData: Invalid control type"));
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Stores the selected calibration factor for the specified phase and returns it as the raw byte to write to the unit.
        /// </summary>
        /// <param name="phase">Phase or GFI value to calibrate</param>
        private byte GetCalibrationValue(CALIBRATIONS phase)
        {
            // Stays 0 if the switch throws, so the method then returns 0.
            int intValue = 0;
            try
            {
                // Writes the selected table value back into the unit array, so a later
                // GetCalibrationValue or ProcessCalFactors sees it; phase arrives already swapped
                // for reverse fault by HandleCalibrate.
                switch (phase)
                {
                    case CALIBRATIONS.PHASE_A:
                        _intUnitCalibrationFactors[0, 0] = CAL_FACTORS[_intFactorCalibrationFactors[0, 0]];
                        intValue = _intUnitCalibrationFactors[0, 0];
                        break;
                    case CALIBRATIONS.PHASE_B:
                        _intUnitCalibrationFactors[1, 0] = CAL_FACTORS[_intFactorCalibrationFactors[1, 0]];
                        intValue = _intUnitCalibrationFactors[1, 0];
                        break;
                    case CALIBRATIONS.PHASE_C:
                        _intUnitCalibrationFactors[2, 0] = CAL_FACTORS[_intFactorCalibrationFactors[2, 0]];
                        intValue = _intUnitCalibrationFactors[2, 0];
                        break;
                    case CALIBRATIONS.GFI_LOW:
                        _intUnitCalibrationFactors[0, 1] = CAL_FACTORS[_intFactorCalibrationFactors[0, 1]];
                        intValue = _intUnitCalibrationFactors[0, 1];
                        break;
                    case CALIBRATIONS.GFI_HIGH:
                        _intUnitCalibrationFactors[1, 1] = CAL_FACTORS[_intFactorCalibrationFactors[1, 1]];
                        intValue = _intUnitCalibrationFactors[1, 1];
                        break;
                    default:
                        throw (new Exception("frmAmpsWithGFI - DisplayCalibrationData: Invalid Phase"));
                }
                // Negative values become sign-magnitude bytes: -4 becomes 132 and -127 becomes
                // 255, while positives up to 127 pass through unchanged.
                if (intValue < 0)
                {
                    intValue = NegateCalValues(intValue, true);
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
            // The value now lies in 0..255, so the cast keeps it whole.
            return (byte)intValue;
        }

        /// <summary>
        /// Sets the flags necessary to determine that the user wants to write calibration data
        /// </summary>
        /// <param name="calibration"></param>
        private void HandleCalibrate(CALIBRATIONS calibration)
        {
            try
            {
                // Only flags are set and a read is scheduled here. The write is started by
                // ReceiveAmpData after the next read completes.
                _blnWantToWrite = true;
                // Disabling the controls also clears the phase command flags and the Close button
                // until a reply re-enables them.
                _steState = STATE.STATE_CALIBRATION;
                HandleControls(false);

                // Need to reverse the PhaseA/PhaseC math
                if (_blnReverseFaultEnabled)
                {
                    // The Phase A screen controls edit row 2, so their command must write PHASE_C;
                    // the Phase C controls are swapped the same way.
                    if (calibration == CALIBRATIONS.PHASE_A)
                    {
                        calibration = CALIBRATIONS.PHASE_C;
                    }
                    else if (calibration == CALIBRATIONS.PHASE_C)
                    {
                        calibration = CALIBRATIONS.PHASE_A;
                    }
                }
                _calibration = calibration;

                // Reading may have stopped after an error, so a read is scheduled to carry the write.
                _tmrReadDataTimer.Change(_intReadAmpsTime, Timeout.Infinite);
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Enables or disables each necessary control on the form.  Also resets the can execute flags when disabling.
        /// </summary>
        /// <param name="blnEnabled"></param>
        private void HandleControls(bool blnEnabled)
        {
            try
            {
                // Only the phase controls and the Close button are switched here; the GFI controls
                // keep their state.
                spnPhaseACal.IsEnabled = blnEnabled;
                txtPhaseACal.IsEnabled = blnEnabled;
                spnPhaseBCal.IsEnabled = blnEnabled;
                txtPhaseBCal.IsEnabled = blnEnabled;
                spnPhaseCCal.IsEnabled = blnEnabled;
                txtPhaseCCal.IsEnabled = blnEnabled;
                btnPhaseAUpdate.IsEnabled = blnEnabled;
                btnPhaseBUpdate.IsEnabled = blnEnabled;
                btnPhaseCUpdate.IsEnabled = blnEnabled;
                // Flags are cleared only when disabling; re-enabling leaves them false until a
                // spin differs from the unit's value again.
                if (!blnEnabled)
                {
                    _blnCalibratePhaseACanExecute = blnEnabled;
                    _blnCalibratePhaseBCanExecute = blnEnabled;
                    _blnCalibratePhaseCCanExecute = blnEnabled;
                }
                btnClose.IsEnabled = blnEnabled;
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        private void HandleState()
        {
            var log = clsLogging.Instance(ref _sfkState);
            try
            {
                // Clears the three phase command flags; any state other than STATE_CALIBRATION
                // throws and is logged by the catch.
                if (this._steState == STATE.STATE_CALIBRATION)
                {
                    if (_blnCalibratePhaseACanExecute || _blnCalibratePhaseBCanExecute || _blnCalibratePhaseCCanExecute)
                    {
                        _blnCalibratePhaseACanExecute = false;
                        _blnCalibratePhaseBCanExecute = false;
                        _blnCalibratePhaseCCanExecute = false;
                    }
                }
                else
                {
                    throw (new Exception("HandleState: Invalid State"));
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        /// <summary>
        /// Converts the raw calibration value to an integer.  Compensates for negative numbers if necessary.
        /// </summary>
        /// <param name="intValue">Raw value to convert</param>
        /// <param name="blnAllowNegative">Determines if the value may be unsigned (ie. 128+127) or negated (ie. -1)</param>
        /// <returns>Converted value</returns>
        private int NegateCalValues(int intValue, bool blnAllowNegative)
        {
            // Values above 127 are sign-magnitude bytes: 132 minus 128 is 4, negated to -4, and
            // 128 becomes 0.
            int intNewValue = 0;
            try
            {
                intNewValue = intValue;
                if (intNewValue > 127)
                {
                    intNewValue -= 128;
                    intNewValue *= -1;
                }
                else if (intNewValue < 0)
                {
                    // With blnAllowNegative true a negative value is encoded the other way: -4
                    // becomes 4, then 132; with it false, negatives are returned unchanged.
                    if (blnAllowNegative)
                    {
                        intNewValue *= -1;
                        intNewValue += 128;
                    }
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
            return intNewValue;
        }

        /// <summary>
        /// Loops through all possible calibration factors to find the matching array entry to set as the default
        /// </summary>
        private void ProcessCalFactors()
        {
            try
            {
                // Both arrays are rebuilt on every call, so earlier spinner positions are
                // discarded.
                _fltDefaultCalibrationFactors = new float[3, 2];
                _intFactorCalibrationFactors = new int[3, 2];
                // Expects _intUnitCalibrationFactors to be at least 3 by 2; a smaller array throws
                // into the catch and leaves the rest unprocessed.
                for (int intIndex1 = 0; intIndex1 < 3; intIndex1++)
                {
                    for (int intIndex2 = 0; intIndex2 < 2; intIndex2++)
                    {
                        // Converts the raw byte to a signed value in place, e.g. 132 becomes -4
                        // and 100 stays 100.
                        _intUnitCalibrationFactors[intIndex1, intIndex2] = NegateCalValues(_intUnitCalibrationFactors[intIndex1, intIndex2], false);
                        // Finds the table position of the unit's value; a value not in CAL_FACTORS
                        // leaves the position at 0, the -4 entry.
                        for (int intIndex3 = 0; intIndex3 < CAL_FACTOR_COUNT; intIndex3++)
                        {
                            if (_intUnitCalibrationFactors[intIndex1, intIndex2] == CAL_FACTORS[intIndex3])
                            {
                                _intFactorCalibrationFactors[intIndex1, intIndex2] = intIndex3;
                                break;
                            }
                        }
                        // A value of 0 has no inverse, so its default percentage is stored as 0.
                        if (_intUnitCalibrationFactors[intIndex1, intIndex2] == 0)
                        {
                            _fltDefaultCalibrationFactors[intIndex1, intIndex2] = 0;
                        }
                        else
                        {
                            // Same formula as ButtonSpinner_Spin, so a spinner returned to this
                            // position produces an equal percentage and the command is disabled
                            // again; for example 127 gives about 0.79%.
                            _fltDefaultCalibrationFactors[intIndex1, intIndex2] = 1 / (float)_intUnitCalibrationFactors[intIndex1, intIndex2] * 100;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        private void SetupForm()
        {
            int intRemoveHeight = 0;
            try
            {
                // Picks the current culture when it is already Spanish, otherwise Spanish when the
                // application state asks for it, otherwise English.
                if (CultureInfo.CurrentCulture.Name.StartsWith("es"))
                {
                    _cicCultureInfo = CultureInfo.CurrentCulture;
                }
                else if (((clsApplicationSpecificState)_sfkState.ApplicationSpecific).DisplaySpanish)
                {
                    _cicCultureInfo = new CultureInfo("es");
                }
                else
                {
                    _cicCultureInfo = new CultureInfo("en");
                }
                // Without calibration all calibration controls are hidden, two grid rows are
                // removed and the window is shortened by their height.
                if (!_blnAllowCalibration)
                {
                    // The heights are read before the rows are removed, since removing them
                    // changes the row collection.
                    intRemoveHeight += (int)grdMain.RowDefinitions[2].ActualHeight + (int)grdMain.RowDefinitions[5].ActualHeight;
                    // Row 5 is removed before row 2 so that removing row 2 does not shift the
                    // index of the other row.
                    grdMain.RowDefinitions.RemoveAt(5);
                    grdMain.RowDefinitions.RemoveAt(2);
                    splPhaseA.Visibility = Visibility.Hidden;
                    splPhaseB.Visibility = Visibility.Hidden;
                    splPhaseC.Visibility = Visibility.Hidden;
                    splGFILow.Visibility = Visibility.Hidden;
                    splGFIHigh.Visibility = Visibility.Hidden;
                    lblCalibration.Visibility = Visibility.Hidden;
                    spnPhaseACal.Visibility = Visibility.Hidden;
                    txtPhaseACal.Visibility = Visibility.Hidden;
                    btnPhaseAUpdate.Visibility = Visibility.Hidden;
                    spnPhaseBCal.Visibility = Visibility.Hidden;
                    txtPhaseBCal.Visibility = Visibility.Hidden;
                    btnPhaseBUpdate.Visibility = Visibility.Hidden;
                    spnPhaseCCal.Visibility = Visibility.Hidden;
                    txtPhaseCCal.Visibility = Visibility.Hidden;
                    btnPhaseCUpdate.Visibility = Visibility.Hidden;
                    lblGFICalibration.Visibility = Visibility.Hidden;
                    spnGFILowCal.Visibility = Visibility.Hidden;
                    txtGFILowCal.Visibility = Visibility.Hidden;
                    btnGFILowUpdate.Visibility = Visibility.Hidden;
                    spnGFIHighCal.Visibility = Visibility.Hidden;
                    txtGFIHighCal.Visibility = Visibility.Hidden;
                    btnGFIHighUpdate.Visibility = Visibility.Hidden;
                    txtGFIHighAmps.Visibility = Visibility.Hidden;
                    lblGFIHigh.Visibility = Visibility.Hidden;
                    // After the removals the GFI label and reading move into rows 2 and 3, and the
                    // label takes the single-GFI resource text used for the GFIAmps reading.
                    lblGFILow.SetValue(Grid.RowProperty, 2);
                    lblGFIAmperes.SetValue(Grid.RowProperty, 3);
                    txtGFILowAmps.SetValue(Grid.RowProperty, 3);
                    lblGFILow.Content = System.Windows.Application.Current.Resources["Amps:lblGFI"];
                    // Shrinks the window by the removed rows' combined height.
                    this.Height -= intRemoveHeight;
                }
                else
                {
                    // In calibration mode the title is prefixed with the localized calibration
                    // text.
                    this.Title = _clsResources.FindResourceString("Constant:Calibration") + " / " + this.Title;
                }
                // Single-phase units show only Phase A; its reading and calibration controls span
                // two columns and every Phase B and C control is hidden.
                if (_typ == ControlTypes.SINGLE_PHASE_MVI || _typ == ControlTypes.SINGLE_PHASE_V2)
                {
                    lblAmperes.SetValue(Grid.ColumnSpanProperty, 2);
                    lblCalibration.SetValue(Grid.ColumnSpanProperty, 2);
                    txtPhaseAAmps.SetValue(Grid.ColumnProperty, 2);
                    txtPhaseAAmps.SetValue(Grid.ColumnSpanProperty, 2);
                    splPhaseA.SetValue(Grid.ColumnProperty, 2);
                    splPhaseA.SetValue(Grid.ColumnSpanProperty, 2);
                    lblPhaseA.Visibility = Visibility.Visible;
                    lblPhaseB.Visibility = Visibility.Hidden;
                    lblPhaseC.Visibility = Visibility.Hidden;
                    txtPhaseBAmps.Visibility = Visibility.Hidden;
                    splPhaseB.Visibility = Visibility.Hidden;
                    spnPhaseBCal.Visibility = Visibility.Hidden;
                    txtPhaseBCal.Visibility = Visibility.Hidden;
                    btnPhaseBUpdate.Visibility = Visibility.Hidden;
                    txtPhaseCAmps.Visibility = Visibility.Hidden;
                    splPhaseC.Visibility = Visibility.Hidden;
                    spnPhaseCCal.Visibility = Visibility.Hidden;
                    txtPhaseCCal.Visibility = Visibility.Hidden;
                    btnPhaseCUpdate.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception err)
            {
                clsEventLog.WriteError(ref _sfkState, err, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, err);
            }
        }

        #endregion Helpers
    }
}
