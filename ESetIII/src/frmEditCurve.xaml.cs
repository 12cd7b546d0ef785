/*
 * Runs a WPF dialog for creating or editing a custom curve as a list of (percent min trip, time)
 * points. The caller sets Curve and, as needed, the four string properties before showing it. On
 * load, the dialog picks a culture, adjusts the layout for the style, and builds one row of two
 * up-down controls per curve point. The spinner then adds or removes rows between 11 and 25. Save
 * copies the rows back into the same curve object and closes with DialogResult true. Export writes
 * the curve to the clipboard or to an .xls file in the configured export directory.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.VisualBasic;
using VelriZa;
using VelriZa.State;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using ESetIII.Classes.Curves;
using ESetIII;
using ESetIII.Interfaces;
using ErrorHandling = VelriZa.ErrorHandling;

namespace ESetIII
{
	public partial class frmEditCurve : Window
    {
		#region "Class Variables"
		private VelriZa.State.clsState _sfkState;
		protected ESetIII.Classes.clsResources _clsResources;
		private Interfaces.IController _Controller;
		
		private bool _blnDisposed;
		private bool _blnFormLoading;
		private bool _blnSaveFailed;
		private CultureInfo _cicCultureInfo;

		/// <summary>
		/// Inside this class, Type refers to the nested enum below, not System.Type. NEW hides the
		/// export button on load, and EDIT focuses the name box after the data is displayed.
		/// </summary>
		private Type _typ = Type.NONE;
		/// <summary>
		/// CURRENT removes a layout column and pushes all four string properties into the curve.
		/// LEGACY widens the time range and copies only MinTrip, and only when it was set.
		/// </summary>
		private STYLE _style = STYLE.NONE;

		private string _strMinRspTime = string.Empty;
		private string _strMultiplier = string.Empty;
		private string _strAdder = string.Empty;
		private string _strMinTrip = string.Empty;

		private clsBRARIMEXCurveBase _clsCurve;
		private string _strExportDirectory = string.Empty;

		/// <summary>
		/// Flat list holding the point controls in pairs: the min trip control at each even index
		/// and its time control at the next odd index. DisplayData, the spinner and SaveData all
		/// depend on this order.
		/// </summary>
		private System.Collections.ArrayList _aryControls;

		private frmCurveExport _frmCurveExport;
		#endregion

		#region "Enums"
		public enum Type
		{
			NONE = 0,
			NEW,
			EDIT
		}

		public enum STYLE
		{
			NONE = 0,
			LEGACY,
			CURRENT
		}
		#endregion //Enums
		#region "Constructor"
		public frmEditCurve(ref VelriZa.State.clsState  sfkState, ref ESetIII.Classes.clsResources clsResource, ESetIII.Interfaces.IController Controller, Type typ, STYLE style)
		{
			try {
				this._blnFormLoading = true;
				this.Cursor = Cursors.Wait;
				this.InitializeComponent();
				this._sfkState = sfkState;
				this._clsResources = clsResource;
				this._Controller = Controller;
				this._typ = typ;
				this._style = style;
				
				// Loaded is used for setup that needs the culture and measured column widths,
				// which are not ready in the constructor.
				this.Loaded += this.Form_Loaded;
				this.Closing += this.Form_Closing;

				this.btnExport.Click += Button_Click;
				this.btnSave.Click += Button_Click;
				this.btnCancel.Click += Button_Click;

				this.spnNumberOfPoints.Spin += ButtonSpinner_Spin;

				txtNumberOfPoints.LostFocus += TextBox_LostFocus;
				txtNumberOfPoints.PreviewTextInput += TextBox_PreviewTextInput;

				// If the key is missing, AppSettings returns null, so Contains throws and the
				// catch below reports the error.
				string strSetIIIDocumentsDirectory = System.Configuration.ConfigurationManager.AppSettings["exportDirectory"];
				if (strSetIIIDocumentsDirectory.Contains("~"))
					strSetIIIDocumentsDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + strSetIIIDocumentsDirectory.Substring(1, strSetIIIDocumentsDirectory.Length - 1);
				_strExportDirectory = strSetIIIDocumentsDirectory + "\\";
			}
			catch (Exception ex)
			{
				ErrorHandling.clsEventLog.WriteError(ref this._sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref this._sfkState, ex, "");
			}
		}
		#endregion //Constructor

		#region "Protected Methods"
		/// <summary>
		/// Handles all three buttons by name. The finally block re-enables the controls and clears
		/// the override cursor on every path, including the early return for an empty name.
		/// </summary>
		protected void Button_Click(object sender, EventArgs e)
		{
			try {
				switch (((Button)sender).Name)
				{
					case "btnExport":
						// Controls stay disabled while the modal export dialog is open.
						HandleControls(false);
						_frmCurveExport = new frmCurveExport(ref _sfkState, ref _clsResources);
						_frmCurveExport.Owner = this;
						_frmCurveExport.ShowDialog();
						if (_frmCurveExport.DialogResult == true)
						{
							Mouse.OverrideCursor = Cursors.Wait;

							if (_frmCurveExport.ExportType == clsBRARIMEXCurveBase.EXPORT_TYPE.CLIPBOARD)
								((clsBRARIMEXCustomCurve)_clsCurve).ExportToClipboard(IsGround);
							else
							{
								// With an empty name box, the file is named after the curve's
								// current name.
								string strFilename = txtCurveName.Text.Trim() == "" ? _clsCurve.Name : txtCurveName.Text.Trim();
								int i = 1;
								string j = string.Empty;
								// Adds a counter until the name is free: if "Curve.xls" exists the
								// loop tries "Curve (2).xls", then "Curve (3).xls", and so on.
								while (File.Exists(_strExportDirectory + strFilename + j + ".xls"))
								{
									i += 1;
									j = " (" + i.ToString() + ")";
								}
								((clsBRARIMEXCustomCurve)_clsCurve).ExportToExcel(_strExportDirectory, strFilename + j + ".xls", IsGround);
							}
						}
						break;
					case "btnSave":
						if (txtCurveName.Text.Trim() == "")
						{
							MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:EnterCurveName"), _clsResources.FindResourceString("MessageBoxTitle:SystemError"), MessageBoxButton.OK, MessageBoxImage.Error);
							txtCurveName.Focus();
							return;
						}

						// SaveData reports its own errors and sets _blnSaveFailed, so a failed
						// save leaves the dialog open.
						SaveData();
						if (_blnSaveFailed)
							return;
						// Setting DialogResult on a window shown with ShowDialog closes it, and
						// ShowDialog returns true to the caller.
						DialogResult = true;
						break;
					case "btnCancel":
						DialogResult = false;
						break;
					default:
						throw new Exception("Button_Click: Invalid Button Name");
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
			finally
			{
				Mouse.OverrideCursor = null;
				HandleControls(true);
			}
		}
        		
		/// <summary>
		/// Keeps the point count between 11 and 25, adding or removing one row of controls per
		/// spin.
		/// </summary>
		protected void ButtonSpinner_Spin(object sender, Xceed.Wpf.Toolkit.SpinEventArgs e)
		{
			int intInc = 1;
			Xceed.Wpf.Toolkit.DoubleUpDown mintrip = null;
			Xceed.Wpf.Toolkit.DoubleUpDown time = null;
			System.Windows.Controls.RowDefinition row = null;

			try
			{
				switch (((Xceed.Wpf.Toolkit.ButtonSpinner)sender).Name)
				{
					case "spnNumberOfPoints":
						if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
						{
							// Increase is refused once the count would pass 25. The text is
							// written with two digits, e.g. 11 becomes "12".
							if (int.Parse(txtNumberOfPoints.Text, NumberStyles.Number, CultureInfo.InvariantCulture) + intInc <= 25)
							{
								txtNumberOfPoints.Text = (int.Parse(txtNumberOfPoints.Text, NumberStyles.Number, CultureInfo.InvariantCulture) + intInc).ToString("00");

								// The default min trip value comes from the pair count before
								// adding: with 11 pairs it is (11 + 1) * 100 = 1200. The new time
								// defaults to 0.05.
								mintrip = CreateMinTripControl(((_aryControls.Count / 2) + 1) * 100);
								time = CreateTimeControl(0.05);

								_aryControls.Add(mintrip);
								_aryControls.Add(time);

								mintrip.Name = "MinTrip" + ((_aryControls.Count / 2) + 1).ToString();
								time.Name = "Time" + ((_aryControls.Count / 2) + 1).ToString();

								row = new System.Windows.Controls.RowDefinition();

								// Each pair gets its own new last row, in columns 1 and 3,
								// matching the layout built by DisplayData.
								grdData.RowDefinitions.Insert(grdData.RowDefinitions.Count, row);

								System.Windows.Controls.Grid.SetRow(mintrip, grdData.RowDefinitions.Count - 1);
								System.Windows.Controls.Grid.SetRow(time, grdData.RowDefinitions.Count - 1);
								System.Windows.Controls.Grid.SetColumn(mintrip, 1);
								System.Windows.Controls.Grid.SetColumn(time, 3);

								grdData.Children.Add(mintrip);
								grdData.Children.Add(time);
							}
						}
						else
						{
							// Decrease is refused when the count would fall below 11, e.g.
							// spinning down from "11" does nothing.
							if (int.Parse(txtNumberOfPoints.Text, NumberStyles.Number, CultureInfo.InvariantCulture) - intInc >= 11)
							{
								txtNumberOfPoints.Text = (int.Parse(txtNumberOfPoints.Text, NumberStyles.Number, CultureInfo.InvariantCulture) - intInc).ToString("00");

								// The last two list entries are the last row's time and min trip
								// controls, removed together with their row.
								if (grdData.RowDefinitions.Count > 11)
								{
									((Xceed.Wpf.Toolkit.DoubleUpDown)_aryControls[_aryControls.Count - 1]).PreviewTextInput -= TextBox_PreviewTextInput;
									((Xceed.Wpf.Toolkit.DoubleUpDown)_aryControls[_aryControls.Count - 1]).InputValidationError -= DoubleUpDown_InputValidationError;
									grdData.Children.Remove((Xceed.Wpf.Toolkit.DoubleUpDown)_aryControls[_aryControls.Count - 1]);
									grdData.Children.Remove((Xceed.Wpf.Toolkit.DoubleUpDown)_aryControls[_aryControls.Count - 2]);

									grdData.RowDefinitions.RemoveAt(grdData.RowDefinitions.Count - 1);

									_aryControls.RemoveAt(_aryControls.Count - 1);
									_aryControls.RemoveAt(_aryControls.Count - 1);
								}
							}
						}
						break;
					default:
						throw new Exception("ButtonSpinner_Spin: Invalid ButtonSpinner Name");
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}
        		
        /// <summary>
        /// Fires when a typed value falls outside the control's range. If the toolkit's message
        /// mentions "Minimum", the value is set to the minimum, otherwise to the maximum, e.g.
        /// 20000 in a min trip box becomes 10000.
        /// </summary>
        private void DoubleUpDown_InputValidationError(object sender, Xceed.Wpf.Toolkit.Core.Input.InputValidationErrorEventArgs e) {
			Xceed.Wpf.Toolkit.DoubleUpDown udn = sender as Xceed.Wpf.Toolkit.DoubleUpDown;
			double dblMin = (double)udn.Minimum;
			double dblMax = (double)udn.Maximum;

			if (e.Exception.Message.IndexOf("Minimum") >= 0) {
				udn.Value = dblMin;
			} else {
				udn.Value = dblMax;
			}
		}

		/// <summary>
		/// Clamps a typed point count to 11..25 when the box loses focus. It does nothing while the
		/// form is still loading. Only the text changes here; rows are added and removed by the
		/// spinner.
		/// </summary>
		private void TextBox_LostFocus(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!this._blnFormLoading)
				{
					switch (((TextBox)sender).Name)
					{
						case "txtNumberOfPoints":
							if (int.Parse(txtNumberOfPoints.Text, NumberStyles.Number, CultureInfo.InvariantCulture) > 25)
								txtNumberOfPoints.Text = 25.ToString();
							else if (int.Parse(txtNumberOfPoints.Text, NumberStyles.Number, CultureInfo.InvariantCulture) < 11)
								txtNumberOfPoints.Text = 11.ToString();
							break;
						default:
							throw new Exception("TextBox_LostFocus: Invalid TextBox Name");
					}
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.clsErrorHandling.HandleErrors(ref this._sfkState, ex, "");
			}
		}

		/// <summary>
		/// Filters each keystroke before it reaches the control, by setting e.Handled to reject it.
		/// </summary>
		protected void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
		{
			double dblTest = 0;
			int intTest = 0;
			try
			{
				if (sender is TextBox) {
					switch (((TextBox)sender).Name) {
						case "txtNumberOfPoints":
							// For the point count, only text that parses as an integer gets
							// through.
							if (!int.TryParse(e.Text, NumberStyles.Number, _cicCultureInfo, out intTest))
									e.Handled = true;
							break;
						default:
							throw new Exception("TextBox_PreviewKeyDown: Invalid TextBox Name");
					}
				} else if (sender is Xceed.Wpf.Toolkit.DoubleUpDown) {
					if (((Xceed.Wpf.Toolkit.DoubleUpDown)sender).Name.StartsWith("MinTrip") || ((Xceed.Wpf.Toolkit.DoubleUpDown)sender).Name.StartsWith("Time")) {
						// For point controls, a key must be a digit or one of the separators "."
						// and ",". The box text plus the key must also still parse as a number in
						// the dialog's culture, so "1.2" followed by "." is rejected.
						if (!int.TryParse(e.Text, NumberStyles.Number, _cicCultureInfo, out intTest) && e.Text != "." && e.Text != ",")
							e.Handled = true;
						else if (!double.TryParse(((Xceed.Wpf.Toolkit.DoubleUpDown)sender).Text + e.Text, NumberStyles.Number, _cicCultureInfo, out dblTest))
							e.Handled = true;
					} else {
						throw new Exception("TextBox_PreviewKeyDown: Invalid TextBox Name");
					}
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}

		/// <summary>
		/// Order matters here: the culture must be set before DisplayData, because each created
		/// control copies _cicCultureInfo. The layout change runs after load so column widths are
		/// measured.
		/// </summary>
		protected void Form_Loaded(object sender, EventArgs e)
		{
			try
			{
				// A Spanish system culture is used as is. Otherwise the application's Spanish
				// setting chooses between neutral "es" and "en".
				if (CultureInfo.CurrentCulture.Name.StartsWith("es"))
					_cicCultureInfo = CultureInfo.CurrentCulture;
				else if (((clsApplicationSpecificState)this._sfkState.ApplicationSpecific).DisplaySpanish)
					_cicCultureInfo = new System.Globalization.CultureInfo("es");
				else
					_cicCultureInfo = new System.Globalization.CultureInfo("en");

				switch (this._typ)
				{
					case Type.NEW:
						this.Title = _clsResources.FindResourceString("EditCurve:WindowTitle:NewCurve");
						this.btnExport.Visibility = Visibility.Hidden;
						break;
					case Type.EDIT:
						this.Title = _clsResources.FindResourceString("EditCurve:WindowTitle:EditCurve");
						break;
				}

				this.UpdateFormLayout();
				this.DisplayData();
			}
			catch (Exception ex)
			{
				ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
			finally
			{
				this.Cursor = Cursors.Arrow;
				// Cleared in finally so LostFocus checks start working even if loading failed.
				this._blnFormLoading = false;
			}
		}
        		
		/// <summary>
		/// Detaches every handler attached in the constructor and in the point controls.
		/// </summary>
		protected void Form_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.Loaded -= this.Form_Loaded;
			this.Closing -= this.Form_Closing;

			this.btnExport.Click -= this.Button_Click;
			this.btnSave.Click -= this.Button_Click;
			this.btnCancel.Click -= this.Button_Click;
			this.spnNumberOfPoints.Spin -= this.ButtonSpinner_Spin;

			txtNumberOfPoints.LostFocus -= TextBox_LostFocus;
			txtNumberOfPoints.PreviewTextInput -= TextBox_PreviewTextInput;

			if (_aryControls != null)
			foreach (Xceed.Wpf.Toolkit.DoubleUpDown u in _aryControls) {
				u.PreviewTextInput -= TextBox_PreviewTextInput;
				u.InputValidationError -= DoubleUpDown_InputValidationError;
			}

			// A window closed without a result reports false to its caller.
			if (!this.DialogResult.HasValue)
				this.DialogResult = false;

			this._blnDisposed = true;
		}
		#endregion

		#region "Public Properties"
		/// <summary>
		/// Must be set before the window loads, because DisplayData reads and fills this object and
		/// SaveData writes back into the same instance.
		/// </summary>
		public clsBRARIMEXCurveBase Curve
		{ 
			get { return _clsCurve; }
			set { _clsCurve = value; }
		}

		/// <summary>
		/// Passed to both export methods.
		/// </summary>
		public bool IsGround { get; set; }

		public string MinResponseTime {
			get { return _strMinRspTime; }
			set { _strMinRspTime = value; }
		}

		public string Multiplier {
			get { return _strMultiplier; }
			set { _strMultiplier = value; }
		}
		
		public string Adder {
			get { return _strAdder; }
			set { _strAdder = value; }
		}

		/// <summary>
		/// Set by the MinTrip setter so that LEGACY style copies MinTrip into the curve only when a
		/// caller assigned it.
		/// </summary>
		private bool _blnUseMinTrip = false;
		public string MinTrip {
			get { return _strMinTrip; }
			set { _strMinTrip = value; _blnUseMinTrip = true; }
		}
		#endregion //Public Properties

		#region "Private Methods"
		/// <summary>
		/// Builds one percent min trip box with this dialog's culture, handlers, range 100..10000
		/// and two decimals. The starting value is clamped into range, e.g. 50 becomes 100.
		/// </summary>
		private Xceed.Wpf.Toolkit.DoubleUpDown CreateMinTripControl(double dblValue)
		{
			Xceed.Wpf.Toolkit.DoubleUpDown txt = null;

			try
			{
				txt = new Xceed.Wpf.Toolkit.DoubleUpDown();
				txt.CultureInfo = _cicCultureInfo;
				txt.PreviewTextInput += TextBox_PreviewTextInput;
				txt.InputValidationError += DoubleUpDown_InputValidationError;

				if (_style == STYLE.LEGACY) {
					txt.Maximum = 10000;
				} else {
					txt.Maximum = 10000;
				}

				txt.Minimum = 100;
				txt.FormatString = "F2";
				txt.Margin = new Thickness(0, 2, 0, 2);
				txt.Width = 95;
				txt.HorizontalAlignment = HorizontalAlignment.Center;
				txt.VerticalAlignment = System.Windows.VerticalAlignment.Center;

				if (dblValue > txt.Maximum) {
					txt.Value = txt.Maximum;
				} else if (dblValue < txt.Minimum) {
					txt.Value = txt.Minimum;
				} else {
					txt.Value = dblValue;
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}

			return txt;
		}

		/// <summary>
		/// Builds one time box with three decimals and step 0.01. The range is 0.01..65.535 for
		/// LEGACY and 0.01..1000 otherwise. The starting value is clamped, e.g. 70 under LEGACY
		/// becomes 65.535.
		/// </summary>
		private Xceed.Wpf.Toolkit.DoubleUpDown CreateTimeControl(double dblValue)
		{
			Xceed.Wpf.Toolkit.DoubleUpDown txt = null;

			try
			{
				txt = new Xceed.Wpf.Toolkit.DoubleUpDown();
				txt.CultureInfo = _cicCultureInfo;
				txt.PreviewTextInput += TextBox_PreviewTextInput;
				txt.InputValidationError += DoubleUpDown_InputValidationError;

				if (_style == STYLE.LEGACY) {
					txt.Maximum = 65.535;
				} else {
					txt.Maximum = 1000;
				}

				txt.Minimum = 0.01;
				txt.Increment = 0.01;
				txt.FormatString = "F3";
				txt.Margin = new Thickness(0, 2, 0, 2);
				txt.Width = 95;
				txt.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
				txt.VerticalAlignment = VerticalAlignment.Center;
				
				if (dblValue > txt.Maximum) {
					txt.Value = txt.Maximum;
				} else if (dblValue < txt.Minimum) {
					txt.Value = txt.Minimum;
				} else {
					txt.Value = dblValue;
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}

			return txt;
		}

		/// <summary>
		/// Loads the curve's points and builds the grid rows. This must run once, after the culture
		/// is set, because it replaces _aryControls and appends rows to grdData.
		/// </summary>
		private void DisplayData()
		{
			System.Windows.Controls.RowDefinition row = null;
			Xceed.Wpf.Toolkit.DoubleUpDown mintrip = null;
			Xceed.Wpf.Toolkit.DoubleUpDown time = null;

			try
			{
				this.txtCurveName.Text = this._clsCurve.Name;
				
				_clsCurve.LoadCurveData();

				// The four string properties are copied into the curve after LoadCurveData, so
				// they take the place of whatever it loaded.
				if (_style == STYLE.CURRENT) {
					_clsCurve.Adder = _strAdder;
					_clsCurve.Multiplier = _strMultiplier;
					_clsCurve.MinRspTime = _strMinRspTime;
					_clsCurve.MinTrip = _strMinTrip;
				} else {
					if (_blnUseMinTrip)
						_clsCurve.MinTrip = _strMinTrip;
				}

				_aryControls = new ArrayList();

				for (int i = 0; i < _clsCurve.CurvePoints.Count; i++)
				{
					// Stored values pass through the controls' clamping, so an out-of-range stored
					// point shows as its nearest limit.
					mintrip = CreateMinTripControl(((clsCurvePoint)_clsCurve.CurvePoints[i]).PercentMinTrip);
					time = CreateTimeControl(((clsCurvePoint)_clsCurve.CurvePoints[i]).Time);

					mintrip.Name = "MinTrip" + (i + 1).ToString();
					time.Name = "Time" + (i + 1).ToString();

					_aryControls.Add(mintrip);
					_aryControls.Add(time);

					row = new System.Windows.Controls.RowDefinition();

					this.grdData.RowDefinitions.Insert(this.grdData.RowDefinitions.Count, row);

					System.Windows.Controls.Grid.SetRow(mintrip, this.grdData.RowDefinitions.Count - 1);
					System.Windows.Controls.Grid.SetRow(time, this.grdData.RowDefinitions.Count - 1);
					System.Windows.Controls.Grid.SetColumn(mintrip, 1);
					System.Windows.Controls.Grid.SetColumn(time, 3);

					this.grdData.Children.Add(mintrip);
					this.grdData.Children.Add(time);
				}

				// The count is written without padding, unlike the spinner's "00" format.
				txtNumberOfPoints.Text = _clsCurve.CurvePoints.Count.ToString();

				if (_typ == Type.EDIT)
					this.txtCurveName.Focus();
			}
			catch (Exception ex)
			{
				ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}

		/// <summary>
		/// Enables or disables the buttons, spinner and text boxes together. The dynamically
		/// created point controls are not touched.
		/// </summary>
		private void HandleControls(bool blnEnabled)
		{
			try
			{
				this.btnExport.IsEnabled = blnEnabled;
				this.btnSave.IsEnabled = blnEnabled;
				this.btnCancel.IsEnabled = blnEnabled;

				this.spnNumberOfPoints.IsEnabled = blnEnabled;
				this.txtCurveName.IsEnabled = blnEnabled;
				this.txtNumberOfPoints.IsEnabled = blnEnabled;
			}
			catch (Exception ex)
			{
				ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}

		/// <summary>
		/// Rebuilds the point list from the controls and writes it, the trimmed name and the file
		/// name into the curve.
		/// </summary>
		private void SaveData()
		{
			Xceed.Wpf.Toolkit.DoubleUpDown mintrip = null;
			Xceed.Wpf.Toolkit.DoubleUpDown time = null;
			System.Collections.ArrayList aryPoints = null;
			clsCurvePoint point = null;
			int intCnt = 0;
			_blnSaveFailed = false;

			try
			{
				aryPoints = new ArrayList();

				// Reads controls in pairs from _aryControls: even index is % min trip, odd index
				// is time. The loop runs once for each pair held.
				for (int i = 0; i < this._aryControls.Count / 2; i++)
				{
					// Pair i sits at list indexes 2i and 2i+1, so intCnt always equals 2 * i here.
					mintrip = ((Xceed.Wpf.Toolkit.DoubleUpDown)this._aryControls[intCnt]);
					time = ((Xceed.Wpf.Toolkit.DoubleUpDown)this._aryControls[intCnt + 1]);
					intCnt += 2;

					point = new clsCurvePoint();
                    point.Number = i + 1;
                    // An emptied control has a null Value, so the cast throws and the catch marks
                    // the save as failed.
                    point.PercentMinTrip = (double)mintrip.Value;
					point.Time = (double)time.Value;
					
					aryPoints.Add(point);
				}

				_clsCurve.CurvePoints = aryPoints;
				_clsCurve.Name = txtCurveName.Text.Trim();
				// The file name is derived from the name, e.g. "Relay A" becomes "Relay A.crv".
				_clsCurve.Filename = txtCurveName.Text.Trim() + ".crv";
				_clsCurve.CurveType = clsBRARIMEXCurveBase.CurveTypes.CUSTOM;
				_clsCurve.Selected = true;
			}
			catch (Exception ex)
			{
				_blnSaveFailed = true;
				ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}

		/// <summary>
		/// For CURRENT style, drops the second main layout column and shrinks the window to the
		/// first column's width. It then shifts the window right by half that width, e.g. a 400
		/// wide column gives Width 400 and Left + 200.
		/// </summary>
		private void UpdateFormLayout()
		{
			try {
				if (_style == STYLE.CURRENT) {
					grdMainLayout.ColumnDefinitions.RemoveAt(1);
                    Width = grdMainLayout.ColumnDefinitions[0].ActualWidth;
					Left += (grdMainLayout.ColumnDefinitions[0].ActualWidth / 2);
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				ErrorHandling.clsErrorHandling.HandleErrors(ref _sfkState, ex, "");
			}
		}
		#endregion //Private Methods
	}
}
