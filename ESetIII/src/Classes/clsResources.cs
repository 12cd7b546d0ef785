using ESetIII.Classes.Exceptions;
using System;
using System.Windows.Controls;
using System.Windows;
using VelriZa.ErrorHandling;

namespace ESetIII.Classes
{
	/// <summary>
	/// Class to handle all the storage of resources shared
	/// across the entire program
	/// </summary>
	public class clsResources : IDisposable
	{
		#region [ Private Static Variables ]
		/// <summary>
		/// Singleton instance of the class.
		/// </summary>
		private static volatile clsResources _instance = null;
		/// <summary>
		/// Lock object used when creating the singleton instance.
		/// </summary>
		private static object _syncRoot = new object();
		#endregion

		#region [ Private Instance Variables ]
		/// <summary>
		/// Global varibales that defines the state of the program.
		/// </summary>
		private VelriZa.State.clsState _sfkState;
		/// <summary>
		/// Flag to for the object to be released.
		/// </summary>
		private bool _blnDisposed = false;
		#endregion

		#region [ Private Class Constructor ]
		/// <summary>
		/// object constructor
		/// </summary>
		/// <param name="sfkState">Global varibales that defines the state of the program.</param>
		private clsResources(ref VelriZa.State.clsState sfkState)
		{
			// Only the state passed on the first call to Instance is kept; state passed on later
			// calls is ignored.
			this._sfkState = sfkState;
		}
		#endregion

		#region [ Destructor ]
		/// <summary>
		/// Releases the object and allows the garbage collector to reclaim required memory
		/// </summary>
		public void Dispose()
		{
			// Dispose of unmanaged resources.  
			Dispose(true);
			// Suppress finalization.  
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the memory for the object.
		/// </summary>
		/// <param name="disposing">Flag to determine if object should release memory.</param>
		protected virtual void Dispose(bool disposing)
		{
			// Guards against running the cleanup twice when Dispose is called more than once.
			if (!this._blnDisposed) 
			{
				// Clearing the static instance drops the shared instance, so the next call to
				// Instance creates a new one under the same lock.
				_instance = null;
				_sfkState = null;
				this._blnDisposed = true;
			}
		}
		#endregion

		#region [ Public Methods ]
		/// <summary>
		/// Retreives the singleton instance of the class.
		/// </summary>
		/// <param name="sfkState">Global varibales that defines the state of the program.</param>
		/// <returns>Singleton instance of clsResources class.</returns>
		public static clsResources Instance(ref VelriZa.State.clsState sfkState)
		{
			// Double-checked locking: the outer test skips the lock once the instance exists, and
			// the inner test stops two threads that both passed the outer test from each creating
			// an instance.
			if (_instance == null)
			{
				lock (_syncRoot)
				{
					if (_instance == null)
					{
						_instance = new clsResources(ref sfkState);
					}
				}
			}
			return _instance;
		}

		/// <summary>
		/// Finds the String resource defined by the key.
		/// </summary>
		/// <param name="strKey">The key used to look up the string in the resource.</param>
		/// <returns>String of the resource with the specified key.</returns>
		public string FindResourceString(string strKey)
		{
			string strResource = String.Empty;
			
			try
			{
				// Resource text holds the two-character sequences \r and \n; they are turned into
				// real carriage-return and line-feed characters here. FindResource throws when the
				// key is missing, and that lands in the catch.
				strResource = System.Windows.Application.Current.FindResource(strKey).ToString().Replace("\\r","\r").Replace("\\n", "\n");
			}
			catch (Exception ex)
			{
				//write error to event log to record the generic message
				clsEventLog.WriteError(ref this._sfkState, ex, String.Empty);

				//handle all the exceptions that need to be handled
				clsErrorHandling.HandleErrors(ref this._sfkState, ex, "");
				
			}

			// On any failure the caller gets an empty string rather than an exception.
			return strResource;
		}
		#endregion

	}
}
