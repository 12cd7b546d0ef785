/*
 * Lets the user tick which fuse, relay and custom curves to use for one control type, and, with a
 * factory flag set, import a custom curve file. On load the title is prefixed with the control
 * type, and FillCurves turns the curve list into checkboxes split across three tabs. Each tick or
 * untick recounts the boxes, updates the shown total and enables OK only when at least one curve
 * is ticked. OK copies the ticks back onto the curve objects through SaveCurves, and the caller
 * reads them from SelectedCurves.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Xml;
using C1.WPF.FlexGrid;
using VelriZa.ErrorHandling;
using VelriZa.State;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;
using ESetIII.Classes.Curves;
using System.Windows.Markup;
using ESetIII.Interfaces;
using Microsoft.Win32;
using System.Configuration;

namespace ESetIII
{
	public partial class frmCurveSelect : Window
	{
		/// <summary>
		/// Their CanExecute and Executed handlers below report the two flags and close the dialog
		/// with a result.
		/// </summary>
		public static RoutedCommand CancelCMD = new RoutedCommand();
		public static RoutedCommand OKCMD = new RoutedCommand();

		private clsState _sfkState;
		protected clsResources _clsResources;
		private IController _Controller;

		private bool _blnDisposed = false;
		private bool _blnFormLoading = false;

		private clsBRARIMEXBase.ControlTypes _typCurrent;
		/// <summary>
		/// Shared by reference with the caller, so Selected values that SaveCurves writes land on
		/// the caller's curve objects; an import refetch replaces it.
		/// </summary>
		private ArrayList _aryCurves;
		/// <summary>
		/// Per-tab ticked counts; DisplayCount shows their sum and UpdateCount gates OK on it.
		/// </summary>
		private int _intFuseSelected = 0;
		private int _intRelaySelected = 0;
		private int _intCustomSelected = 0;
		private clsControlSetting.SettingTypes _typSettingType;

		/// <summary>
		/// Values 0, 1 and 2 match tab positions, so they are compared with tabMain.SelectedIndex.
		/// </summary>
		private enum Tabs { FUSE, RELAY, CUSTOM }

		public frmCurveSelect(ref clsState sfkState, IController Controller, ref clsResources clsResource, clsBRARIMEXBase.ControlTypes typ, clsControlSetting.SettingTypes styp, ArrayList aryCurves)
		{
			try
			{
				_blnFormLoading = true;
				this.Cursor = Cursors.Wait;
				InitializeComponent();

				_sfkState = sfkState;
				_Controller = Controller;
				_clsResources = clsResource;
				_typCurrent = typ;
				_typSettingType = styp;
				_aryCurves = aryCurves;

				this.Loaded += Form_Loaded;
				this.Closing += Form_Closing;
				this.btnAll.Click += Button_Click;
				this.btnNone.Click += Button_Click;
				this.btnImport.Click += Button_Click;
			}
			catch (Exception e)
			{
				clsEventLog.WriteError(ref _sfkState, e, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, e, "");
			}
		}

		private bool _blnCancelCanExecute = true;

		private void CancelCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnCancelCanExecute;
			e.Handled = true;
		}

		private void CancelExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			DialogResult = false;
		}

		/// <summary>
		/// Starts true and only UpdateCount changes it, so it reflects the counts only after a box
		/// has been ticked or unticked.
		/// </summary>
		private bool _blnOKCanExecute = true;

		private void OKCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = _blnOKCanExecute;
			e.Handled = true;
		}

		/// <summary>
		/// Ticks are written to the curves before the result is set, because setting DialogResult
		/// closes the window.
		/// </summary>
		private void OKExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			SaveCurves();
			DialogResult = true;
		}

		protected void Button_Click(System.Object sender, System.EventArgs e)
		{
			try
			{
				switch (((System.Windows.Controls.Button)sender).Name)
				{
					case "btnAll":
						// Only the list on the visible tab is changed; every changed box raises
						// Checked or Unchecked, so the count follows on its own.
						switch (tabMain.SelectedIndex)
						{
							case (int)Tabs.FUSE:
								foreach (CheckBox objItem in lstFuse.Items) objItem.IsChecked = true;
								break;

							case (int)Tabs.RELAY:
								foreach (CheckBox objItem in lstRelay.Items) objItem.IsChecked = true;
								break;

							case (int)Tabs.CUSTOM:
								foreach (CheckBox objItem in lstCustom.Items) objItem.IsChecked = true;
								break;
						}
						break;

					case "btnNone":
						switch (tabMain.SelectedIndex)
						{
							case (int)Tabs.FUSE:
								foreach (CheckBox objItem in lstFuse.Items) objItem.IsChecked = false;
								break;

							case (int)Tabs.RELAY:
								foreach (CheckBox objItem in lstRelay.Items) objItem.IsChecked = false;
								break;

							case (int)Tabs.CUSTOM:
								foreach (CheckBox objItem in lstCustom.Items) objItem.IsChecked = false;
								break;
						}
						break;

					case "btnImport":
						ImportCustomCurve();
						break;

					default:
						throw new Exception("Button_Click: Invalid Button Name");
				}
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
		}

		protected void CheckBox_Checked(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				UpdateCount();
				DisplayCount();
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
		}

		protected void CheckBox_Unchecked(System.Object sender, System.Windows.RoutedEventArgs e)
		{
			try
			{
				UpdateCount();
				DisplayCount();
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
		}

		private void Tab_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (((TabControl)sender).Name == "tabMain")
				{
					DisplayCount();

					// The import button appears only on the custom tab and only when the
					// application state's Factory flag is set; otherwise it stays hidden from the
					// last tab change.
					if (tabMain.SelectedIndex == (int)Tabs.CUSTOM)
					{
						if (((clsApplicationSpecificState)_sfkState.ApplicationSpecific).Factory)
							btnImport.Visibility = System.Windows.Visibility.Visible;
					}
					else
						btnImport.Visibility = System.Windows.Visibility.Hidden;
				}
				else
				{
					throw new Exception("Tab_SelectionChanged: Invalid Tab Name");
				}
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
		}

		protected void Form_Loaded(System.Object sender, System.EventArgs e)
		{
			try
			{
				// The two MVI types lose the custom tab, so for them the custom index never
				// occurs; an unknown type throws, is logged, FillCurves is skipped and the finally
				// still restores the cursor.
				switch (_typCurrent)
				{
					case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_MVI:
						this.Title = _clsResources.FindResourceString("Constant:SinglePhase") + " - " + this.Title;
						this.tabMain.Items.Remove(tabCustom);
						break;
					case clsBRARIMEXBase.ControlTypes.THREE_PHASE_MVI:
						this.Title = _clsResources.FindResourceString("Constant:ThreePhase") + " - " + this.Title;
						this.tabMain.Items.Remove(tabCustom);
						break;
					case clsBRARIMEXBase.ControlTypes.SINGLE_PHASE_V2:
						this.Title = _clsResources.FindResourceString("Constant:SinglePhaseV2") + " - " + this.Title;
						break;
					case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V2:
						this.Title = _clsResources.FindResourceString("Constant:ThreePhaseV2") + " - " + this.Title;
						break;
					case clsBRARIMEXBase.ControlTypes.THREE_PHASE_V3:
						this.Title = _clsResources.FindResourceString("Constant:ThreePhaseV3") + " - " + this.Title;
						break;
					default:
						throw new Exception("frmCurveSelect - Form_Loaded: Invalid Control type");
				}

				FillCurves();
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
			finally
			{
				this.Cursor = Cursors.Arrow;
				_blnFormLoading = false;
			}
		}

		protected void Form_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Detaches the handlers from the window, buttons and every checkbox.
			this.Loaded -= Form_Loaded;
			this.Closing -= Form_Closing;
			this.btnAll.Click -= Button_Click;
			this.btnNone.Click -= Button_Click;
			this.btnCancel.Click -= Button_Click;

			foreach (CheckBox cb in lstFuse.Items)
			{
				cb.Checked -= CheckBox_Checked;
				cb.Unchecked -= CheckBox_Unchecked;
			}
			foreach (CheckBox cb in lstRelay.Items)
			{
				cb.Checked -= CheckBox_Checked;
				cb.Unchecked -= CheckBox_Unchecked;
			}
			foreach (CheckBox cb in lstCustom.Items)
			{
				cb.Checked -= CheckBox_Checked;
				cb.Unchecked -= CheckBox_Unchecked;
			}

			if (!this.DialogResult.HasValue) this.DialogResult = false;

			_blnDisposed = true;
		}

		/// <summary>
		/// Holds the curves whose Selected flags were last written by SaveCurves; a cancel writes
		/// nothing, but ticks saved during an import stay set.
		/// </summary>
		public ArrayList SelectedCurves { get { return _aryCurves; } }

		private void DisplayCount()
		{
			try
			{
				// Each "X" in the localised text is replaced by the total; for example 2 fuse, 1
				// relay and 0 custom ticks show 3.
				this.lblCurveCount.Content = _clsResources.FindResourceString("CurveSelect:lblCurveCount").Replace("X", (_intFuseSelected + _intRelaySelected + _intCustomSelected).ToString());
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
		}

		private void FillCurves()
		{
			CheckBox objCheckBox = null;

			try
			{
				// Lists and counters are reset so a rebuild after an import starts empty instead
				// of adding to the old boxes.
				this.lstFuse.Items.Clear();
				this.lstRelay.Items.Clear();
				this.lstCustom.Items.Clear();

				_intFuseSelected = 0;
				_intRelaySelected = 0;
				_intCustomSelected = 0;

				foreach (clsBRARIMEXCurveBase objCurve in _aryCurves)
				{
					objCheckBox = new CheckBox();
					objCheckBox.Content = objCurve.Name;
					// The tick is set before the handlers are attached, so the initial state
					// raises no events and the counters are counted in the switch instead.
					objCheckBox.IsChecked = objCurve.Selected;
					objCheckBox.Checked += CheckBox_Checked;
					objCheckBox.Unchecked += CheckBox_Unchecked;

					switch (objCurve.CurveType)
					{
						case clsBRARIMEXCurveBase.CurveTypes.FUSE:
							this.lstFuse.Items.Add(objCheckBox);
							if (objCheckBox.IsChecked == true) _intFuseSelected++;
							break;

						case clsBRARIMEXCurveBase.CurveTypes.RELAY:
							this.lstRelay.Items.Add(objCheckBox);
							if (objCheckBox.IsChecked == true) _intRelaySelected++;
							break;

						case clsBRARIMEXCurveBase.CurveTypes.CUSTOM:
							this.lstCustom.Items.Add(objCheckBox);
							if (objCheckBox.IsChecked == true) _intCustomSelected++;
							break;

						default:
							// An unknown curve type leaves its box out of every list; the
							// exception ends the loop, so the curves after it and the count
							// display are skipped.
							throw new Exception("frmCurveSelect - FillCurves: Invalid Curve Type");
					}
				}

				DisplayCount();
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
		}

		private void ImportCustomCurve()
		{
			clsLogging objLog = clsLogging.Instance(ref _sfkState);
			string importDirectory = string.Empty;
			clsBRARIMEXCustomCurve curve = null;

			try
			{
				OpenFileDialog dlg = new OpenFileDialog();
				// A path containing "~" has its first character dropped and the common documents
				// folder put in front, so "~\Curves" becomes that folder followed by "\Curves".
				importDirectory = ConfigurationManager.AppSettings["customCurvesDirectory"];
				if (importDirectory.Contains("~"))
					importDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments) + importDirectory.Substring(1, importDirectory.Length - 1);

				dlg.Title = "Import Custom Curve Files";
				dlg.DefaultExt = ".crv";
				dlg.Filter = "Curve Files (.crv)|*.crv";
				dlg.InitialDirectory = importDirectory;

				bool? result = dlg.ShowDialog();
				if (result == true)
				{
					objLog.LogMessage("frmCurveSelect - ImportCustomCurve: Loading curve from " + dlg.FileName + " ... ");

					DataSet ds = new DataSet();
					XmlReaderSettings settings = new XmlReaderSettings();
					// DTD processing is prohibited and no resolver is set, so the file cannot pull
					// in external entities while it is read.
					settings.DtdProcessing = DtdProcessing.Prohibit;
					settings.XmlResolver = null;
					using (XmlReader reader = XmlReader.Create(dlg.FileName, settings))
						ds.ReadXml(reader);

					curve = new clsBRARIMEXCustomCurve(ref _sfkState);
					curve.CurveType = clsBRARIMEXCurveBase.CurveTypes.CUSTOM;
					curve.ControlType = _typCurrent;
					// The name comes from the first row of the "curve" table; a file without that
					// table or row throws and is handled below with no curve added.
					curve.Name = ds.Tables["curve"].Rows[0]["name"].ToString();
					curve.Description = "";
					// A new curve starts selected, so after the rebuild it appears ticked and
					// counted.
					curve.Selected = true;
					curve.SettingType = _typSettingType;
					curve.Filename = System.IO.Path.GetFileName(dlg.FileName);
					curve.LoadCurveData();

					bool blnExists = false;
					// The duplicate test relies on the curve class's Equals; a match shows a
					// validation message and saves nothing.
					foreach (clsBRARIMEXCurveBase c in _aryCurves)
						if (c.Equals(curve))
						{
							blnExists = true;
							break;
						}

					if (blnExists)
						MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:CurveExists"), _clsResources.FindResourceString("MessageBoxTitle:ValidationError"), MessageBoxButton.OK, MessageBoxImage.Stop);
					else
					{
						if (_Controller.SaveCurve(curve))
						{
							// After a save the list is fetched again from the controller and the
							// tabs are rebuilt, so the new curve appears ticked and the count is
							// redone.
							// Ticks made in the dialog are written to the curves first; the refetched list
							// holds the same curve objects, so the rebuilt tabs keep them.
							SaveCurves();
							UpdateCurveList();
							FillCurves();
							MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:CurveImportSuccessful"), _clsResources.FindResourceString("MessageBoxTitle:Confirmation"), MessageBoxButton.OK, MessageBoxImage.Information);
						}
						else
							MessageBox.Show(this, _clsResources.FindResourceString("MessageBoxMessage:CurveImportFailed"), _clsResources.FindResourceString("MessageBoxTitle:SystemError"), MessageBoxButton.OK, MessageBoxImage.Stop);
					}
				}
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
		}

		private void SaveCurves()
		{
			bool blnFound = false;

			try
			{
				// Each curve takes the tick of the first box whose text matches its name in the
				// list for its own type, searching fuse, then relay, then custom; a curve with no
				// matching box keeps its old Selected value.
				foreach (clsBRARIMEXCurveBase objCurve in _aryCurves)
				{
					foreach (CheckBox objItem in lstFuse.Items)
					{
						if (objCurve.Name == objItem.Content.ToString() && objCurve.CurveType == clsBRARIMEXCurveBase.CurveTypes.FUSE)
						{
							objCurve.Selected = (bool)objItem.IsChecked;
							blnFound = true;
							break;
						}
					}

					if (!blnFound)
					{
						foreach (CheckBox objItem in lstRelay.Items)
						{
							if (objCurve.Name == objItem.Content.ToString() && objCurve.CurveType == clsBRARIMEXCurveBase.CurveTypes.RELAY)
							{
								objCurve.Selected = (bool)objItem.IsChecked;
								blnFound = true;
								break;
							}
						}
					}

					if (!blnFound)
					{
						foreach (CheckBox objItem in lstCustom.Items)
						{
							if (objCurve.Name == objItem.Content.ToString() && objCurve.CurveType == clsBRARIMEXCurveBase.CurveTypes.CUSTOM)
							{
								objCurve.Selected = (bool)objItem.IsChecked;
								blnFound = true;
								break;
							}
						}
					}
					// Reset so the next curve starts its search again from the fuse list.
					blnFound = false;
				}
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
		}

		private void UpdateCount()
		{
			try
			{
				// Counts are rebuilt from the boxes themselves rather than adjusted by one, so
				// they cannot drift from what is shown.
				_intFuseSelected = 0;
				_intRelaySelected = 0;
				_intCustomSelected = 0;

				foreach (CheckBox objItem in lstFuse.Items)
					if (objItem.IsChecked == true) _intFuseSelected++;

				foreach (CheckBox objItem in lstRelay.Items)
					if (objItem.IsChecked == true) _intRelaySelected++;

				foreach (CheckBox objItem in lstCustom.Items)
					if (objItem.IsChecked == true) _intCustomSelected++;

				// For example, unticking the last ticked box gives a total of 0 and disables OK.
				if (_intFuseSelected + _intRelaySelected + _intCustomSelected > 0)
					_blnOKCanExecute = true;
				else
					_blnOKCanExecute = false;
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
		}

		private void UpdateCurveList()
		{
			try
			{
				// The controller's list for the current setting type replaces the held one; if the
				// call throws, the old list is kept.
				_aryCurves = _Controller.GetCurves(_typSettingType);
			}
			catch (Exception exc)
			{
				clsEventLog.WriteError(ref _sfkState, exc, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, exc, "");
			}
		}
	}
}
