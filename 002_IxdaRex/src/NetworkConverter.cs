using System;

namespace IxdaRex
{
	/// <summary>
	/// A target entry that cannot be parsed. Callers show only the message, which says what is
	/// wrong with the entry; the title is the common heading of these errors.
	/// </summary>
	public sealed class NetworkConverter : Exception
	{
		public NetworkConverter(string title, string message) : base(message)
		{
		}
	}
}
