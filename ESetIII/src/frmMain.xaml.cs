/*
 * The main WPF window that shows device settings: each routed command's CanExecute handler reports
 * a per-command boolean flag, and its Executed handler forwards to a Handle method. The
 * constructor enables every command, builds the UI and links shared resources with the controller.
 * It then looks for the program's .config file beside the executable and asks the controller to
 * load the settings file named there. Only when that load returns OK are control events, the clock
 * timer, the model and observer registration wired up. Every failure is reported by setting
 * _stsStatus to EXIT, never by letting an exception escape.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Threading;
using Microsoft.Win32;
using Xceed.Wpf.Toolkit;

namespace ESetIII
{
	public partial class frmMain : Window, Interfaces.IView, IComponentConnector
	{
		/// <summary>
		/// Shared application state passed in by reference; resources, logging and error handling
		/// are all created from it.
		/// </summary>
		private VelriZa.State.clsState _sfkState;

		protected Classes.clsResources _clsResources;

		/// <summary>
		/// Flags below are window-wide guards, none of which the constructor sets apart from
		/// _blnFormLoading.
		/// </summary>
		private bool _blnCommunicating;

		private bool _blnDisposed;

		private bool _blnFormLoading;

		private bool _blnUserSettingsLoading;

		private bool _blnCurvesLoading;

		private bool _blnDataLoading;

		private bool _blnControlTypeChanging;

		private bool _blnIsDirty;

		private bool _blnSettingsLoaded;

		private bool _blnHandleThreePhaseV2Controls;

		private CultureInfo _cicCultureInfo;

		private STATE _steState;

		/// <summary>
		/// Ticks once per second and drives DisplayTimer_Tick once started; the constructor creates
		/// it but does not start it.
		/// </summary>
		private DispatcherTimer _tmrDisplayTime;

		private Classes.BaseClasses.clsBRARIMEXBase.ControlTypes _typCurrent;

		private Interfaces.IController _Controller;

		private Interfaces.ITSGModel _Model;

		private frmAbout _frmAbout;

		private frmPortSettings _frmPortSettings;

		private frmCurveSelect _frmCurveSelect;

		private frmEditCurve _frmEditCurve;

		private frmSetPassword _frmSetPassword;

		private frmPasswordPrompt _frmPasswordPrompt;

		private frmFaultData _frmFaultData;

		private frmFaultDataGrid _frmFaultDataGrid;

		private frmAmps _frmAmps;

		private frmAmpsWithGFI _frmAmpsWithGFI;

		private frmProgress _frmProgress;

		private Classes.BaseClasses.clsControlSettings _setControlDefaultSettings;

		/// <summary>
		/// Untyped list, so any item read from it needs a cast.
		/// </summary>
		private ArrayList _aryCurves;

		private bool _blnNewCurveCanExecute;

		private Classes.clsComboBoxData _clsMinTrip;

		private Classes.clsComboBoxData _clsIRMinTrip;

		private Classes.clsComboBoxData _clsIRActiveTime;

		private Classes.clsComboBoxData _clsGFIMinTrip;

		private Classes.clsComboBoxData _clsGFITimeDelay;

		private Classes.clsComboBoxData _clsOCTimeDelay;

		private Classes.clsFirmware _clsFirmware;

		private Classes.clsSettings _clsSettings;

		private SettingsMode _smdCurrentMode;

		private bool _blnResettingCheckbox;

		/// <summary>
		/// OK until a startup step fails; EXIT then tells the owner that this window could not
		/// initialise.
		/// </summary>
		private STATUS _stsStatus;

		private Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes _typCurve;

		/// <summary>
		/// Each CanExecute flag below is read only by its matching CanExecute handler; clearing one
		/// disables that command in any bound menu item or button.
		/// </summary>
		private bool _blnAboutCanExecute;

		private bool _blnAcquireSettingsCanExecute;

		private bool _blnCalibrateCanExecute;

		private bool _blnCloseCanExecute;

		private bool _blnEditCurveCanExecute;

		private bool _blnOpenCanExecute;

		private bool _blnPortSettingsCanExecute;

		private bool _blnReadAmpsCanExecute;

		private bool _blnResetFaultCounterCanExecute;

		private bool _blnSaveCanExecute;

		private bool _blnSaveAsCanExecute;

		private bool _blnSelectCurvesCanExecute;

		private bool _blnSetupPasswordCanExecute;

		private bool _blnViewFaultDataCanExecute;

		private bool _blnViewFirmwareVersionCanExecute;

		private bool _blnUploadFirmwareCanExecute;

		private bool _blnUploadSettingsCanExecute;

		/// <summary>
		/// Every CanExecute handler marks the query handled so WPF stops routing it up the element
		/// tree once the flag has answered.
		/// </summary>
		private void AboutCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnAboutCanExecute;
			e.Handled = true;
		}

		private void AboutExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleAbout();
		}

		private void AcquireSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnAcquireSettingsCanExecute;
			e.Handled = true;
		}

		/// <summary>
		/// Acquire Settings is routed to HandleReadSettings, which reads settings from the device.
		/// </summary>
		private void AcquireSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleReadSettings();
		}

		private void CalibrateCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnCalibrateCanExecute;
			e.Handled = true;
		}

		private void CalibrateExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleCalibrate();
		}

		private void CloseCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnCloseCanExecute;
			e.Handled = true;
		}

		private void CloseExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleClose();
		}

		private void EditCurveCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnEditCurveCanExecute;
			e.Handled = true;
		}

		private void EditCurveExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleEditCurve();
		}

		private void NewCurveCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnNewCurveCanExecute;
			e.Handled = true;
		}

		private void NewCurveExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleNewCurve();
		}

		private void OpenCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnOpenCanExecute;
			e.Handled = true;
		}

		private void OpenExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleOpen();
		}

		private void PortSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnPortSettingsCanExecute;
			e.Handled = true;
		}

		private void PortSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandlePortSettings();
		}

		private void ReadAmpsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnReadAmpsCanExecute;
			e.Handled = true;
		}

		private void ReadAmpsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleReadAmps();
		}

		private void ResetFaultCounterCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnResetFaultCounterCanExecute;
			e.Handled = true;
		}

		private void ResetFaultCounterExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleResetFaultCounter();
		}

		private void SaveCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnSaveCanExecute;
			e.Handled = true;
		}

		private void SaveExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleSave();
		}

		private void SaveAsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnSaveAsCanExecute;
			e.Handled = true;
		}

		private void SaveAsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleSaveAs();
		}

		private void SelectCurvesCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnSelectCurvesCanExecute;
			e.Handled = true;
		}

		private void SelectCurvesExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleSelectCurves();
		}

		private void SetupPasswordCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnSetupPasswordCanExecute;
			e.Handled = true;
		}

		private void SetupPasswordExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleSetupPassword();
		}

		private void ViewFaultDataCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnViewFaultDataCanExecute;
			e.Handled = true;
		}

		private void ViewFaultDataExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleViewFaultData();
		}

		private void ViewFirmwareVersionCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnViewFirmwareVersionCanExecute;
			e.Handled = true;
		}

		private void ViewFirmwareVersionExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleViewFirmwareVersion();
		}

		private void UploadFirmwareCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnUploadFirmwareCanExecute;
			e.Handled = true;
		}

		private void UploadFirmwareExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleUploadFirmware();
		}

		private void UploadSettingsCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnUploadSettingsCanExecute;
			e.Handled = true;
		}

		/// <summary>
		/// Upload Settings is routed to HandleWriteSettings, the writing counterpart of the Acquire
		/// Settings command.
		/// </summary>
		private void UploadSettingsExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			HandleWriteSettings();
		}

		/// <summary>
		/// Construction never throws: every exception is caught and turned into STATUS.EXIT.
		/// </summary>
		public frmMain(ref VelriZa.State.clsState sfkState, Interfaces.IController Controller)
		{
			// Status and curve type get their defaults first, so an early failure still leaves a
			// known state.
			_stsStatus = STATUS.OK;
			_typCurve = Classes.BaseClasses.clsBRARIMEXCurveBase.CurveTypes.RELAY;
			// Every command starts enabled and stays so until other code clears its flag.
			_blnAboutCanExecute = true;
			_blnAcquireSettingsCanExecute = true;
			_blnCalibrateCanExecute = true;
			_blnCloseCanExecute = true;
			_blnEditCurveCanExecute = true;
			_blnOpenCanExecute = true;
			_blnPortSettingsCanExecute = true;
			_blnReadAmpsCanExecute = true;
			_blnResetFaultCounterCanExecute = true;
			_blnSaveCanExecute = true;
			_blnSaveAsCanExecute = true;
			_blnSelectCurvesCanExecute = true;
			_blnSetupPasswordCanExecute = true;
			_blnViewFaultDataCanExecute = true;
			_blnViewFirmwareVersionCanExecute = true;
			_blnUploadFirmwareCanExecute = true;
			_blnUploadSettingsCanExecute = true;
			string directoryName = string.Empty;
			string text = string.Empty;
			try
			{
				// Marks the window as loading; the constructor does not clear this flag.
				_blnFormLoading = true;
				// The wait cursor is set here and not restored in the constructor.
				base.Cursor = Cursors.Wait;
				// Must run before any named control is used; spControlTypes, spinners, combo boxes
				// and text boxes are null until then.
				InitializeComponent();
				_sfkState = sfkState;
				// If the application-specific state is not a clsApplicationSpecificState, the cast
				// throws and startup ends through the catch block with EXIT.
				if (!((Classes.clsApplicationSpecificState)_sfkState.ApplicationSpecific).Type3Controls)
				{
					spControlTypes.Children.Remove(mniThreePhaseV3);
				}
				_Controller = Controller;
				// The resources singleton is built from the shared state and handed to the
				// controller, so both use the same instance.
				_clsResources = Classes.clsResources.Instance(ref _sfkState);
				_Controller.SetResources(ref _clsResources);
				// Loaded and Closing are attached whether or not the settings later load.
				base.Loaded += Form_Loaded;
				base.Closing += Form_Closing;
				directoryName = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
				// CodeBase is a URI, so GetFileName takes its last segment; for an entry assembly
				// ESetIII.exe this gives ESetIII.exe.config.
				text = Path.GetFileName(Assembly.GetEntryAssembly().GetName().CodeBase) + ".config";
				// The config file must sit beside the running executable; otherwise the user is
				// told and startup ends with EXIT.
				if (new FileInfo(directoryName + "\\" + text).Exists)
				{
					// directoryName is reused to hold the settings file path; a missing
					// settingsFile key makes AppSettings return null, so Contains throws and the
					// catch block sets EXIT.
					directoryName = ConfigurationManager.AppSettings["settingsFile"];
					if (directoryName.Contains("~"))
					{
						// The first character is dropped and the rest appended to the common
						// documents folder, e.g. "~\App\settings.xml" becomes that folder followed
						// by "\App\settings.xml".
						directoryName = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + directoryName.Substring(1, directoryName.Length - 1);
					}
					// Only SettingsStatus.OK continues; every other result ends with EXIT.
					Classes.clsDefinitions.SettingsStatus settingsStatus = _Controller.LoadSettings(directoryName);
					if (settingsStatus == Classes.clsDefinitions.SettingsStatus.OK)
					{
						// Handlers are attached only after the settings load, so no control event
						// can reach them before settings exist.
						spnMinTrip.Spin += ButtonSpinner_Spin;
						spnAdder.Spin += ButtonSpinner_Spin;
						spnMultiplier.Spin += ButtonSpinner_Spin;
						spnMinResponseTime.Spin += ButtonSpinner_Spin;
						spnMinTripMultiplier.Spin += ButtonSpinner_Spin;
						spnInrushActiveTime.Spin += ButtonSpinner_Spin;
						spnInstantaneousTrip.Spin += ButtonSpinner_Spin;
						spnTimeDelay.Spin += ButtonSpinner_Spin;
						chkBlockGroundCurve.Checked += CheckBox_Checked;
						chkBlockGroundCurve.Unchecked += CheckBox_Unchecked;
						cboCurve.SelectionChanged += ComboBox_SelectionChanged;
						// An empty property name sorts the combo items by their own values,
						// ascending.
						cboCurve.Items.SortDescriptions.Add(new SortDescription("", ListSortDirection.Ascending));
						cboMinTrip.SelectionChanged += ComboBox_SelectionChanged;
						cboInrushMinTripMultiplier.SelectionChanged += ComboBox_SelectionChanged;
						cboInrushActiveTime.SelectionChanged += ComboBox_SelectionChanged;
						cboGFIPercentMinTrip.SelectionChanged += ComboBox_SelectionChanged;
						cboGFITimeDelay.SelectionChanged += ComboBox_SelectionChanged;
						cboOCTimeDelay.SelectionChanged += ComboBox_SelectionChanged;
						optFuse.Checked += RadioButton_Checked;
						optRelay.Checked += RadioButton_Checked;
						optCustom.Checked += RadioButton_Checked;
						optDisabled.Checked += RadioButton_Checked;
						// PowerModeChanged is a static system event, so it keeps a reference to
						// this window until it is unsubscribed.
						SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
						// LostFocus fires once editing of a box ends, giving its handler the
						// finished text.
						txtMinTrip.LostFocus += TextBox_LostFocus;
						txtInrushMinTripMultiplier.LostFocus += TextBox_LostFocus;
						txtInstantaneousTrip.LostFocus += TextBox_LostFocus;
						txtAdder.LostFocus += TextBox_LostFocus;
						txtMultiplier.LostFocus += TextBox_LostFocus;
						txtMinResponseTime.LostFocus += TextBox_LostFocus;
						txtInrushActiveTime.LostFocus += TextBox_LostFocus;
						txtTimeDelay.LostFocus += TextBox_LostFocus;
						// PreviewTextInput fires before typed text reaches the box, so its handler
						// can reject characters.
						txtMinTrip.PreviewTextInput += TextBox_PreviewTextInput;
						txtInrushMinTripMultiplier.PreviewTextInput += TextBox_PreviewTextInput;
						txtInstantaneousTrip.PreviewTextInput += TextBox_PreviewTextInput;
						txtAdder.PreviewTextInput += TextBox_PreviewTextInput;
						txtMultiplier.PreviewTextInput += TextBox_PreviewTextInput;
						txtMinResponseTime.PreviewTextInput += TextBox_PreviewTextInput;
						txtInrushActiveTime.PreviewTextInput += TextBox_PreviewTextInput;
						txtTimeDelay.PreviewTextInput += TextBox_PreviewTextInput;
						// Both TCC toggle buttons share one handler, which must tell them apart by
						// sender.
						btnPhaseTCC.Click += ToggleButton_Click;
						btnGroundTCC.Click += ToggleButton_Click;
						_tmrDisplayTime = new DispatcherTimer();
						_tmrDisplayTime.Interval = new TimeSpan(0, 0, 0, 1, 0);
						_tmrDisplayTime.Tick += DisplayTimer_Tick;
						// The model is fetched, then the window registers itself as an IView
						// observer so the controller can notify it of changes.
						_Model = _Controller.GetModel();
						_Controller.AddObserver(this);
						// Creates the logging singleton from the shared state; the returned
						// instance is not kept.
						Classes.clsLogging.Instance(ref _sfkState);
					}
					else
					{
						// Only NOT_FOUND shows a message, and it names the fixed file
						// settings_T3.xml instead of the configured path; other failures exit
						// silently.
						if (settingsStatus == Classes.clsDefinitions.SettingsStatus.NOT_FOUND)
						{
							System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:SettingsFile").Replace("SETTINGS_FILE", "settings_T3.xml"), _clsResources.FindResourceString("MessageBoxTitle:SettingsLoadError"), MessageBoxButton.OK, MessageBoxImage.Hand);
						}
						_stsStatus = STATUS.EXIT;
					}
				}
				else
				{
					// The FILE_NAME and PATH placeholders are filled with the config file name and
					// the executable's directory.
					System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:FileNotFound").Replace("FILE_NAME", text).Replace("PATH", directoryName), _clsResources.FindResourceString("MessageBoxTitle:ConfigNotFoundError"), MessageBoxButton.OK, MessageBoxImage.Hand);
					_stsStatus = STATUS.EXIT;
				}
			}
			catch (Exception ex)
			{
				// The exception is written to the event log, then passed to the shared error
				// handler, before the window is marked to exit.
				VelriZa.ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				VelriZa.ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
				_stsStatus = STATUS.EXIT;
			}
		}
	}
}
