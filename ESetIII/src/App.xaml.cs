using System;
using System.Reflection;
using System.Windows;
using VelriZa.ErrorHandling;
using VelriZa.State;
using ESetIII.Classes;

namespace ESetIII
{
	/// <summary>
	/// The program's start: builds the shared state from the command line, the controller and the
	/// main window, and shuts the program down when the main window closes or exits.
	/// </summary>
	public partial class App : Application
	{
		private clsState _sfkState;
		private clsController _clsController;

		/// <summary>
		/// Command line: a settings file path (e.g. a double-clicked .st3) is opened at start; the
		/// switches -calibration, -factory, -type3, -spanish and -logging turn on the options of the
		/// same names. The string resources are merged by App.xaml before this runs.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			clsApplicationSpecificState objApplicationState = new clsApplicationSpecificState();
			frmMain objMain = null;

			base.OnStartup(e);

			objApplicationState.UserSettingsFilename = string.Empty;
			foreach (string strArgument in e.Args)
			{
				switch (strArgument.ToLowerInvariant())
				{
					case "-calibration":
						objApplicationState.Calibration = true;
						break;
					case "-factory":
						objApplicationState.Factory = true;
						break;
					case "-type3":
						objApplicationState.Type3Controls = true;
						break;
					case "-spanish":
						objApplicationState.DisplaySpanish = true;
						break;
					case "-logging":
						objApplicationState.EnableLogging = true;
						break;
					default:
						if (!strArgument.StartsWith("-"))
						{
							objApplicationState.UserSettingsFilename = strArgument;
						}
						break;
				}
			}

			_sfkState = new clsState();
			_sfkState.ApplicationSpecific = objApplicationState;
			_sfkState.Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			_sfkState.DisplayErrors = true;

			try
			{
				_clsController = new clsController(ref _sfkState);
				objMain = new frmMain(ref _sfkState, _clsController);

				// The constructor reports its own failures (config file missing, settings store not
				// loaded, any exception) and returns with EXIT. The process ends here: Shutdown would
				// close the never-loaded window, and its Closing handler needs a loaded window.
				if (objMain.Status == frmMain.STATUS.EXIT)
				{
					_clsController.Dispose();
					Environment.Exit(1);
				}
				else
				{
					this.MainWindow = objMain;
					this.ShutdownMode = ShutdownMode.OnMainWindowClose;
					objMain.Show();
				}
			}
			catch (Exception ex)
			{
				clsEventLog.WriteError(ref _sfkState, ex, string.Empty);
				clsErrorHandling.HandleErrors(ref _sfkState, ex, string.Empty);
				this.Shutdown(1);
			}
		}
	}
}
