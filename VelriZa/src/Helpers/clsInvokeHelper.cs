/*
 * Runs a delegate on the thread that owns sender, blocking until it finishes when called from
 * another thread.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace VelriZa.Helpers
{
	public static class clsInvokeHelper
	{
		public static void InvokeIfRequired(this ISynchronizeInvoke sender, MethodInvoker action)
		{
			if (sender.InvokeRequired)
			{
				sender.Invoke(action, new object[0]);
			}
			else
			{
				action();
			}
		}
	}
}
