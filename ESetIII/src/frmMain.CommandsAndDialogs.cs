/*
 * Declares the main window's routed commands, its state and status enums and private delegate
 * types, and implements two modal dialogs: a password prompt and a serial-port settings editor.
 * Both dialogs follow one life cycle. The constructor shows a wait cursor, builds the controls and
 * attaches handlers. Form_Loaded fills and selects the controls and restores the arrow cursor, and
 * a button sets DialogResult to end the dialog. Form_Closing detaches every handler and marks the
 * window disposed, and the caller then reads the outcome through properties. Most methods catch
 * their own exceptions, log them with clsEventLog and pass them to clsErrorHandling with the
 * shared clsState instead of letting them reach the caller.
 */
using System;
using System.IO.Ports;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using VelriZa;
using VelriZa.State;
using VelriZa.ErrorHandling;
using ESetIII.Classes.BaseClasses;
using ESetIII.Classes;
using ESetIII.Interfaces;

namespace ESetIII
{
	public partial class frmMain : System.Windows.Window, IView
	{
        /// <summary>
        /// Each command is static, so markup and command bindings share one instance per command;
        /// each is created with no name and no input gestures of its own.
        /// </summary>
        public static RoutedCommand AboutCMD = new RoutedCommand();
        public static RoutedCommand AcquireSettingsCMD = new RoutedCommand();
        public static RoutedCommand CalibrateCMD = new RoutedCommand();
        public static RoutedCommand EditCurveCMD = new RoutedCommand();
        public static RoutedCommand NewCurveCMD = new RoutedCommand();
        public static RoutedCommand PortSettingsCMD = new RoutedCommand();
        public static RoutedCommand ReadAmpsCMD = new RoutedCommand();
        public static RoutedCommand ResetFaultCounterCMD = new RoutedCommand();
        public static RoutedCommand SelectCurvesCMD = new RoutedCommand();
        public static RoutedCommand SetupPasswordCMD = new RoutedCommand();
        public static RoutedCommand UploadFirmwareCMD = new RoutedCommand();
        public static RoutedCommand UploadSettingsCMD = new RoutedCommand();
        public static RoutedCommand ViewFaultDataCMD = new RoutedCommand();
        public static RoutedCommand ViewFaultDataGridCMD = new RoutedCommand();
        public static RoutedCommand ViewFirmwareVersionCMD = new RoutedCommand();

		/// <summary>
		/// Members after STATE_NONE take consecutive values in declaration order, so
		/// STATE_CALIBRATION is 1 and STATE_WRITE_SETTINGS is 15; inserting a member shifts every
		/// later value.
		/// </summary>
		enum STATE {
			STATE_NONE = 0,
			STATE_CALIBRATION,
            STATE_CLOSING_APPLICATION,
			STATE_DISPLAY_ABOUT,
			STATE_OPEN_USER_SETTINGS,
			STATE_READ_AMPS,
			STATE_READ_SETTINGS,
			STATE_RESET_FAULT_COUNTER,
			STATE_SAVE_USER_SETTINGS,
			STATE_SAVE_AS_USER_SETTINGS,
			STATE_SELECT_CURVES,
			STATE_SETUP_PASSWORD,
			STATE_VIEW_FAULT_DATA,
			STATE_VIEW_FIRMWARE_VERSION,
			STATE_UPLOAD_FIRMWARE,
			STATE_WRITE_SETTINGS
		}

		/// <summary>
		/// Public, with EXIT at 0 and LOGOUT, ERROR and OK following as 1, 2 and 3, so outside code
		/// comparing these values depends on this order.
		/// </summary>
		public enum STATUS {
			EXIT = 0,
			LOGOUT,
			ERROR,
			OK,
		}

		/// <summary>
		/// These delegate types are private, so only code inside frmMain can declare variables of
		/// them.
		/// </summary>
		private delegate void dlgComplete();
		private delegate void dlgDisplaCurveProgressBar(string strOperation, int intTotalBytes);
		private delegate void dlgDisplaFirmwareProgressBar(string strOperation, string strFilename, int intTotalBytes);
		private delegate void dlgDisplayCalibrationSettings(clsSettings cls);
		private delegate void dlgDisplayError(string strMessage);
		private delegate void dlgDisplayMessage(string strMessage);
        private delegate void dlgDisplayStatusMessage(string strMessage);
		private delegate void dlgGetPasswordComplete(string strPassword);
		private delegate void dlgSetControlType(clsBRARIMEXBase.ControlTypes typ,clsBRARIMEXBase.UNIT_STATUS status);
		private delegate void dlgViewFaultData(clsFaultData clsData);
		private delegate void dlgViewFaultDataGrid(clsFaultDataGrid clsData);
		/// <summary>
		/// SettingsMode.
		/// </summary>
		enum SettingsMode {
			/// <summary>
			/// Values are given explicitly, so ALL, PHASE and GROUND keep 0, 1 and 2 even if the
			/// members are reordered.
			/// </summary>
			ALL = 0,
			PHASE = 1,
			GROUND = 2
		}
	}//End class frmMain

    public partial class frmPasswordPrompt : System.Windows.Window
    {
        /// <summary>
        /// Holds the accepted password; it stays empty until OK passes VerifyData or a caller uses
        /// the Password setter.
        /// </summary>
        private string _strPassword;

        // Standard fields.
        private VelriZa.State.clsState _sfkState;
        protected ESetIII.Classes.clsResources _clsResources;
        /// <summary>
        /// Set only in Form_Closing and read through Disposed, so a caller can tell that this
        /// window has closed.
        /// </summary>
        private bool _blnDisposed;
        private bool _blnFormLoading;

        /// <summary>
        /// Both parameters are passed by ref, but only their current references are stored.
        /// InitializeComponent must run before the handlers are attached because it creates btnOK
        /// and btnCancel. The wait cursor set here is restored in Form_Loaded.
        /// </summary>
        public frmPasswordPrompt(ref clsState sfkState, ref clsResources clsResource)
        {
            _strPassword = string.Empty;

            try
            {
                _blnFormLoading = true;
                this.Cursor = System.Windows.Input.Cursors.Wait;
                InitializeComponent();
                _sfkState = sfkState;
                _clsResources = clsResource;
                this.Loaded += new RoutedEventHandler(Form_Loaded);
                this.Closing += new System.ComponentModel.CancelEventHandler(Form_Closing);
                btnOK.Click += new RoutedEventHandler(Button_Click);
                btnCancel.Click += new RoutedEventHandler(Button_Click);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }//End default constructor

        /// <summary>
        /// Both buttons share this handler and are told apart by Name, so renaming a button in the
        /// markup sends it to the default branch, which throws and is logged by the catch below.
        /// </summary>
        protected void Button_Click(object sender, System.EventArgs e)
        {
            try
            {
                System.Windows.Controls.Button btnTemp = (System.Windows.Controls.Button)sender;

                switch (btnTemp.Name)
                {
                    case "btnOK":
                        if (VerifyData())
                        {
                            // The password is copied only after validation; setting DialogResult
                            // then closes a window that was opened with ShowDialog.
                            _strPassword = txtPassword.Password;
                            DialogResult = true;
                        }//End If
                        break;
                    case "btnCancel":
                        // Cancel leaves _strPassword untouched, so Password still returns its
                        // earlier value, empty by default.
                        DialogResult = false;
                        break;
                    default:
                        throw new Exception("Button_Click: Invalid Button Name");
                }//End switch
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }//End Button_Click()

        protected void Form_Loaded(object sender, EventArgs e)
        {
            try
            {
                // Focus is given on Loaded, after the window's visual tree exists, so the user can
                // type at once.
                txtPassword.Focus();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                // Runs even when focusing fails, so the cursor never stays on Wait.
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                _blnFormLoading = false;
            }
        }//End Form_Loaded

        protected void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Removing with new delegate instances works because delegate removal compares target
            // and method, not instance identity.
            this.Loaded -= new RoutedEventHandler(Form_Loaded);
            this.Closing -= new System.ComponentModel.CancelEventHandler(Form_Closing);
            btnOK.Click -= new RoutedEventHandler(Button_Click);
            btnCancel.Click -= new RoutedEventHandler(Button_Click);

            // Closing through the window's close box leaves DialogResult unset; this makes it
            // false so the caller sees a cancel.
            if (!DialogResult.HasValue) DialogResult = false;

            _blnDisposed = true;
        }//End Form_Closing

        public bool Disposed
        {
            get { return _blnDisposed; }
        }

        /// <summary>
        /// Valid only after the dialog returns true; otherwise it holds whatever was there before,
        /// empty by default.
        /// </summary>
        public string Password
        {
            get
            {
                return _strPassword;
            }
            set
            {
                _strPassword = value;
            }
        }//End Password

        /// <summary>
        /// Returns true only for a non-empty password. An empty box shows a warning built from
        /// resource strings and returns false, and an exception also yields false, so OK then
        /// leaves the dialog open.
        /// </summary>
        private bool VerifyData()
        {
            bool blnResult = false;

            try
            {
                if (this.txtPassword.Password != "")
                {
                    blnResult = true;
                }
                else
                {
                    System.Windows.MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:EnterPassword"), _clsResources.FindResourceString("MessageBoxTitle:ValidationError"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }//End If
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }

            return blnResult;
        }//End VerifyData()
    }//End class frmPasswordPrompt
}//End namespace ESetIII

namespace ESetIII
{
	/// <summary>
	/// frmPortSettings.
	/// </summary>
	public partial class frmPortSettings : System.Windows.Window
	{
        // Constants.
        private const string DEFAULT_BAUD_RATE = "9600";
        /// <summary>
        /// The baud-rate and data-bit defaults are strings because they are compared with the combo
        /// items' Content text; SetData parses them when a stored value is zero.
        /// </summary>
        private const string DEFAULT_DATA_BITS = "8";
        /// <summary>
        /// The stop-bit and parity defaults are enum values; parity items are matched by enum name,
        /// "None", while stop-bit items are matched against the literal text "1" rather than this
        /// constant.
        /// </summary>
        private const StopBits DEFAULT_STOP_BITS = StopBits.One;
        private const Parity   DEFAULT_PARITY   = Parity.None;

        // Fields.
        private string _strCOMPort;
        /// <summary>
        /// These fields mirror the dialog's selections: Settings fills them before the window
        /// shows, SetData displays them and SaveData rewrites them from the combos on OK.
        /// </summary>
        private int _intBaudRate;
        private int _intDataBits;
        private StopBits _sbt;
        private Parity _pty;

        /// <summary>
        /// What Settings returns: the object passed in, or the new clsPortSettings built by
        /// SaveData on OK.
        /// </summary>
        private clsPortSettings _pts;

        // Standard fields.
        private VelriZa.State.clsState _sfkState;
        protected clsResources _clsResources;
        private bool _blnDisposed;
        /// <summary>
        /// Stays true from the constructor until Form_Loaded finishes, so the selections SetData
        /// makes raise no confirmation prompts.
        /// </summary>
        private bool _blnFormLoading;
        /// <summary>
        /// True while code rather than the user changes combo selections; ComboBox_SelectionChanged
        /// skips its prompts while it is set.
        /// </summary>
        private bool _blnSettingDefaults;

        /// <summary>
        /// _sbt starts at One because otherwise it would hold StopBits.None, the enum's zero value,
        /// which SetData would display as "2".
        /// </summary>
        public frmPortSettings(ref clsState sfkState, ref clsResources clsResource)
        {
            _strCOMPort = string.Empty;
            _sbt = StopBits.One;

            try
            {
                _blnFormLoading = true;
                this.Cursor = System.Windows.Input.Cursors.Wait;
                InitializeComponent();
                _sfkState = sfkState;
                _clsResources = clsResource;
                this.Loaded += new RoutedEventHandler(Form_Loaded);
                this.Closing += new System.ComponentModel.CancelEventHandler(Form_Closing);
                btnOK.Click += new RoutedEventHandler(Button_Click);
                btnCancel.Click += new RoutedEventHandler(Button_Click);
                btnDefaults.Click += new RoutedEventHandler(Button_Click);
                // These handlers are attached before Form_Loaded selects values; _blnFormLoading
                // keeps those early events from prompting.
                cboBaudRates.SelectionChanged += new SelectionChangedEventHandler(ComboBox_SelectionChanged);
                cboDataBits.SelectionChanged += new SelectionChangedEventHandler(ComboBox_SelectionChanged);
                cboStopBits.SelectionChanged += new SelectionChangedEventHandler(ComboBox_SelectionChanged);
                cboParities.SelectionChanged += new SelectionChangedEventHandler(ComboBox_SelectionChanged);
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }//End default constructor

        /// <summary>
        /// Three buttons share this handler, told apart by Name; an unknown name throws and is
        /// logged in the catch.
        /// </summary>
        protected void Button_Click(object sender, System.EventArgs e)
        {
            try
            {
                Button btnTemp = (System.Windows.Controls.Button)sender;

                switch (btnTemp.Name)
                {
                    case "btnOK":
                        // SaveData catches its own errors, so DialogResult is set to true even if
                        // reading a selection fails. With no port selected the dialog stays open.
                        if (cboPorts.SelectedItem == null)
                            break;
                        this.SaveData();
                        DialogResult = true;
                        break;
                    case "btnCancel":
                        DialogResult = false;
                        break;
                    case "btnDefaults":
                        // Defaults changes only the combo selections; nothing is saved until OK.
                        this.SetDefaults();
                        break;
                    default:
                        throw new Exception("Button_Click: Invalid Button Name");
                }//End switch
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }//End Button_Click()

        /// <summary>
        /// When the user picks a non-default value, a Yes/No confirmation appears; No puts back the
        /// default and Yes keeps the choice. For example, choosing a baud rate other than 9600 and
        /// answering No reselects the 9600 item. Because of the &amp;&amp; short-circuit, choosing
        /// the default itself never prompts. cboPorts is not wired to this handler, so port changes
        /// never prompt.
        /// </summary>
        protected void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (!_blnFormLoading && !_blnSettingDefaults)
                {
                    string strComboBox = ((System.Windows.Controls.ComboBox)sender).Name;

                    switch (strComboBox)
                    {
                        case "cboBaudRates":
                            if (((System.Windows.Controls.ComboBoxItem)cboBaudRates.SelectedItem).Content.ToString() != DEFAULT_BAUD_RATE &&
                                MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:CompatabilityPurposesConfirm"), 
                                                _clsResources.FindResourceString("MessageBoxTitle:Confirmation"),
                                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                // The flag is raised around the revert so the SelectionChanged
                                // fired by reselecting the default does not prompt a second time.
                                _blnSettingDefaults = true;

                                // Default = 9600.
                                foreach (ComboBoxItem cbi in cboBaudRates.Items)
                                    if (cbi.Content.ToString() == DEFAULT_BAUD_RATE)
                                    {
                                        cboBaudRates.SelectedItem = cbi;
                                        break;
                                    }

                                _blnSettingDefaults = false;
                            }//End If
                            break;
                        case "cboDataBits":
                            if (((System.Windows.Controls.ComboBoxItem)cboDataBits.SelectedItem).Content.ToString() != DEFAULT_DATA_BITS &&
                                MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:CompatabilityPurposesConfirm"), 
                                                _clsResources.FindResourceString("MessageBoxTitle:Confirmation"),
                                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                _blnSettingDefaults = true;

                                // Default = 8.
                                foreach (ComboBoxItem cbi in cboDataBits.Items)
                                    if (cbi.Content.ToString() == DEFAULT_DATA_BITS)
                                    {
                                        cboDataBits.SelectedItem = cbi;
                                        break;
                                    }

                                _blnSettingDefaults = false;
                            }//End If
                            break;
                        case "cboStopBits":
                            // Compared with the text "1" rather than DEFAULT_STOP_BITS, whose
                            // ToString gives "One".
                            if (((System.Windows.Controls.ComboBoxItem)cboStopBits.SelectedItem).Content.ToString() != 1.ToString() &&
                                MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:CompatabilityPurposesConfirm"), 
                                    _clsResources.FindResourceString("MessageBoxTitle:Confirmation"),
                                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                _blnSettingDefaults = true;

                                // Default = 1.
                                foreach (ComboBoxItem cbi in cboStopBits.Items)
                                    if (cbi.Content.ToString() == 1.ToString())
                                    {
                                        cboStopBits.SelectedItem = cbi;
                                        break;
                                    }

                                _blnSettingDefaults = false;
                            }//End If
                            break;
                        case "cboParities":
                            // Parity items are matched by enum name, so their Content must read
                            // exactly "None", "Odd" and so on.
                            if (((System.Windows.Controls.ComboBoxItem)cboParities.SelectedItem).Content.ToString() != DEFAULT_PARITY.ToString() &&
                                MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:CompatabilityPurposesConfirm"), 
                                                _clsResources.FindResourceString("MessageBoxTitle:Confirmation"),
                                                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                            {
                                _blnSettingDefaults = true;

                                // Default = None.
                                foreach (ComboBoxItem cbi in cboParities.Items)
                                    if (cbi.Content.ToString() == DEFAULT_PARITY.ToString())
                                    {
                                        cboParities.SelectedItem = cbi;
                                        break;
                                    }

                                _blnSettingDefaults = false;
                            }//End If
                            break;
                        default:
                            throw new Exception("ComboBox_SelectionChanged: Invalid ComboBox Name");
                    }//End switch
                }//End If
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }//End ComboBox_SelectionChanged

        /// <summary>
        /// FillPorts must run before SetData because SetData selects among the port items it adds;
        /// SetupWindow runs last and only changes visibility.
        /// </summary>
        protected void Form_Loaded(object sender, EventArgs e)
        {
            try
            {
                FillPorts();
                SetData();
                SetupWindow();
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                this.Cursor = System.Windows.Input.Cursors.Arrow;
                _blnFormLoading = false;
            }
        }//End Form_Loaded

        protected void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every handler attached in the constructor is removed here; a handler added there
            // must also be removed here.
            this.Loaded -= new RoutedEventHandler(Form_Loaded);
            this.Closing -= new System.ComponentModel.CancelEventHandler(Form_Closing);
            btnOK.Click -= new RoutedEventHandler(Button_Click);
            btnCancel.Click -= new RoutedEventHandler(Button_Click);
            btnDefaults.Click -= new RoutedEventHandler(Button_Click);
            cboBaudRates.SelectionChanged -= new SelectionChangedEventHandler(ComboBox_SelectionChanged);
            cboDataBits.SelectionChanged -= new SelectionChangedEventHandler(ComboBox_SelectionChanged);
            cboStopBits.SelectionChanged -= new SelectionChangedEventHandler(ComboBox_SelectionChanged);
            cboParities.SelectionChanged -= new SelectionChangedEventHandler(ComboBox_SelectionChanged);

            if (!DialogResult.HasValue) DialogResult = false;

            _blnDisposed = true;
        }//End Form_Closing

        public bool Disposed
        {
            get { return _blnDisposed; }
        }

        /// <summary>
        /// After OK these return the values SaveData parsed from the combos; after Cancel they keep
        /// what Settings or these setters supplied.
        /// </summary>
        public string Port
        {
            get
            {
                return _strCOMPort;
            }
            set
            {
                _strCOMPort = value;
            }
        }//End Port

        public int BaudRate
        {
            get
            {
                return _intBaudRate;
            }
            set
            {
                _intBaudRate = value;
            }
        }//End BaudRate

        public int DataBits
        {
            get
            {
                return _intDataBits;
            }
            set
            {
                _intDataBits = value;
            }
        }//End DataBits

        public StopBits StopBits
        {
            get
            {
                return _sbt;
            }
            set
            {
                _sbt = value;
            }
        }//End StopBits

        public Parity Parity
        {
            get
            {
                return _pty;
            }
            set
            {
                _pty = value;
            }
        }//End Parity

        /// <summary>
        /// The setter copies each member into the fields SetData reads, so it must be set before
        /// the window loads; a null value throws because its members are read directly. The getter
        /// returns that same object until OK replaces it through SaveData.
        /// </summary>
        public clsPortSettings Settings
        {
            get
            {
                return _pts;
            }
            set
            {
                _pts = value;
                _strCOMPort   = value.Port;
                _intBaudRate  = value.BaudRate;
                _intDataBits  = value.DataBits;
                _sbt          = value.StopBits;
                _pty          = value.Parity;
            }
        }//End Settings

        /// <summary>
        /// Port names come from SerialPort.GetPortNames and are added as plain strings, which
        /// SetData and SaveData rely on. With no ports, OK is disabled and an error box is shown,
        /// so only Cancel or the close box can end the dialog.
        /// </summary>
        private void FillPorts()
        {
            string[] strArray = null;

            try
            {
                //Find the available serial ports
                strArray = SerialPort.GetPortNames();

                //Are there any ports found?
                if (strArray.Length > 0)
                {
                    //Fill the combo box with the available ports
                    foreach (string strPortName in strArray)
                    {
                        cboPorts.Items.Add(strPortName);
                    }//End foreach
                }
                else
                {
                    //There are no available ports
                    btnOK.IsEnabled = false;

                    MessageBox.Show(this,
                        _clsResources.FindResourceString("MessageBoxMessage:NoCOMPortsFound"),
                        _clsResources.FindResourceString("MessageBoxTitle:SystemError"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }//End if
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }//End FillPorts()

        /// <summary>
        /// Reads each combo's text back into the fields, then builds a new clsPortSettings from
        /// them. Numbers are parsed with the invariant culture and NumberStyles.Number, so text
        /// such as "9,600" would also give 9600. If a step throws, the fields read so far keep
        /// their new values while _pts keeps its previous object.
        /// </summary>
        private void SaveData()
        {
            try
            {
                _strCOMPort  = cboPorts.SelectedItem.ToString();
                _intBaudRate = int.Parse(((System.Windows.Controls.ComboBoxItem)cboBaudRates.SelectedItem).Content.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);
                _intDataBits = int.Parse(((System.Windows.Controls.ComboBoxItem)cboDataBits.SelectedItem).Content.ToString(), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture);

                // Any stop-bit text other than "1" maps to Two.
                if (((System.Windows.Controls.ComboBoxItem)cboStopBits.SelectedItem).Content.ToString() == "1")
                    _sbt = StopBits.One;
                else
                    _sbt = StopBits.Two;

                // The text is tested against each enum name in turn; anything that is not None,
                // Odd, Even or Mark ends up as Space.
                if (((System.Windows.Controls.ComboBoxItem)cboParities.SelectedItem).Content.ToString() == Parity.None.ToString())
                    _pty = Parity.None;
                else if (((System.Windows.Controls.ComboBoxItem)cboParities.SelectedItem).Content.ToString() == Parity.Odd.ToString())
                    _pty = Parity.Odd;
                else if (((System.Windows.Controls.ComboBoxItem)cboParities.SelectedItem).Content.ToString() == Parity.Even.ToString())
                    _pty = Parity.Even;
                else if (((System.Windows.Controls.ComboBoxItem)cboParities.SelectedItem).Content.ToString() == Parity.Mark.ToString())
                    _pty = Parity.Mark;
                else
                    _pty = Parity.Space;

                _pts = new clsPortSettings();
                _pts.Port = _strCOMPort;
                _pts.BaudRate = _intBaudRate;
                _pts.DataBits = _intDataBits;
                _pts.StopBits = _sbt;
                _pts.Parity = _pty;
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }//End SaveData()

        /// <summary>
        /// Selects the combo items that match the fields. A stored port missing from the current
        /// list leaves no port selected, so OK does nothing until the user picks one; an empty port
        /// name selects the first port.
        /// </summary>
        private void SetData()
        {
            try
            {
                if (_strCOMPort != string.Empty)
                {
                    foreach (string strPort in cboPorts.Items)
                        if (strPort == _strCOMPort)
                        {
                            cboPorts.SelectedItem = strPort;
                            break;
                        }
                }
                else
                    cboPorts.SelectedIndex = 0;

                // A zero baud rate, which the field holds when Settings was never set, becomes
                // 9600 before matching; a rate missing from the list leaves that combo's selection
                // unchanged.
                if (_intBaudRate == 0) _intBaudRate = int.Parse(DEFAULT_BAUD_RATE, System.Globalization.CultureInfo.InvariantCulture);
                foreach (ComboBoxItem cbiBaud in cboBaudRates.Items)
                    if (cbiBaud.Content.ToString() == _intBaudRate.ToString())
                    {
                        cboBaudRates.SelectedItem = cbiBaud;
                        break;
                    }

                // Zero data bits likewise becomes 8 before the items are searched.
                if (_intDataBits == 0) _intDataBits = int.Parse(DEFAULT_DATA_BITS, System.Globalization.CultureInfo.InvariantCulture);
                foreach (ComboBoxItem cbiDataBit in cboDataBits.Items)
                    if (cbiDataBit.Content.ToString() == _intDataBits.ToString())
                    {
                        cboDataBits.SelectedItem = cbiDataBit;
                        break;
                    }

                string strTemp = string.Empty;
                // Only StopBits.One shows as "1"; every other value, including OnePointFive, shows
                // as "2".
                if (_sbt == StopBits.One)
                    strTemp = "1"; // Default.
                else
                    strTemp = "2";

                foreach (ComboBoxItem cbiStopBit in cboStopBits.Items)
                    if (cbiStopBit.Content.ToString() == strTemp)
                    {
                        cboStopBits.SelectedItem = cbiStopBit;
                        break;
                    }

                //Default for Parity is None.
                foreach (ComboBoxItem cbiParity in cboParities.Items)
                    if (cbiParity.Content.ToString() == _pty.ToString())
                    {
                        cboParities.SelectedItem = cbiParity;
                        break;
                    }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
        }//End SetData()

        /// <summary>
        /// Resets every combo to its default with _blnSettingDefaults raised so no confirmation
        /// appears; the finally clears the flag even if a selection throws.
        /// </summary>
        private void SetDefaults()
        {
            try
            {
                _blnSettingDefaults = true;

                // First port.
                cboPorts.SelectedIndex = 0;

                // Default = 9600.
                foreach (ComboBoxItem cbi in cboBaudRates.Items)
                    if (cbi.Content.ToString() == DEFAULT_BAUD_RATE)
                    {
                        cboBaudRates.SelectedItem = cbi;
                        break;
                    }

                // Default = 8.
                foreach (ComboBoxItem cbi in cboDataBits.Items)
                    if (cbi.Content.ToString() == DEFAULT_DATA_BITS)
                    {
                        cboDataBits.SelectedItem = cbi;
                        break;
                    }

                // Default = 1.
                foreach (ComboBoxItem cbi in cboStopBits.Items)
                    if (cbi.Content.ToString() == 1.ToString())
                    {
                        cboStopBits.SelectedItem = cbi;
                        break;
                    }

                // Default = None.
                foreach (ComboBoxItem cbi in cboParities.Items)
                    if (cbi.Content.ToString() == DEFAULT_PARITY.ToString())
                    {
                        cboParities.SelectedItem = cbi;
                        break;
                    }
            }
            catch (Exception ex)
            {
                clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
                clsErrorHandling.HandleErrors(ref _sfkState, ex);
            }
            finally
            {
                _blnSettingDefaults = false;
            }
        }//End SetDefaults()

        /// <summary>
        /// Unless the application state reports Factory, the baud, data-bit, stop-bit and parity
        /// rows and the Defaults button are collapsed. The hidden combos still hold the values
        /// SetData chose, and SaveData reads them on OK. There is no catch here, so a failed cast
        /// of ApplicationSpecific is handled by the catch in Form_Loaded.
        /// </summary>
        private void SetupWindow()
        {
            if (!((clsApplicationSpecificState)_sfkState.ApplicationSpecific).Factory)
            {
                lblDataBits.Visibility = System.Windows.Visibility.Collapsed;
                cboDataBits.Visibility = System.Windows.Visibility.Collapsed;
                lblBaudRate.Visibility = System.Windows.Visibility.Collapsed;
                cboBaudRates.Visibility = System.Windows.Visibility.Collapsed;
                lblStopBits.Visibility = System.Windows.Visibility.Collapsed;
                cboStopBits.Visibility = System.Windows.Visibility.Collapsed;
                lblParity.Visibility = System.Windows.Visibility.Collapsed;
                cboParities.Visibility = System.Windows.Visibility.Collapsed;
                btnDefaults.Visibility = System.Windows.Visibility.Collapsed;
            }
        }//End SetupWindow()
	}//End class frmPortSettings
}//End namespace ESetIII
