using System;

namespace IxdaRex
{
	/// <summary>
	/// Carries the ID of the session the event refers to.
	/// </summary>
	public sealed class PaneEventArgs : EventArgs 
	{
		public string SessionID;
	}
}
