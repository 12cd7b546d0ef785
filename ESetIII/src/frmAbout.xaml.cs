using System;
using System.Windows;
using VelriZa.ErrorHandling;
using VelriZa.State;

namespace ESetIII
{
	/// <summary>
	/// The About window: the product name and the version the program was started with. Its OK
	/// button is the window's cancel button, so a click, Enter or Escape closes it.
	/// </summary>
	public partial class frmAbout : System.Windows.Window, IDisposable
	{
		private clsState _sfkState;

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
			}
			catch (Exception e)
			{
				clsEventLog.WriteError(ref _sfkState, e, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, e);
			}
		}

		/// <summary>
		/// Called by the main window after the dialog closes; the window holds nothing to release.
		/// </summary>
		public void Dispose()
		{
		}
	}
}
