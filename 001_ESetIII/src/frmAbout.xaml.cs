using System;
using System.Windows;
using VelriZa.ErrorHandling;
using VelriZa.State;

namespace ESetIII
{
	/// <summary>
	/// The About window: the product name and the version the program was started with.
	/// </summary>
	public partial class frmAbout : System.Windows.Window, IDisposable
	{
		private clsState _sfkState;
		private bool _blnDisposed = false;

		/// <summary>
		/// The state gives the version; no resources or owner are passed, so the main window is
		/// taken as the owner when there is one.
		/// </summary>
		public frmAbout(ref clsState sfkState)
		{
			try
			{
				_sfkState = sfkState;
				InitializeComponent();

				if (Application.Current != null && Application.Current.MainWindow != null && Application.Current.MainWindow != this)
				{
					this.Owner = Application.Current.MainWindow;
				}
				this.lblVersion.Content = "Version " + _sfkState.Version;
				this.btnOK.Click += Button_Click;
			}
			catch (Exception e)
			{
				clsEventLog.WriteError(ref _sfkState, e, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, e);
			}
		}

		/// <summary>
		/// OK closes the window.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		/// <summary>
		/// Unhooks the button; safe to call more than once.
		/// </summary>
		public void Dispose()
		{
			if (!_blnDisposed)
			{
				this.btnOK.Click -= Button_Click;
				_blnDisposed = true;
			}
		}
	}
}
