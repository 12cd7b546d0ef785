namespace ESetIII
{
	/// <summary>
	/// Win32 message values watched by the main window's WndProc hook.
	/// </summary>
	internal static class Constants
	{
		/// <summary>WM_DEVICECHANGE: a device was added to or removed from the system.</summary>
		public const int WM_DEVICECHANGE = 0x0219;

		/// <summary>DBT_DEVICEARRIVAL: a device (e.g. a USB serial adapter) has arrived.</summary>
		public const int DBT_DEVICEARRIVAL = 0x8000;

		/// <summary>DBT_DEVICEREMOVECOMPLETE: a device has been removed.</summary>
		public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
	}
}
