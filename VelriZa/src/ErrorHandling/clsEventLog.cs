/*
 * Writes to the Windows event log under the source and log named in clsState, registering the
 * source first if it is missing. A failed registration is ignored, and the second SourceExists
 * check then skips the write.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

using VelriZa.State;

namespace VelriZa.ErrorHandling
{
	[ComVisible(false)]
	public static class clsEventLog
	{

		public static bool WriteError(ref clsState state, Exception ex, string message = "")
		{
			bool blnReturn = false;

			try
			{
				if (state != null && !string.IsNullOrEmpty(state.EventSource) && !string.IsNullOrEmpty(state.EventLog))
				{
					if (!EventLog.SourceExists(state.EventSource))
					{
						try
						{
							EventLog.CreateEventSource(state.EventSource, state.EventLog);
						}
						catch
						{

						}
					}

					if (EventLog.SourceExists(state.EventSource))
					{
						// Build the log message

						message = clsErrorHandling.BuildExceptionDetails(ex, message);

						EventLog.WriteEntry(state.EventSource, message, EventLogEntryType.Error);
					}
				}

				// true means nothing threw, not that an entry was written: a null state or empty
				// names also end here.
				blnReturn = true;
			}
			catch
			{
				blnReturn = false;
			}

			return blnReturn;
		}

		public static bool WriteMessage(ref clsState state, string message, EventLogEntryType eventLogEntryType)
		{
			bool blnReturn = false;

			// Unlike WriteError, exceptions from SourceExists or WriteEntry reach the caller; true
			// is returned only after WriteEntry.
			if (state != null && !string.IsNullOrEmpty(state.EventSource) && !string.IsNullOrEmpty(state.EventLog))
			{
				if (!EventLog.SourceExists(state.EventSource))
				{
					try
					{
						EventLog.CreateEventSource(state.EventSource, state.EventLog);
					}
					catch
					{

					}
				}

				if (EventLog.SourceExists(state.EventSource))
				{
					EventLog.WriteEntry(state.EventSource, message, eventLogEntryType);

					blnReturn = true;
				}
			}

			return blnReturn;
		}
	}
}
