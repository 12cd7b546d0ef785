/*
 * Shows a modal choice between exporting to Excel or to the clipboard and exposes the choice
 * through ExportType after the dialog returns. The constructor wires the load, closing and button
 * handlers, OK records the choice and sets DialogResult, and closing detaches the handlers. Errors
 * in the constructor and click handler are logged and passed to the shared error handler instead
 * of escaping.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VelriZa.ErrorHandling;
using VelriZa.State;
using ESetIII.Classes;
using ESetIII.Classes.BaseClasses;

namespace ESetIII
{
	public partial class frmCurveExport : System.Windows.Window
	{
		private clsState _sfkState;
		protected clsResources _clsResources;
		private bool _blnDisposed = false;
		private bool _blnFormLoading = false;
		/// <summary>
		/// Holds the choice made on OK; until then it keeps the enum's default value.
		/// </summary>
		private clsBRARIMEXCurveBase.EXPORT_TYPE _typ;

		public frmCurveExport(ref clsState sfkState, ref clsResources clsResource)
		{
			try
			{
				_blnFormLoading = true;
				this.Cursor = Cursors.Wait;
				InitializeComponent();

				_sfkState = sfkState;
				_clsResources = clsResource;

				this.Loaded += Form_Loaded;
				this.Closing += Form_Closing;
				this.btnOK.Click += Button_Click;
				this.btnCancel.Click += Button_Click;
			}
			catch (Exception e)
			{
				clsEventLog.WriteError(ref _sfkState, e, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, e, "");
			}
		}

		protected void Button_Click(System.Object sender, System.EventArgs e)
		{
			try
			{
				switch (((System.Windows.Controls.Button)sender).Name)
				{
					case "btnOK":
						// The shown item text is compared with the localised Excel label, so any
						// other item selects the clipboard; with nothing selected the cast fails,
						// the error is handled below and DialogResult stays unset, so the dialog
						// stays open.
						if (((ComboBoxItem)cboExport.SelectedItem).Content.ToString() == _clsResources.FindResourceString("CurveExport:cboExport:Excel"))
							_typ = clsBRARIMEXCurveBase.EXPORT_TYPE.EXCEL;
						else
							_typ = clsBRARIMEXCurveBase.EXPORT_TYPE.CLIPBOARD;

						DialogResult = true;
						break;

					case "btnCancel":
						DialogResult = false;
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

		protected void Form_Loaded(System.Object sender, System.EventArgs e)
		{
			try
			{
			}
			finally
			{
				this.Cursor = Cursors.Arrow;
				_blnFormLoading = false;
			}
		}

		protected void Form_Closing(System.Object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.Loaded -= Form_Loaded;
			this.Closing -= Form_Closing;
			this.btnOK.Click -= Button_Click;
			this.btnCancel.Click -= Button_Click;

			// A close that no button made arrives here without a result, and setting false makes
			// the caller read it as a cancel.
			if (!this.DialogResult.HasValue) this.DialogResult = false;

			_blnDisposed = true;
		}

		public clsBRARIMEXCurveBase.EXPORT_TYPE ExportType { get { return _typ; } }
	}
}
