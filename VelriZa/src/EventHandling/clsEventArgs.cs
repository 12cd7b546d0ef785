using System;

namespace VelriZa.EventHandling
{

	/// <summary>
	/// EventArgs class for passing custom arguments to our GUI events in order that the GUI is updated accordingly.<br/>
	/// </summary>
	public sealed class clsEventArgs : EventArgs
	{
		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public clsEventArgs() { }

		/// <summary>
		/// Constructor passing arguments to our custom EventArgs class
		/// </summary>
		/// <param name="data">Object reference to the data that needs to be returned</param>
		public clsEventArgs(object data)
		{
			Data = data;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Data property
		/// </summary>
		public object Data
		{
			// Get-only, so Data is set only through the constructor and stays null with the
			// default constructor.
			get;
		}

		#endregion
	}
}
