using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using ESetIII.Interfaces;
using Gauges;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Windows.Input;
using VelriZa;
using VelriZa.ErrorHandling;
using Xceed.Wpf.Toolkit;
using static ESetIII.Classes.BaseClasses.clsBRARIMEXBase;

namespace ESetIII
{
	public partial class frmMain : System.Windows.Window, IView
	{
		#region "TextBox Event Handlers"
		/// <summary>
		/// Filters typing in the numeric settings boxes before WPF inserts it. Accepted input also
		/// marks the settings dirty, so CheckDirty can prompt before a close or a file drop.
		/// </summary>
		protected void TextBox_PreviewTextInput(System.Object sender, System.Windows.Input.TextCompositionEventArgs e) {
			int intValue = 0;
			float sngValue = 0f;

			try {
				switch (((System.Windows.Controls.TextBox)sender).Name) {
					case "txtMinTrip":
					case "txtInrushMinTripMultiplier":
					case "txtInstantaneousTrip":
						// Each keystroke arrives alone in e.Text, so this passes only a single
						// digit or either decimal separator. A minus sign or letter is swallowed
						// by setting Handled, and nothing reaches the box.
						if (!int.TryParse(e.Text, System.Globalization.NumberStyles.Number, _cicCultureInfo, out intValue) && e.Text != "." && e.Text != ",") {
							e.Handled = true;
						} else {
							this.MarkDirty();
						}
						break;
					case "txtAdder":
					case "txtMultiplier":
					case "txtMinResponseTime":
					case "txtInrushActiveTime":
					case "txtTimeDelay":
						if (!int.TryParse(e.Text, System.Globalization.NumberStyles.Number, _cicCultureInfo, out intValue) && e.Text != "." && e.Text != ",") {
							e.Handled = true;
						} else if (!float.TryParse(((System.Windows.Controls.TextBox)sender).Text + e.Text, System.Globalization.NumberStyles.Number, _cicCultureInfo, out sngValue)) {
							e.Handled = true;
						} else {
							MarkDirty();
						}
						break;
					// Only the boxes listed above are wired to this handler. Any other name
					// throws, and the catch below logs and reports it.
					default:
						throw new System.Exception("TextBox_PreviewKeyDown: Invalid TextBox Name");
				}
			} catch (System.Exception e1) {
				// Log this
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		#endregion

		#region "Timer Event Handlers"
		protected void DisplayTimer_Tick(System.Object sender, System.EventArgs e) {
			try {
				lblTime.Content = System.DateTime.Now.ToString("MMMM dd, yyyy") + " " + System.DateTime.Now.ToString("hh:mm:ss tt") + " ";
			} catch (System.Exception e1) {
				// Log this
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
        #endregion

        #region "Main Form Event Handlers"
        protected void ToggleButton_Click(System.Object sender, System.EventArgs e) {
			clsLogging objLogging = clsLogging.Instance(ref _sfkState);
			clsSettings objSettings = null;

            try
            {
                switch (((System.Windows.Controls.Primitives.ToggleButton)sender).Name)
				{
					case "btnPhaseTCC":
						// Clicking an already checked button unchecks it. The else branch
						// re-checks it, so exactly one of Phase or Ground stays selected.
						if (btnPhaseTCC.IsChecked == true)
						{
							// Disable setting changed events
							_blnUserSettingsLoading = true;

							// Build the current set of settings
							objSettings = BuildSettings();

							// Save current settings for the current mode
							SaveSettings(objSettings, SettingsMode.GROUND);

							// Display messages
							objLogging.LogMessage("frmMain - ToggleButton_Click: Changing to Phase TCC ... ");

							// Change the Ground TCC button state
							btnGroundTCC.IsChecked = false;

							// Set the current mode to Phase
							_smdCurrentMode = SettingsMode.PHASE;

							// Set the proper layout
							HandleLayout();

							// Link Settings
							UpdateForm(true);

							// Display the current settings
							DisplaySettings();

							// Display a message
							objLogging.LogMessage("frmMain - ToggleButton_Click: Change complete");
						}
						else
						{
							// Simply reset the button state
							btnPhaseTCC.IsChecked = true;
						}
						break;
					case "btnGroundTCC":
						if (btnGroundTCC.IsChecked == true)
						{
							// Disable setting changed events
							_blnUserSettingsLoading = true;

							// Build the current set of settings
							objSettings = BuildSettings();

							// Save current settings for the current mode
							SaveSettings(objSettings, SettingsMode.PHASE);

							// Display messages
							objLogging.LogMessage("frmMain - ToggleButton_Click: Changing to Ground TCC ... ");

							// Change the Phase TCC button state
							btnPhaseTCC.IsChecked = false;

							// Set the current mode to Ground
							_smdCurrentMode = SettingsMode.GROUND;

							// Set the proper layout
							HandleLayout();

							// Link Settings
							UpdateForm(true);

							// Display the current settings
							DisplaySettings();

							// Display a message
							objLogging.LogMessage("frmMain - ToggleButton_Click: Change complete");
						}
						else
						{
							// Simply reset the button state
							btnGroundTCC.IsChecked = true;
						}
						break;
					default:
						throw new Exception("ToggleButton_Click: Invalid Button Name");
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			} finally {
				// Re-enable setting changed events
				_blnUserSettingsLoading = false;
			}
		}
        /// <summary>
        /// The hook can only be added here, once the window has an HWND. It lets WndProc see
        /// WM_DEVICECHANGE, which WPF does not surface.
        /// </summary>
        private void Window_SourceInitialized(System.Object sender, System.EventArgs e)
        {
            System.Windows.Interop.HwndSource objSource = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
            objSource.AddHook(new System.Windows.Interop.HwndSourceHook(WndProc));
        }
        /// <summary>
        /// This watches device plug and unplug broadcasts. Communications restart only when the
        /// controller's configured port reappears, and stop only when that port is gone. Other
        /// devices coming or going leave the link alone.
        /// </summary>
        private System.IntPtr WndProc(System.IntPtr hWnd, int intMsg, System.IntPtr wParam, System.IntPtr lParam, ref bool blnHandled)
        {
            clsPortSettings objPortSettings = null;
            string[] arySystemPorts = null;
            bool blnPortExists = false;
            clsLogging objLogging = clsLogging.Instance(ref _sfkState);

            if (intMsg == Constants.WM_DEVICECHANGE)
            {
				// Was a device added or removed?
                if (wParam.ToInt32() == Constants.DBT_DEVICEARRIVAL)
                {
					// A USB device was connected
					objLogging.LogMessage("frmMain - WndProc: USB Device Connected ... ");

					// Get a list of serial ports
					arySystemPorts = System.IO.Ports.SerialPort.GetPortNames();

					// Get the port currently used by the controller
					objPortSettings = _Controller.GetPortSettings();
					
					// Check if the current port exists in this list
					foreach (string strSystemPort in arySystemPorts)
					{
						// Communications start only on an exact match with the configured port
						// name. A newly added port with any other name is ignored.
						if (strSystemPort == objPortSettings.Port)
						{
							// Start communications
							_Controller.StartCommunications();

							// Port found, exit the loop
							break;
						}
					}
					// Handled it
					blnHandled = true;
				}
				else if (wParam.ToInt32() == Constants.DBT_DEVICEREMOVECOMPLETE)
                {
					// A port was removed
					objLogging.LogMessage("frmMain - WndProc: USB Device Removed ... ");

					// Get a list of serial ports
					arySystemPorts = System.IO.Ports.SerialPort.GetPortNames();

					// Get the port currently used by the controller
					objPortSettings = _Controller.GetPortSettings();

					// Check if the current port exists in this list
					foreach (string strSystemPort in arySystemPorts)
					{
						// Removal of some other device still raises this message, so the
						// configured port is looked up first. The link stops only when that port
						// is absent.
						if (strSystemPort == objPortSettings.Port)
						{
							// Port found, exit the loop
							blnPortExists = true;
							break;
						}
					}
					// Port not found?
					if (!blnPortExists)
					{
						// Stop communications
						objLogging.LogMessage("frmMain - WndProc: Stopping Communications ... ");
						_Controller.StopCommunications();
					}

					// Handled it
					blnHandled = true;
				}
			}
			// Zero is returned for every message. blnHandled is set only for the two device
			// events, so all other messages keep normal processing.
			return System.IntPtr.Zero;
        }
        private void Form_Drop(System.Object sender, System.Windows.DragEventArgs e)
        {
            // This accepts a path that starts with a drive letter and colon, or with a backslash,
            // continues with backslash-separated names, and has an extension beginning with "s",
            // case-insensitive. Only the first dropped file is checked and opened.
            Regex myRegex = new Regex("^(?:[\\w]\\:|\\\\)(\\\\[a-z_\\-\\s0-9\\.]+)+\\.s", RegexOptions.Compiled | RegexOptions.IgnoreCase);

            try
            {
                // Was a file dropped?
                if ((e.Data.GetData(System.Windows.DataFormats.FileDrop) != null) && ((string[])e.Data.GetData(System.Windows.DataFormats.FileDrop)).Length > 0 && myRegex.IsMatch(((string[])e.Data.GetData(System.Windows.DataFormats.FileDrop))[0]))
                {
                    // CheckDirty(true) gives the user a chance to keep unsaved edits. The file is
                    // opened only if it returns true.
                    if (CheckDirty(true))
					{
						// Open the settings file
						OpenUserSettingsFile(((string[])e.Data.GetData(System.Windows.DataFormats.FileDrop))[0]);
					}
				}
			}
			catch (System.Exception exc)
            {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, exc);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, exc);
			}
		}
        /// <summary>
        /// The startup order matters. Culture is set before any parsing or display, the control
        /// type before settings are applied, and settings are applied before they are displayed.
        /// </summary>
        protected void Form_Loaded(System.Object sender, System.EventArgs e)
        {
			clsLogging objLogging = clsLogging.Instance(ref _sfkState);
			clsSettings objSettings = null;

			try
			{
				// See if we are going to continue with loading the form
				if (_stsStatus == STATUS.OK)
				{
                    // Determine the culture
                    if (System.Globalization.CultureInfo.CurrentCulture.Name.StartsWith("es"))
                    {
						_cicCultureInfo = System.Globalization.CultureInfo.CurrentCulture;
					}
                    else if (((clsApplicationSpecificState)_sfkState.ApplicationSpecific).DisplaySpanish)
                    {
						_cicCultureInfo = new System.Globalization.CultureInfo("es");
					}
                    else
                    {
						_cicCultureInfo = new System.Globalization.CultureInfo("en");
					}

					// Set the main form properties
					this.MinHeight = double.Parse(_clsResources.FindResourceString("Main:MinHeight"), NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
					this.MinWidth = double.Parse(_clsResources.FindResourceString("Main:MinWidth"), NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);

					// See if a file was passed to load in the arguments
					HandleArguments();

					// If we have to a new type then handle the form layout
					ControlTypes typModelType = _Controller.GetModelType();

                    // When no model has been detected, the Type3Controls option picks the default
                    // layout, V3 or V2.
                    if (typModelType == ControlTypes.UNKNOWN)
                    {
                        if (((clsApplicationSpecificState)_sfkState.ApplicationSpecific).Type3Controls)
                        {
                            typModelType = ControlTypes.THREE_PHASE_V3;
						}
                        else
                        {
                            typModelType = ControlTypes.THREE_PHASE_V2;
						}
                    }

					// Handle the control
					ChangeControlType(typModelType);

					// Check the argument list for a settings file
					if (!string.IsNullOrEmpty(((clsApplicationSpecificState)_sfkState.ApplicationSpecific).UserSettingsFilename))
					{
						// Set the default user settings file for this application
						OpenUserSettingsFile(((clsApplicationSpecificState)_sfkState.ApplicationSpecific).UserSettingsFilename);

						// Reset the variable, because we don't want to load it ever again
						((clsApplicationSpecificState)_sfkState.ApplicationSpecific).UserSettingsFilename = string.Empty;
					}
					else
					{
						// Restore the user settings
						objSettings = _Controller.LoadUserSettings();
					}
					// Were any settings loaded
					if (objSettings != null)
					{
						// Log it
						objLogging.LogMessage("frmMain - Form_Loaded: Loading user settings ...");

						// See if we have to changes the hardware type
						if (objSettings.ControlType != _typCurrent)
                        {
							ChangeControlType(objSettings.ControlType);
						}

						// If we are, then relay any settings to it
						SaveSettings(objSettings, SettingsMode.ALL);

						// See if we are loading other settings (communications typically)
						DisplaySettings();

						// Set the title bar
						Title = "ESetIII - " + ShortenPath(_Controller.GetUserSettingFile());

						// All settings have now been loaded
						_blnSettingsLoaded = true;

						// Log it
						objLogging.LogMessage("frmMain - Form_Loaded: Loading of user settings complete");
					}
					// Update the Time
					lblTime.Content = System.DateTime.Now.ToString("MMMM dd, yyyy") + " " + System.DateTime.Now.ToString("hh:mm:ss tt");

					// Start the display timer
					_tmrDisplayTime.Start();

					// Display a message
					DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
				}
				else
				{
					// Close the program
					HandleClose();
				}
			}
			catch (System.Exception e1)
			{
                // Log this error
                clsEventLog.WriteError(ref _sfkState, e1);

                // Handle the error
                clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
			finally
			{
				// Restore the cursor
				this.Cursor = System.Windows.Input.Cursors.Arrow;

				// Indicate that the form has finally loaded
				_blnFormLoading = false;
			}
		}
		/// <summary>
		/// Teardown happens only when CheckDirty allows the close; otherwise e.Cancel keeps the
		/// window open. Communications stop before the controller is disposed.
		/// </summary>
		protected void Form_Closing(object sender, CancelEventArgs e)
		{
			// See if we can close the file
			if (CheckDirty(false) == true)
			{
                // Stop communications
                _Controller.StopCommunications();

                // Release memory in the user defined curve array
                _aryCurves.Clear();
                _aryCurves = null;
                // Explicitly dispose of any classes and objects
                _clsFirmware?.Dispose();
                _clsFirmware = null;

                _clsResources?.Dispose();
                _clsResources = null;

                ((clsController)_Controller).Dispose();
                _Controller = null;

                clsLogging.Instance(ref _sfkState)?.Dispose();

                // Release any timers
                if (_tmrDisplayTime != null)
                {
                    _tmrDisplayTime.Stop();
                    _tmrDisplayTime.Tick -= DisplayTimer_Tick;
                    _tmrDisplayTime = null;
                }

                // Remvove the WndHandler
                System.Windows.Interop.HwndSource objSource = System.Windows.Interop.HwndSource.FromHwnd(new System.Windows.Interop.WindowInteropHelper(this).Handle);
                // A fresh delegate for the same method and target compares equal, so this removes
                // the hook added in Window_SourceInitialized.
                objSource.RemoveHook(new System.Windows.Interop.HwndSourceHook(WndProc));

                // Remove Event Handlers
                Loaded -= Form_Loaded;
                Closing -= Form_Closing;

                // Remove spinner event handlers
                spnMinTrip.Spin -= ButtonSpinner_Spin;
                spnAdder.Spin -= ButtonSpinner_Spin;
                spnMultiplier.Spin -= ButtonSpinner_Spin;
                spnMinResponseTime.Spin -= ButtonSpinner_Spin;
                spnMinTripMultiplier.Spin -= ButtonSpinner_Spin;
                spnInrushActiveTime.Spin -= ButtonSpinner_Spin;
                spnInstantaneousTrip.Spin -= ButtonSpinner_Spin;
                spnTimeDelay.Spin -= ButtonSpinner_Spin;

                // Remove check box event handlers
                chkBlockGroundCurve.Checked -= CheckBox_Checked;
                chkBlockGroundCurve.Unchecked -= CheckBox_Unchecked;

                // Remove combo box event handlers
                cboCurve.SelectionChanged -= ComboBox_SelectionChanged;
                cboMinTrip.SelectionChanged -= ComboBox_SelectionChanged;
                cboInrushMinTripMultiplier.SelectionChanged -= ComboBox_SelectionChanged;
                cboInrushActiveTime.SelectionChanged -= ComboBox_SelectionChanged;
                cboGFIPercentMinTrip.SelectionChanged -= ComboBox_SelectionChanged;
                cboGFITimeDelay.SelectionChanged -= ComboBox_SelectionChanged;
                cboOCTimeDelay.SelectionChanged -= ComboBox_SelectionChanged;


                // Remove radio button event handlers
                optFuse.Checked -= RadioButton_Checked;
                optRelay.Checked -= RadioButton_Checked;
                optCustom.Checked -= RadioButton_Checked;
                optDisabled.Checked -= RadioButton_Checked;

                // Remove system events
                SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;

                // Remove text box event handlers
                txtMinTrip.LostFocus -= TextBox_LostFocus;
                txtInrushMinTripMultiplier.LostFocus -= TextBox_LostFocus;
                txtInstantaneousTrip.LostFocus -= TextBox_LostFocus;
                txtAdder.LostFocus -= TextBox_LostFocus;
                txtMultiplier.LostFocus -= TextBox_LostFocus;
                txtMinResponseTime.LostFocus -= TextBox_LostFocus;
                txtInrushActiveTime.LostFocus -= TextBox_LostFocus;
                txtTimeDelay.LostFocus -= TextBox_LostFocus;
                txtMinTrip.PreviewTextInput -= TextBox_PreviewTextInput;
                txtInrushMinTripMultiplier.PreviewTextInput -= TextBox_PreviewTextInput;
                txtInstantaneousTrip.PreviewTextInput -= TextBox_PreviewTextInput;
                txtAdder.PreviewTextInput -= TextBox_PreviewTextInput;
                txtMultiplier.PreviewTextInput -= TextBox_PreviewTextInput;
                txtMinResponseTime.PreviewTextInput -= TextBox_PreviewTextInput;
                txtInrushActiveTime.PreviewTextInput -= TextBox_PreviewTextInput;
                txtTimeDelay.PreviewTextInput -= TextBox_PreviewTextInput;

                // Remove toggle button event handlers
                btnPhaseTCC.Click -= ToggleButton_Click;
                btnGroundTCC.Click -= ToggleButton_Click;

                // Remove the temporary directory
                if (Directory.Exists(Path.GetTempPath() + "E_Set.tmp"))
                {
                    Directory.Delete(Path.GetTempPath() + "E_Set.tmp", true);
                }

                // Set the disposed flag
                _blnDisposed = true;
            }
			else
			{
				// We are not closing the form at this time
				e.Cancel = true;
			}
		}
		#endregion

		#region "IView Methods"
		public void CloseProgressWindow() {
			try {
				throw new Exception("frmMain - CloseProgressWindow: Not Implemented");
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		/// <summary>
		/// This may be called from the communications thread. Off the UI thread it re-enters itself
		/// through Dispatcher.Invoke, which blocks until the UI update is done.
		/// </summary>
		public void DisplayCalibrationSettings(clsSettings cls) {
			try {
				if (Dispatcher.CheckAccess()) {
					// Show a message box
					System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:DataRead"), _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

					// Set the setting loading flag
					_blnUserSettingsLoading = true;

					// Clear the dirty flag
					ClearDirty();

					// Save the settings
					SaveSettings(cls, SettingsMode.ALL);

					// Update the form
					UpdateForm(false);

					// Reset the communication flag
					_blnCommunicating = false;

					// Handle the controls
					HandleControls(true);

					// Display the settings
					DisplaySettings();

					if (cls.ControlType == ControlTypes.THREE_PHASE_V2 || cls.ControlType == ControlTypes.THREE_PHASE_V3) {
						// Enable or disable certain controls based on ECS type
						HandleThreePhaseV2Controls();
					}

					// Reset the current state
					_steState = STATE.STATE_NONE;

					// Reset the AcquireSettings menu command
					_blnAcquireSettingsCanExecute = true;

					// Display a message
					DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));
				} else {
					// Invoke
					Dispatcher.Invoke(new dlgDisplayCalibrationSettings(DisplayCalibrationSettings), new object[] { cls });
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			} finally {
				// Enable setting changed events
				_blnUserSettingsLoading = false;
			}
		}
		/// <summary>
		/// This swaps the main form for the progress window as the controller's observer, so
		/// progress updates go to the dialog while the main window is hidden. The swap is reversed
		/// once the modal dialog closes.
		/// </summary>
		public void DisplayCurveProgressWindow(string strOperation, int intTotalBytes) {
			try {
				// Create and display the progress window
				if (this.Dispatcher.CheckAccess()) {
					// Unhook as observer from the controller
					_Controller.RemovObserver(this);

					// Create the progress form
					_frmProgress = new frmProgress(ref _sfkState, ref _clsResources);
					
					// Initialize the form
					_frmProgress.AllowAbort = false;
					_frmProgress.Operation = strOperation;
					_frmProgress.Filename = "";
					_frmProgress.TotalBytes = intTotalBytes;

					// Hook as observer to the Progress Bar
					_Controller.AddObserver(_frmProgress);

					// Hide my self
					this.Hide();

					// Show the dialog
					_frmProgress.ShowDialog();

					// Unhook from observer from the Progress Bar
					_Controller.RemovObserver(_frmProgress);

					// Hook as observer back into the controller
					_Controller.AddObserver(this);

					// Display my self
					this.Show();

					// See if there was an error
					if (_frmProgress.DialogResult == false && _frmProgress.State == frmProgress.STATE.ERROR) {
						// Show that we are no longer communicating
						_blnCommunicating = false;

						// Handle the controls
						HandleControls(true);

						// Reset the state
						ResetCommand();

						// Stop communications
						_Controller.StopCommunications();

						// Start communications
						_Controller.StartCommunications();
					}

					// Release the form
					_frmProgress = null;
				} else {
					this.Dispatcher.Invoke(new dlgDisplaCurveProgressBar(DisplayCurveProgressWindow), new object[] { strOperation, intTotalBytes });
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		public void DisplayError(string strMessage) {
			try {
				// Show the error
				if (this.Dispatcher.CheckAccess()) {
					// Show the message
					System.Windows.MessageBox.Show(this, strMessage, _clsResources.FindResourceString("MessageBoxTitle:SystemError"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);

					// Show that we are no longer communicating
					_blnCommunicating = false;

					// Handle the controls
					HandleControls(true);

					// Reset the state
					ResetCommand();

					// Dispose of the firmware object
					if (!(_clsFirmware == null)) {
						// Dispose of the current class
						_clsFirmware.Dispose();
						_clsFirmware = null;
					}
				} else {
					// Invoke
					Dispatcher.Invoke(new frmMain.dlgDisplayError(DisplayError), new object[] { strMessage });
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		public void DisplayFaultData(clsFaultData clsData) {
			try {
				// Display the settings
				if (this.Dispatcher.CheckAccess()) {
					// Display the form
					_steState = STATE.STATE_NONE;

					// Reset the ViewFaultData menu command
					_blnViewFaultDataCanExecute = true;

					// Create the form
					_frmFaultData = new frmFaultData(ref _sfkState, ref _clsResources, clsData);

					// Hide myself
					Hide();

					// Show the dialog
					_frmFaultData.ShowDialog();

					// Restore my self
					Show();

					// Tell the user that we are ready
					DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));

					// Show that we are no longer communicating
					_blnCommunicating = false;

					// Handle the controls
					HandleControls(true);
				} else {
					// Invoke
					Dispatcher.Invoke(new dlgViewFaultData(DisplayFaultData), new object[] { clsData });
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		public void DisplayFaultDataGrid(clsFaultDataGrid clsData) {
			try {
				// Display the settings
				if (this.Dispatcher.CheckAccess()) {
					// Display the form
					_steState = STATE.STATE_NONE;

					// Reset the ViewFaultData menu command
					_blnViewFaultDataCanExecute = true;

					// Create the form
					_frmFaultDataGrid = new frmFaultDataGrid(ref _sfkState, ref _clsResources, clsData);

					// Hide myself
					Hide();

					// Show the dialog
					_frmFaultDataGrid.ShowDialog();

					// Restore my self
					Show();

					// Tell the user that we are ready
					DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));

					// Show that we are no longer communicating
					_blnCommunicating = false;

					// Handle the controls
					HandleControls(true);
				} else {
					// Invoke
					Dispatcher.Invoke(new dlgViewFaultDataGrid(DisplayFaultDataGrid), new object[] { clsData });
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		/// <summary>
		/// This is the same observer swap as the curve window, but abort is allowed. A user abort
		/// is passed to the controller after the dialog closes.
		/// </summary>
		public void DisplayFirmwareProgressWindow(string strOperation, string strFilename, int intTotalBytes) {
			try {
				// Create and display the progress window
				if (Dispatcher.CheckAccess()) {
					// Unhook as observer from the controller
					_Controller.RemovObserver(this);

					// Create the progress form
					_frmProgress = new frmProgress(ref _sfkState, ref _clsResources);
					
					// Initialize the form
					_frmProgress.AllowAbort = true;
					_frmProgress.Operation = strOperation;
					_frmProgress.Filename = strFilename;
					_frmProgress.TotalBytes = intTotalBytes;

					// Hook as observer to the Progress Bar
					_Controller.AddObserver(_frmProgress);

					// Hide my self
					Hide();

					// Show the dialog
					_frmProgress.ShowDialog();

					// Unhook from observer from the Progress Bar
					_Controller.RemovObserver(_frmProgress);

					// Hook as observer back into the controller
					_Controller.AddObserver(this);

					// Display my self
					Show();

					// See if they aborted
					if (_frmProgress.DialogResult == false) {
						// An abort only tells the controller. The error and other-failure branches
						// also reset state and the menu commands.
						if (_frmProgress.State == frmProgress.STATE.ABORTED) {
							// Tell the controller to abort
							_Controller.AbortFirmwareUpload();
						} else if (_frmProgress.State == frmProgress.STATE.ERROR) {
							// Show that we are no longer communicating
							_blnCommunicating = false;

							// Handle the controls
							HandleControls(true);

							// Reset the state
							ResetCommand();

							// Stop communications
							_Controller.StopCommunications();

							// Start communications
							_Controller.StartCommunications();
						} else {
							// Reset the current state
							_steState = STATE.STATE_NONE;

							// Reset the UploadFirmware menu command
							_blnUploadFirmwareCanExecute = true;

							// Show that we are no longer communicating
							_blnCommunicating = false;

							// Handle the controls
							HandleControls(true);

							// Dispose of the firmware object
							if (!(_clsFirmware == null)) {
								// Dispose of the current class
								_clsFirmware.Dispose();
								_clsFirmware = null;
							}
						}
					}
					// Release the form
					_frmProgress = null;
				} else {
					// Invoke this method
					Dispatcher.Invoke(new dlgDisplaFirmwareProgressBar(DisplayFirmwareProgressWindow), new object[] { strOperation, strFilename, intTotalBytes });
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		public void DisplayFirmwareVersion(string strFirmwareVersion) {
			try {
				// Show the message
				if (this.Dispatcher.CheckAccess()) {
					// Reset the FIRMWARE menu options
					_steState = STATE.STATE_NONE;

					// Reset the ViewFirmwareVersion menu command
					_blnViewFirmwareVersionCanExecute = true;

					// Show the message
					System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:FirmwareVersion").Replace("FIRMWARE_VERSION", strFirmwareVersion), _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

					// Show that we are no longer communicating
					_blnCommunicating = false;

					// Handle the controls
					HandleControls(true);
				} else {
					// Invoke
					Dispatcher.Invoke(new dlgDisplayMessage(DisplayFirmwareVersion), new object[] { strFirmwareVersion });
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		public void DisplayMessage(string strMessage) {
			try {
				// Show the message
				if (this.Dispatcher.CheckAccess()) {
					// Show the message
					System.Windows.MessageBox.Show(this, strMessage, _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);

					// Show that we are no longer communicating
					_blnCommunicating = false;

					// Handle the controls
					HandleControls(true);
				} else {
					// Invoke
					Dispatcher.Invoke(new dlgDisplayMessage(DisplayMessage), new object[] { strMessage });
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		/// <summary>
		/// This marshals to the label's own dispatcher, so any thread can post a status message.
		/// </summary>
		public void DisplayStatusMessage(string strMessage) {
			try {
				if (lblStatus.Dispatcher.CheckAccess()) {
					lblStatus.Content = strMessage;
				} else {
					lblStatus.Dispatcher.Invoke(new dlgDisplayStatusMessage(DisplayStatusMessage), new object[] { strMessage });
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		public void FirmwareUploadComplete() {
			try {
				if (this.Dispatcher.CheckAccess()) {
					// Reset the FIRMWARE menu options
					_steState = STATE.STATE_NONE;

					// Re-detect the model
					_Controller.SetModel(_typCurrent);
					
					// Reset the UploadFirmware menu command
					_blnUploadFirmwareCanExecute = true;

					// Show the message
					System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:FirmwareUploadSuccess"), _clsResources.FindResourceString("MessageBoxTitle:SystemMessage"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
					
					// Tell the user that we are ready
					DisplayStatusMessage(_clsResources.FindResourceString("Communications:Ready"));

					// Show that we are no longer communicating
					_blnCommunicating = false;

					// Handle the controls
					HandleControls(true);
				} else {
					// Invoke
					Dispatcher.Invoke(new dlgComplete(FirmwareUploadComplete), new object[] {  });
				}
			} catch (System.Exception e1) {
				// Log this error
				clsEventLog.WriteError(ref _sfkState, e1);

				// Handle the error
				clsErrorHandling.HandleErrors(ref _sfkState, e1);
			}
		}
		#endregion
	}
}
