using System;
using System.Threading.Tasks;

namespace VelriZa.Helpers
{
	/// <summary>
	/// Extension for starting a task without awaiting it.
	/// </summary>
	public static class clsAsyncHelper
	{
		// http://blogs.msdn.com/b/pfxteam/archive/2012/08/02/processing-tasks-as-they-complete.aspx

		public static async void Forget(this Task task)
		{
			try
			{
				// Manifest that you know this is an asynchronous call
				// which you do not want to block on. This also avoids
				// this warning: "Because this call is not awaited,
				// execution of the current method continues before the
				// call is completed"
				await task.ConfigureAwait(false);
			}
			catch (Exception ex)
			{
				// Handle Exception

				System.Diagnostics.Trace.TraceError("clsAsyncHelper - Forget: {0}", ex);
			}
		}
	}
}
