/*
 * Shows live phase current readings from a connected unit and, when calibration is allowed, lets
 * the user step each phase's calibration factor and write it back. Two one-shot System.Threading
 * timers drive a polling loop. The read timer asks the controller for amps, plus calibration data
 * on the first pass. The controller calls back into ReceiveAmpData on the UI thread, which re-arms
 * either the read timer or, when an update was requested, the write timer. Each timer callback
 * sends a request only while _blnCommunicating is clear, and _blnWritingCalData blocks closing
 * while a write is outstanding. Calibration values move between the unit's byte form, an index
 * into CAL_FACTORS that the spinners step through, and a percentage shown on screen.
 */
using C1.WPF.FlexGrid;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using ESetIII.Interfaces;
using System;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VelriZa.ErrorHandling;
using Xceed.Wpf.Toolkit;

namespace ESetIII
{
	public partial class frmAmps : Window, IView
	{
		/// <summary>
		/// Phase calibration commands; the CanExecute handlers below answer from the three
		/// per-phase flags, and each Executed handler takes the same path as the matching Update
		/// button.
		/// </summary>
		public static RoutedCommand
			CalibratePhaseACMD = new RoutedCommand(),
			CalibratePhaseBCMD = new RoutedCommand(),
			CalibratePhaseCCMD = new RoutedCommand();
	    /// <summary>
	    /// Ordered table of calibration values that the spinners step through by index 0 to 64:
	    /// index 0 holds -4, 31 holds -127, 32 holds 0, 33 holds 127 and 64 holds 4. Shown as
	    /// 1/value*100, the percentage rises with the index, e.g. -25.00% at index 0, -0.79% at 31,
	    /// 0.00% at 32, 0.79% at 33 and 25.00% at 64.
	    /// </summary>
	    private int[] CAL_FACTORS = new int[] {-4, -5, -6, -7, -8, -9, -10, -11, -12, -13, -14, -15, -16, -17, -18,
            -19, -20, -21, -23, -25, -27, -29, -31, -33, -40, -44, -50, -57, -67, -80, -100, -127, 0, 127, 100, 80,
            67, 57, 50, 44, 40, 33, 31, 29, 27, 25, 23, 21, 20, 19, 18, 17, 16, 15, 14, 13, 12, 11, 10, 9, 8, 7, 6,
            5, 4 };
	    /// <summary>
	    /// Must equal the length of CAL_FACTORS; it bounds both the spinner index and the lookup
	    /// loop in ProcessCalFactors.
	    /// </summary>
	    private const int CAL_FACTOR_COUNT = 65;
		private VelriZa.State.clsState _sfkState;
		protected ESetIII.Classes.clsResources _clsResources;
        private CultureInfo _cicCultureInfo;
		private bool _blnDisposed;
		private bool _blnFormLoading;
		/// <summary>
		/// Both timers start disarmed and are only ever armed for a single firing, because the
		/// period is always Timeout.Infinite, so each callback runs once per Change call on a
		/// thread-pool thread, not the UI thread.
		/// </summary>
		private Timer _tmrReadDataTimer;
		private Timer _tmrWriteDataTimer;
        /// <summary>
        /// Delays in milliseconds from the ReadAmpsTimer and WriteAmpsTimer app settings; the read
        /// delay spaces successive polls, and the write delay is both the wait before a write and
        /// the retry interval while a request is still in flight.
        /// </summary>
        private int _intReadAmpsTime, _intWriteAmpsTime;
		private IController _Controller;
        private clsBRARIMEXBase.ControlTypes _typ;
		private bool _blnAllowCalibration;
		/// <summary>
		/// Set once calibration data has been read; while it is false and calibration is allowed,
		/// the next poll asks for calibration data too. A completed write clears it so the new
		/// values are read back.
		/// </summary>
		private bool _blnCalibrationDataReceived;
		/// <summary>
		/// ButtonSpinner_Spin sets a flag when the chosen factor differs from the value read from
		/// the unit; HandleControls(false) and HandleState clear them.
		/// </summary>
		private bool _blnCalibratePhaseACanExecute;
		private bool _blnCalibratePhaseBCanExecute;
		private bool _blnCalibratePhaseCCanExecute;
		/// <summary>
		/// Set to STATE_PHASE_CALIBRATION by HandleCalibrate and back to STATE_NONE when the write
		/// completes.
		/// </summary>
		private STATE _steState;
		/// <summary>
		/// True from the moment a read or write request is sent until its reply or an error
		/// arrives; the timer callbacks skip or defer a request while it is set. Both the timer
		/// threads and the UI thread read and write it.
		/// </summary>
		private bool _blnCommunicating;
	    /// <summary>
	    /// Raw factors from the unit, indexed [phase row, column]; ProcessCalFactors rewrites them
	    /// in signed form and GetCalibrationValue overwrites column 0 of the row being written.
	    /// </summary>
	    private int[,] _intUnitCalibrationFactors;
	    /// <summary>
	    /// Percentages computed from the unit values when calibration data arrives; a spinner value
	    /// is compared against these to decide whether an update is enabled.
	    /// </summary>
	    private float[,] _fltDefaultCalibrationFactors;
	    /// <summary>
	    /// Positions in CAL_FACTORS for each unit value, column 0 being what the spinners move. It
	    /// stays null until the first calibration read, so spinning before then does nothing.
	    /// </summary>
	    private int[,] _intFactorCalibrationFactors;
		/// <summary>
		/// Copied from every amp reply; when true, rows A and C are swapped between screen and
		/// data, so the on-screen A controls show and edit row 2 and the C controls row 0.
		/// </summary>
		private bool _blnReverseFaultEnabled;
		/// <summary>
		/// Set by any successful spin and cleared after a write completes; Form_Closing asks for
		/// confirmation while it is set.
		/// </summary>
		private bool _blnIsDirty;
        /// <summary>
        /// Phase to write, already swapped for reverse fault by HandleCalibrate, so it names the
        /// data row rather than the on-screen control.
        /// </summary>
        private clsBRARIMEXBase.CALIBRATIONS _phsCalibrationPhase;
        /// <summary>
        /// _blnWantToWrite marks an update that the next ReceiveAmpData turns into a write;
        /// _blnWritingCalData is set once the write is sent and blocks closing until completion or
        /// an error.
        /// </summary>
        private bool _blnWantToWrite, _blnWritingCalData;

		enum STATE : int
		{
			STATE_NONE = 0,
			STATE_PHASE_CALIBRATION = 1,
		}

		/// <summary>
		/// Wires all events and creates the timers disarmed; nothing is read from the unit until
		/// Form_Loaded arms the read timer. A missing or non-numeric timer setting makes int.Parse
		/// throw, which is logged and reported like every other failure in this window.
		/// </summary>
		public frmAmps(ref VelriZa.State.clsState sfkState,
			ref ESetIII.Classes.clsResources clsResource, ref IController Controller)
		{
			try
			{
				_blnFormLoading = true;

			    // The wait cursor is restored in the finally block of Form_Loaded.
			    Cursor = Cursors.Wait;

				InitializeComponent();

				_sfkState = sfkState;
				_clsResources = clsResource;
				_Controller = Controller;

				Loaded += new RoutedEventHandler(Form_Loaded);
				Closing += new CancelEventHandler(Form_Closing);
				btnClose.Click += new RoutedEventHandler(Button_Click);
				btnPhaseAUpdate.Click += new RoutedEventHandler(Button_Click);
				btnPhaseBUpdate.Click += new RoutedEventHandler(Button_Click);
				btnPhaseCUpdate.Click += new RoutedEventHandler(Button_Click);

				//Attach handles for the events raised from the Controls
				spnPhaseACal.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);
				spnPhaseBCal.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);
				spnPhaseCCal.Spin += new EventHandler<SpinEventArgs>(ButtonSpinner_Spin);

                _intReadAmpsTime = int.Parse(
                    ConfigurationManager.AppSettings["ReadAmpsTimer"], NumberStyles.Number, CultureInfo.InvariantCulture);
                _intWriteAmpsTime = int.Parse(
                    ConfigurationManager.AppSettings["WriteAmpsTimer"], NumberStyles.Number, CultureInfo.InvariantCulture);
				_tmrReadDataTimer = new Timer(new TimerCallback(HandleReadDataTimer), null,
					Timeout.Infinite, Timeout.Infinite);
				_tmrWriteDataTimer = new Timer(new TimerCallback(HandleWriteDataTimer), null,
					Timeout.Infinite, Timeout.Infinite);
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		#region IView Implementation
		public void DisplayFirmwareProgressWindow(string strOperation, string strFilename, int intTotalBytes)
		{
			try
			{
				throw new Exception("frmAmps - DisplayFirmwareProgressWindow: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void DisplayCurveProgressWindow(string strOperation, int intTotalBytes)
		{
			try
			{
				throw new Exception("frmAmps - DisplayCurveProgressWindow: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void UpdateProgress(int intBytesProccessed)
		{
			try
			{
				throw new Exception("frmAmps - UpdateProgress: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void CloseProgressWindow()
		{
			try
			{
				throw new Exception("frmAmps - CloseProgressWindow: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void FirmwareUploadComplete()
		{
			try
			{
				throw new Exception("frmAmps - FirmwareUploadComplete: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void DisplayFirmwareVersion(string strFirmwareVersion)
		{
			try
			{
				throw new Exception("frmAmps - DisplayFirmwareVersion: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		private delegate void dlgDisplayError(string strMessage);
		/// <summary>
		/// May be called from any thread; off the UI thread it re-invokes itself through the
		/// Dispatcher. It stops the read timer and clears the communication and write flags so the
		/// controls and closing work again, but polling stays stopped until HandleCalibrate or
		/// SetControlType re-arms the timer.
		/// </summary>
		public void DisplayError(string strMessage)
		{
			try
			{
				if (Dispatcher.CheckAccess())
				{
				    _tmrReadDataTimer.Change(Timeout.Infinite, Timeout.Infinite);
					lblStatus.Content = _clsResources.FindResourceString("StatusMessage:CommunicationError");
					// MessageBox.Show blocks here, so the flags below are cleared only after the
					// user dismisses the error.
					System.Windows.MessageBox.Show(this, strMessage, _clsResources.FindResourceString("MessageBoxTitle:SystemError"), 
						MessageBoxButton.OK, MessageBoxImage.Error);
					_blnCommunicating = false;
					_blnWritingCalData = false;
					HandleControls(true);
				}
				else
				{
					Dispatcher.Invoke(new dlgDisplayError(DisplayError), strMessage);
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		private delegate void dlgDisplayStatusMessage(string strMessage);
		/// <summary>
		/// Skips the update once the form has closed, so late status calls from the controller do
		/// not touch the label.
		/// </summary>
		public void DisplayStatusMessage(string strMessage)
		{
			try
			{
				if (!_blnDisposed)
				{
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
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void GetPasswordComplete(string strPassword)
		{
			try
			{
				throw new Exception("frmAmps - GetPasswordComplete: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void SetPasswordComplete()
		{
			try
			{
				throw new Exception("frmAmps - SetPasswordComplete: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void ResetFaultCounterComplete()
		{
			try
			{
				throw new Exception("frmAmps - ResetFaultCounterComplete: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void DisplayMessage(string strMessage)
		{
			try
			{
				throw new Exception("frmAmps - DisplayMessage: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void DisplayFaultData(clsFaultData clsData)
		{
			try
			{
				throw new Exception("frmAmps - DisplayFaultData: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void DisplayFaultDataGrid(clsFaultDataGrid clsData)
		{
			try
			{
				throw new Exception("frmAmps - DisplayFaultDataGrid: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		private delegate void dlgAmpData(clsAmpData cls);
		/// <summary>
		/// Controller callback for both kinds of read. It returns at once after the form has
		/// closed; otherwise the work runs on the UI thread via Dispatcher.Invoke, which blocks the
		/// calling thread until it is done.
		/// </summary>
		public void ReceiveAmpData(clsAmpData cls)
		{
		    clsLogging log = clsLogging.Instance(ref _sfkState);

		    try
			{
			    if (_blnDisposed) return;

				if (Dispatcher.CheckAccess())
				{
					// Save the reverse fault setting
					_blnReverseFaultEnabled = cls.ReverseFaultEnabled;

					if (cls.DataType == clsAmpData.DATA_TYPE.TYPE_CALIBRATION)
					{
                        log.LogMessage("frmAmps - DisplayAmps: Received Amp/Calibration Data ... ");
						lblStatus.Content = _clsResources.FindResourceString("StatusMessage:ReceivedAmpCalData");

						// Process Cal Factors
                        log.LogMessage("frmAmps - DisplayAmps: Processing Calibration Data ... ");
						lblStatus.Content = _clsResources.FindResourceString("StatusMessage:ProcessingCalibrationData");
						// ProcessCalFactors must run before DisplayCalibrationData, which reads
						// the percentages it computes.
						_intUnitCalibrationFactors = cls.UnitCalibrationData;
						ProcessCalFactors();

						// Display Calibration Data
                        log.LogMessage("frmAmps - DisplayAmps: Displaying Calibration Data ... ");
						lblStatus.Content = _clsResources.FindResourceString("StatusMessage:DisplayingCalibrationData");
						DisplayCalibrationData(cls);

						// Display Amps
                        log.LogMessage("frmAmps - DisplayAmps: Displaying Amp Data ... ");
						lblStatus.Content = _clsResources.FindResourceString("StatusMessage:DisplayingAmpData");
						DisplayAmpData(cls);

						// Later polls now read amps only, and the calibration controls that
						// HandleCalibrate disabled are enabled again.
						_blnCalibrationDataReceived = true;
					    HandleControls(true);
					}
					else
					{
                        log.LogMessage("frmAmps - DisplayAmps: Received Amp Data ... ");
						lblStatus.Content = _clsResources.FindResourceString("StatusMessage:ReceivedAmpData");

						// Display Amps
                        log.LogMessage("frmAmps - DisplayAmps: Displaying Amp Data ... ");
						lblStatus.Content = _clsResources.FindResourceString("StatusMessage:DisplayingAmpData");
						DisplayAmpData(cls);
					}

					// Clearing the flag before re-arming lets the next timer callback send a
					// request.
					_blnCommunicating = false;

				    // A pending update is sent only after a read has completed, and while a write
				    // is queued the read timer is not re-armed, so polling pauses until the write
				    // finishes.
				    if (!_blnWantToWrite)
				    {
                        _tmrReadDataTimer.Change(_intReadAmpsTime, Timeout.Infinite);
				    }
				    else
				    {
                        log.LogMessage("frmAmps - HandleCalibrate: Handling Calibrate " + 
                            _phsCalibrationPhase.ToString() + " ... ");
                        lblStatus.Content = _clsResources.FindResourceString("StatusMessage:UpdatingCalSettings");
                        _tmrWriteDataTimer.Change(_intWriteAmpsTime, Timeout.Infinite);
				        // Cleared here so the write is queued once; HandleWriteDataTimer retries
				        // on its own if the channel is still busy.
				        _blnWantToWrite = false;
				    }
				}
				else
				{
					Dispatcher.Invoke(new dlgAmpData(ReceiveAmpData), cls);
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void DisplayCalibrationSettings(clsSettings cls)
		{
			try
			{
				throw new Exception("frmAmps - DisplayCalibrationSettings: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public void WriteSettingsComplete()
		{
			try
			{
				throw new Exception("frmAmps - WriteSettingsComplete: Not Implemented");
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

        private delegate void dlgWriteAmpCalibration();
		/// <summary>
		/// Controller callback after a calibration write, run on the UI thread. It resets the state
		/// so the next read fetches calibration data again, clears the dirty flag so the form can
		/// close without a prompt, and asks the controller to detect the control type again; it
		/// does not re-arm the read timer itself.
		/// </summary>
		public void WriteAmpCalibrationComplete()
		{
			clsLogging log = clsLogging.Instance(ref _sfkState);

			try
			{
				if (Dispatcher.CheckAccess())
				{
				    _steState = STATE.STATE_NONE;

				    log.LogMessage("frmAmps - WriteAmpCalibrationComplete: Calibration Complete");
                    lblStatus.Content = _clsResources.FindResourceString("StatusMessage:CalibrationComplete");
                    _blnCommunicating = false;
				    _blnCalibrationDataReceived = false;
					_blnIsDirty = false;
					_blnWritingCalData = false;

					// Detect the type of control again to refresh all parameters
					_Controller.AutoDetectControlType();
				}
				else
				{
					Dispatcher.Invoke(new dlgWriteAmpCalibration(WriteAmpCalibrationComplete));
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

        /// <summary>
        /// Re-arms the one-shot read timer so polling resumes; layout and display still follow the
        /// ControlType property set before loading.
        /// </summary>
        public void SetControlType(clsBRARIMEXBase.ControlTypes typ, clsBRARIMEXBase.UNIT_STATUS status)
		{
			try
			{
				_tmrReadDataTimer.Change(_intReadAmpsTime, Timeout.Infinite);
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		public bool Disposed
		{
			get
			{
				return _blnDisposed;
			}
		}

		/// <summary>
		/// Chooses single- or three-phase layout in SetupForm and the matching display in
		/// DisplayAmpData and DisplayCalibrationData, where any other type throws and is logged.
		/// </summary>
		public clsBRARIMEXBase.ControlTypes ControlType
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
		/// When false, SetupForm removes the calibration row and polling never requests calibration
		/// data.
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
		#endregion

		#region CanExecutes
		private void CalibratePhaseACanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnCalibratePhaseACanExecute;
			e.Handled = true;
		}
		private void CalibratePhaseAExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleCalibrate(clsBRARIMEXBase.CALIBRATIONS.PHASE_A);
		}
		private void CalibratePhaseBCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnCalibratePhaseBCanExecute;
			e.Handled = true;
		}
		private void CalibratePhaseBExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleCalibrate(clsBRARIMEXBase.CALIBRATIONS.PHASE_B);
		}
		private void CalibratePhaseCCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnCalibratePhaseCCanExecute;
			e.Handled = true;
		}
		private void CalibratePhaseCExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleCalibrate(clsBRARIMEXBase.CALIBRATIONS.PHASE_C);
		}
		#endregion

		#region Handle Events
		/// <summary>
		/// One handler for all four buttons, dispatched on the control's Name; a name not listed
		/// throws and is logged. Setting DialogResult on btnClose closes the dialog, which goes
		/// through Form_Closing.
		/// </summary>
		protected void Button_Click(object sender, System.EventArgs e)
		{
			try
			{
				switch (((Button)sender).Name)
				{
					case "btnClose":
						DialogResult = true;
						break;
					case "btnPhaseAUpdate":
						HandleCalibrate(clsBRARIMEXBase.CALIBRATIONS.PHASE_A);
						break;
					case "btnPhaseBUpdate":
						HandleCalibrate(clsBRARIMEXBase.CALIBRATIONS.PHASE_B);
						break;
					case "btnPhaseCUpdate":
						HandleCalibrate(clsBRARIMEXBase.CALIBRATIONS.PHASE_C);
						break;
					default:
						throw new Exception("Button_Click: Invalid Button Name");
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		/// <summary>
		/// Steps the phase's index in CAL_FACTORS by one and shows the resulting percentage.
		/// Nothing changes before calibration data has arrived or when the index is already at 0 or
		/// 64. For example, from index 33 (127, 0.79%) an increase moves to 34 (100) and shows
		/// 1.00%.
		/// </summary>
		protected void ButtonSpinner_Spin(object sender, SpinEventArgs e)
		{
			int intPhase = -1;
			float fltFactor = -1;
			bool blnMaxed = false;

			try
			{
				if (_intFactorCalibrationFactors == null)
				{
					return;
				}

				switch (((ButtonSpinner)sender).Name)
				{
					case "spnPhaseACal":
						// Under reverse fault the on-screen A spinner edits data row 2 and C edits
						// row 0; B always edits row 1.
						intPhase = _blnReverseFaultEnabled ? 2 : 0;
						break;
					case "spnPhaseBCal":
						intPhase = 1;
						break;
					case "spnPhaseCCal":
						intPhase = _blnReverseFaultEnabled ? 0 : 2;
						break;
					default:
						throw new Exception("ButtonSpinner_Spin: Invalid ButtonSpinner Name");
				}

				if (e.Direction == SpinDirection.Increase)
				{
					if (_intFactorCalibrationFactors[intPhase, 0] < CAL_FACTOR_COUNT - 1)
					{
						_intFactorCalibrationFactors[intPhase, 0] += 1;
					}
					else
					{
						blnMaxed = true;
					}
				}
				else
				{
					if (_intFactorCalibrationFactors[intPhase, 0] > 0)
					{
						_intFactorCalibrationFactors[intPhase, 0] -= 1;
					}
					else
					{
						blnMaxed = true;
					}
				}

				if (blnMaxed == false)
				{
					// Every table entry lies between -127 and 127, so NegateCalValues returns it
					// unchanged, and the percentage is 1/value*100, the same formula
					// ProcessCalFactors uses for the baseline.
					fltFactor = NegateCalValues(CAL_FACTORS[_intFactorCalibrationFactors[intPhase, 0]], false);

                    // The 0 entry at index 32 is kept as 0 rather than divided, so it shows as
                    // 0.00%.
                    if (fltFactor != 0)
					{
						fltFactor = 1 / fltFactor * 100;
					}

					switch (((ButtonSpinner)sender).Name)
					{
						case "spnPhaseACal":
							txtPhaseACal.Text = string.Format("{0:###0.00}", fltFactor) + "%";
							// The update command is enabled only while the value differs from the
							// one read from the unit, so stepping back to it disables the command
							// again; both sides come from the same float formula.
							_blnCalibratePhaseACanExecute = fltFactor != _fltDefaultCalibrationFactors[intPhase, 0];
							break;
						case "spnPhaseBCal":
							txtPhaseBCal.Text = string.Format("{0:###0.00}", fltFactor) + "%";
							_blnCalibratePhaseBCanExecute = fltFactor != _fltDefaultCalibrationFactors[intPhase, 0];
							break;
						case "spnPhaseCCal":
							txtPhaseCCal.Text = string.Format("{0:###0.00}", fltFactor) + "%";
							_blnCalibratePhaseCCanExecute = fltFactor != _fltDefaultCalibrationFactors[intPhase, 0];
							break;
						default:
							throw new Exception("ButtonSpinner_Spin: Invalid ButtonSpinner Name");
					}

					// Any successful step marks the form dirty, even one that returns to the
					// original value.
					_blnIsDirty = true;
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		/// <summary>
		/// SetupForm runs on Loaded, so ControlType and Calibration set after construction take
		/// effect and row heights can be measured. Then the first read is armed, and the finally
		/// block restores the cursor even when setup fails.
		/// </summary>
		protected void Form_Loaded(object sender, System.EventArgs e)
		{
			try
			{
				SetupForm();

                lblStatus.Content = _clsResources.FindResourceString("StatusMessage:ReadAmpData");
                // Start the reading of the amps
                _tmrReadDataTimer.Change(_intReadAmpsTime, Timeout.Infinite);
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
			finally
			{
				Cursor = Cursors.Arrow;
				_blnFormLoading = false;
			}
		}

        /// <summary>
        /// Closing is refused while a write is outstanding, and also when there are unsaved steps
        /// that the user does not agree to discard. When closing goes ahead, both timers are
        /// stopped and disposed, all handlers are detached and _blnDisposed is set, which makes
        /// late timer callbacks and controller replies return early.
        /// </summary>
        protected void Form_Closing(object sender, CancelEventArgs e)
        {
            if (!_blnWritingCalData)
            {
                if (CheckDirty())
                {
                    _blnWantToWrite = false;
                    _tmrReadDataTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _tmrReadDataTimer.Dispose();
                    _tmrReadDataTimer = null;
                    _tmrWriteDataTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    _tmrWriteDataTimer.Dispose();
                    _tmrWriteDataTimer = null;

                    Loaded -= Form_Loaded;
                    Closing -= Form_Closing;
                    btnClose.Click -= Button_Click;
                    btnPhaseAUpdate.Click -= Button_Click;
                    btnPhaseBUpdate.Click -= Button_Click;
                    btnPhaseCUpdate.Click -= Button_Click;

                    //Detach handles for the events raised from the Controls
                    spnPhaseACal.Spin -= ButtonSpinner_Spin;
                    spnPhaseBCal.Spin -= ButtonSpinner_Spin;
                    spnPhaseCCal.Spin -= ButtonSpinner_Spin;

                    // A close through the window frame leaves DialogResult unset, so it is
                    // reported as false; btnClose has already set it to true.
                    if (DialogResult == null) DialogResult = false;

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

		#region Private Methods
		/// <summary>
		/// Returns true when closing may proceed: whenever nothing was changed, otherwise only when
		/// the user answers Yes. If the message box throws, it returns false and the close is
		/// cancelled.
		/// </summary>
		private bool CheckDirty()
		{
			bool blnReturn = false;

			try
			{
				if (_blnIsDirty)
				{
					if (System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:DiscardChangesConfirm"),
						_clsResources.FindResourceString("MessageBoxTitle:Confirmation"),
						MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						blnReturn = true;
					}
				}
				else
				{
					blnReturn = true;
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}

			return blnReturn;
		}

		/// <summary>
		/// Disarms its timer, then sends one request unless another is already in flight; in that
		/// case nothing is re-armed here, and the pending reply's ReceiveAmpData resumes polling.
		/// The first request after loading or after a write also reads calibration data when
		/// calibration is allowed.
		/// </summary>
		private void HandleReadDataTimer(object state)
		{
            clsLogging log = clsLogging.Instance(ref _sfkState);

			try
			{
			    // After closing, the timer field is null, so this check must come before the
			    // Change call.
			    if (_blnDisposed) return;
				_tmrReadDataTimer.Change(Timeout.Infinite, Timeout.Infinite);

				if (_blnCommunicating == false)
				{
					_blnCommunicating = true;

				    if (_blnAllowCalibration && !_blnCalibrationDataReceived)
                    {
                        log.LogMessage("frmAmps - HandleReadDataTimer: Reading Amp & Cal Data ... ");
                        _Controller.ReadAmpCalibration();
                    }
				    else
                    {
                        log.LogMessage("frmAmps - HandleReadDataTimer: Reading Amp Data ... ");
                        _Controller.ReadAmps();
                    }
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

        /// <summary>
        /// Sends the stored phase's new value once the channel is free; if a request is still in
        /// flight, it re-arms itself after the write delay and tries again.
        /// </summary>
        private void HandleWriteDataTimer(object state)
        {
            try
            {
                if (_blnDisposed) return;
                _tmrWriteDataTimer.Change(Timeout.Infinite, Timeout.Infinite);

                if (_blnCommunicating == false)
                {
                    _blnCommunicating = true;
                    _blnWritingCalData = true;
                    
                    // GetCalibrationValue also stores the chosen value in
                    // _intUnitCalibrationFactors before it is sent.
                    _Controller.SetAmpCalibration(_phsCalibrationPhase, GetCalibrationValue(_phsCalibrationPhase));
                }
                else
                {
                    _tmrWriteDataTimer.Change(_intWriteAmpsTime, Timeout.Infinite);
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }

		/// <summary>
		/// In phase calibration state it clears all three command flags; any other state throws and
		/// is logged.
		/// </summary>
		private void HandleState()
		{
		    clsLogging log = clsLogging.Instance(ref _sfkState);

			try
			{
				if (_steState == STATE.STATE_PHASE_CALIBRATION)
				{
					if (_blnCalibratePhaseACanExecute || 
						_blnCalibratePhaseBCanExecute || 
						_blnCalibratePhaseCCanExecute)
					{
						_blnCalibratePhaseACanExecute = false;
						_blnCalibratePhaseBCanExecute = false;
						_blnCalibratePhaseCCanExecute = false;
					}
				}
				else
				{
					throw new Exception("HandleState: Invalid State");
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		/// <summary>
		/// Readings above 12500 are shown as 65535 (UInt16.MaxValue) instead of their value.
		/// Single-phase types show phase A only; three-phase types show all three, with A and C
		/// swapped on screen when reverse fault is enabled. Any other control type throws, is
		/// logged and leaves the boxes unchanged.
		/// </summary>
		private void DisplayAmpData(clsAmpData cls)
		{
			uint uintPhaseAAmps = 0;
			uint uintPhaseBAmps = 0;
			uint uintPhaseCAmps = 0;

			try
			{
				switch (_typ)
				{
					case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
					case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
                        txtPhaseAAmps.Text = cls.PhaseAAmps > 12500 ? UInt16.MaxValue.ToString() : cls.PhaseAAmps.ToString();
						break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
					case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
					case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
						uintPhaseAAmps = cls.PhaseAAmps > 12500 ? UInt16.MaxValue : cls.PhaseAAmps;
						uintPhaseBAmps = cls.PhaseBAmps > 12500 ? UInt16.MaxValue : cls.PhaseBAmps;
						uintPhaseCAmps = cls.PhaseCAmps > 12500 ? UInt16.MaxValue : cls.PhaseCAmps;

						if (cls.ReverseFaultEnabled)
						{
							txtPhaseAAmps.Text = uintPhaseCAmps.ToString();
							txtPhaseBAmps.Text = uintPhaseBAmps.ToString();
							txtPhaseCAmps.Text = uintPhaseAAmps.ToString();
						}
						else
						{
							txtPhaseAAmps.Text = uintPhaseAAmps.ToString();
							txtPhaseBAmps.Text = uintPhaseBAmps.ToString();
							txtPhaseCAmps.Text = uintPhaseCAmps.ToString();
						}
						break;
					default:
						throw new Exception("frmAmps - DisplayAmpData: Invalid control type");
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		/// <summary>
		/// Shows the baseline percentages from ProcessCalFactors, column 0 only, with the same A
		/// and C swap as DisplayAmpData; cls supplies only the reverse fault flag.
		/// </summary>
		private void DisplayCalibrationData(clsAmpData cls)
		{
			float phaseACalibration = -1;
			float phaseBCalibration = -1;
			float phaseCCalibration = -1;

			try
			{
				switch(_typ)
				{
					case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
					case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
						phaseACalibration = _fltDefaultCalibrationFactors[0, 0];
						txtPhaseACal.Text = string.Format("{0:###0.00}", phaseACalibration) + "%";
						break;
                    case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
					case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
					case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
						phaseACalibration = _fltDefaultCalibrationFactors[0, 0];
						phaseBCalibration = _fltDefaultCalibrationFactors[1, 0];
						phaseCCalibration = _fltDefaultCalibrationFactors[2, 0];

						if (cls.ReverseFaultEnabled)
						{
							txtPhaseACal.Text = string.Format("{0:###0.00}", phaseCCalibration) + "%";
							txtPhaseBCal.Text = string.Format("{0:###0.00}", phaseBCalibration) + "%";
							txtPhaseCCal.Text = string.Format("{0:###0.00}", phaseACalibration) + "%";							
						}
						else
						{
							txtPhaseACal.Text = string.Format("{0:###0.00}", phaseACalibration) + "%";
							txtPhaseBCal.Text = string.Format("{0:###0.00}", phaseBCalibration) + "%";
							txtPhaseCCal.Text = string.Format("{0:###0.00}", phaseCCalibration) + "%";
						}
						break;
					default:
						throw new Exception("frmAmps - DisplayCalibrationData: Invalid control type");
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

        /// <summary>
        /// Turns the selected table entry for a data row into the byte sent to the unit and stores
        /// the signed value back in _intUnitCalibrationFactors. Negative values become 128 plus
        /// their magnitude: index 19 holds -25, which is sent as 153; index 34 holds 100, which is
        /// sent as 100.
        /// </summary>
        private byte GetCalibrationValue(clsBRARIMEXBase.CALIBRATIONS phase)
        {
            int intValue = 0;

            try
            {
                switch (phase)
                {
                    case clsBRARIMEXBase.CALIBRATIONS.PHASE_A:
                        _intUnitCalibrationFactors[0, 0] = CAL_FACTORS[_intFactorCalibrationFactors[0, 0]];
                        intValue = _intUnitCalibrationFactors[0, 0];
                        break;
                    case clsBRARIMEXBase.CALIBRATIONS.PHASE_B:
                        _intUnitCalibrationFactors[1, 0] = CAL_FACTORS[_intFactorCalibrationFactors[1, 0]];
                        intValue = _intUnitCalibrationFactors[1, 0];
                        break;
                    case clsBRARIMEXBase.CALIBRATIONS.PHASE_C:
                        _intUnitCalibrationFactors[2, 0] = CAL_FACTORS[_intFactorCalibrationFactors[2, 0]];
                        intValue = _intUnitCalibrationFactors[2, 0];
                        break;
                    default:
                        throw new Exception("frmAmps - DisplayCalibrationData: Invalid Phase");
                }
                if (intValue < 0)
                {
                    intValue = NegateCalValues(intValue, true);
                }
            }
            catch (Exception ex)
            {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            // On an invalid phase or any failure the value stays 0, so 0 is what gets sent.
            return (byte)intValue;
        }

		private delegate void dlgHandleCalibrate(clsBRARIMEXBase.CALIBRATIONS phase);
		/// <summary>
		/// Writing does not start here. The phase is stored, a read is scheduled, and ReceiveAmpData
		/// arms the write timer once a read returns, so a write never overlaps a read.
		/// </summary>
		private void HandleCalibrate(clsBRARIMEXBase.CALIBRATIONS phase)
		{
		    try
			{
			    _blnWantToWrite = true;
                _steState = STATE.STATE_PHASE_CALIBRATION;
                // Disabling the controls also clears the three command flags, so no second update
                // can be requested until a reply or an error enables them again.
                HandleControls(false);

				// Under reverse fault, on-screen A and C map to their swapped data rows, the same
				// rows their spinners edited; B is never swapped.
				if (phase != clsBRARIMEXBase.CALIBRATIONS.PHASE_B && _blnReverseFaultEnabled)
				{
				    phase = phase == clsBRARIMEXBase.CALIBRATIONS.PHASE_A ? 
                        clsBRARIMEXBase.CALIBRATIONS.PHASE_C : clsBRARIMEXBase.CALIBRATIONS.PHASE_A;
				}

			    _phsCalibrationPhase = phase;

			    // Polling may have stopped after an error, so a read is scheduled to carry the write.
			    _tmrReadDataTimer.Change(_intReadAmpsTime, Timeout.Infinite);
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		/// <summary>
		/// Enables or disables every calibration control and the Close button together. Disabling
		/// also clears the command flags; enabling does not set them, so the commands stay off
		/// until the next spin.
		/// </summary>
		private void HandleControls(bool blnEnabled)
		{
			try
			{
				spnPhaseACal.IsEnabled = blnEnabled;
				txtPhaseACal.IsEnabled = blnEnabled;
				spnPhaseBCal.IsEnabled = blnEnabled;
				txtPhaseBCal.IsEnabled = blnEnabled;
				spnPhaseCCal.IsEnabled = blnEnabled;
				txtPhaseCCal.IsEnabled = blnEnabled;
				btnPhaseAUpdate.IsEnabled = blnEnabled;
				btnPhaseBUpdate.IsEnabled = blnEnabled;
				btnPhaseCUpdate.IsEnabled = blnEnabled;

				if (blnEnabled == false)
				{
					_blnCalibratePhaseACanExecute = blnEnabled;
					_blnCalibratePhaseBCanExecute = blnEnabled;
					_blnCalibratePhaseCCanExecute = blnEnabled;
				}

				btnClose.IsEnabled = blnEnabled;
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}

		/// <summary>
		/// Converts between the unit's byte form and a signed value. Inputs above 127 are read as
		/// 128 plus a magnitude and returned negative: 132 becomes -4, and 128 becomes 0. With
		/// blnAllowNegative set, a negative input goes the other way: -4 becomes 132. Other inputs,
		/// including negatives when the flag is clear, are returned unchanged.
		/// </summary>
		private int NegateCalValues(int intValue, bool blnAllowNegative)
		{
			int intReturn = 0;

			try
			{
				intReturn = intValue;
				if (intReturn > 127)
				{
					intReturn -= 128;
					intReturn *= -1;
				}
				else if (intReturn < 0)
				{
					if (blnAllowNegative)
					{
						intReturn *= -1;
						intReturn += 128;
					}
				}
			}
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}

			return intReturn;
		}

	    /// <summary>
	    /// Builds the index and percentage tables from the unit's raw factors over three rows and
	    /// two columns, so UnitCalibrationData must be at least 3 by 2. Each raw value is converted
	    /// to signed form in place: raw 147 becomes -19, which is found at index 15 and gives a
	    /// baseline of -5.26%.
	    /// </summary>
	    private void ProcessCalFactors()
	    {
	        try
	        {
                _fltDefaultCalibrationFactors = new float[3, 2];
	            _intFactorCalibrationFactors = new int[3, 2];

	            for (int i = 0; i < 3; i++)
	            {
	                for (int j = 0; j < 2; j++)
	                {
                        // Make the cal factors up to 127 into negative numbers
	                    _intUnitCalibrationFactors[i, j] = NegateCalValues(_intUnitCalibrationFactors[i, j], false);

	                    // Find the factor that corresponds
	                    for (int k = 0; k < CAL_FACTOR_COUNT; k++)
	                    {
	                        // A value missing from the table leaves the index at 0, the array
	                        // default, so the spinner starts from -4 while the baseline shows the
	                        // unit's own value.
	                        if (_intUnitCalibrationFactors[i, j] == CAL_FACTORS[k])
	                        {
	                            _intFactorCalibrationFactors[i, j] = k;
	                            break;
	                        }
	                    }

	                    // Zero is kept as 0% rather than divided, matching the spinner's handling
	                    // of index 32.
	                    if (_intUnitCalibrationFactors[i, j] == 0)
	                    {
	                        _fltDefaultCalibrationFactors[i, j] = 0;
	                    }
	                    else
	                    {
	                        _fltDefaultCalibrationFactors[i, j] = (1 / (float)_intUnitCalibrationFactors[i, j]) * 100;
	                    }
                    }
	            }
            }
            catch (Exception ex)
	        {
                VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
	    }

		/// <summary>
		/// Lays out the window from the Calibration and ControlType properties, which must be set
		/// before the window loads.
		/// </summary>
		private void SetupForm()
		{
			int intAdjust = 0;

			try
			{
				// The current culture is kept when it is already Spanish; otherwise the
				// application's DisplaySpanish flag picks Spanish or English.
				if (CultureInfo.CurrentCulture.Name.StartsWith("es") == true)
				{
					_cicCultureInfo = System.Globalization.CultureInfo.CurrentCulture;
				}
				else
				{
					if (((clsApplicationSpecificState)_sfkState.ApplicationSpecific).DisplaySpanish)
					{
						_cicCultureInfo = new System.Globalization.CultureInfo("es");
					}
					else
					{
						_cicCultureInfo = new System.Globalization.CultureInfo("en");
					}
				}

				if (_blnAllowCalibration == false)
				{
					// Measures the calibration row before removing it and shrinks the window by
					// the same height, so the remaining rows keep their size; ActualHeight is only
					// meaningful once the window has loaded.
					intAdjust += (int) grdMain.RowDefinitions[2].ActualHeight;
					grdMain.RowDefinitions.RemoveAt(2);

					splPhaseA.Visibility = Visibility.Hidden;
					splPhaseB.Visibility = Visibility.Hidden;
					splPhaseC.Visibility = Visibility.Hidden;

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

					Height -= intAdjust;
				}
				else
				{
					Title = _clsResources.FindResourceString("Constant:Calibration") + " / " + Title;
				}

				// Single-phase units widen the phase A amps and calibration controls across two
				// columns and hide every B and C control.
				if (_typ == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2 ||
				    _typ == clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI)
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
			catch (Exception ex)
			{
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex);
				clsErrorHandling.HandleErrors(ref _sfkState, ex);
			}
		}
		#endregion
	}
}
