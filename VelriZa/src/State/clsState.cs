/*
 * Mutable settings bag shared by reference with the logging and error-handling code.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VelriZa.Enumeration;

namespace VelriZa.State
{
	[ComVisible(false)]
	public class clsState
	{
		public enum OperatingModes
		{
			[StringValue("")]
			None,
			[StringValue("Debug")]
			Debug,
			[StringValue("Error")]
			Error,
			[StringValue("Manual")]
			Manual,
			[StringValue("Normal")]
			Normal,
			[StringValue("Troubleshooting")]
			Troubleshooting
		}

		public object ApplicationSpecific
		{
			get;
			set;
		}

		public string CommunicationLogFilename
		{
			get;
			set;
		}

		public string ConfigVersion
		{
			get;
			set;
		}

		public bool Debugging
		{
			get;
			set;
		}

		/// <summary>
		/// HandleErrors shows a message box only when this is true.
		/// </summary>
		public bool DisplayErrors
		{
			get;
			set;
		}

		public bool EnableCommunicationLogging
		{
			get;
			set;
		}

		/// <summary>
		/// clsLogging sets up its file and thread only when this is true and both SystemLogFilename
		/// and LoggingDirectory are non-empty; LogMessage also checks it on each call.
		/// </summary>
		public bool EnableSystemLogging
		{
			get;
			set;
		}

		public bool EnableWriteDatabase
		{
			get;
			set;
		}

		/// <summary>
		/// EventLog and EventSource must both be non-empty for any write in clsEventLog.
		/// </summary>
		public string EventLog
		{
			get;
			set;
		}

		public string EventSource
		{
			get;
			set;
		}

		/// <summary>
		/// clsLogging rebases a path containing ~ on the common documents folder.
		/// </summary>
		public string LoggingDirectory
		{
			get;
			set;
		}

		public bool ManualEntry
		{
			get;
			set;
		}

		public OperatingModes OperatingMode
		{
			get;
			set;
		}

		public List<string> Roles
		{
			get;
			set;
		}

		public string SystemLogFilename
		{
			get;
			set;
		}

		public string UserID
		{
			get;
			set;
		}

		public string UserName
		{
			get;
			set;
		}

		public string Version
		{
			get;
			set;
		}

		public string WorkstationIP
		{
			get;
			set;
		}

		public string WorkstationName
		{
			get;
			set;
		}

		public clsState() { }
	}
}
