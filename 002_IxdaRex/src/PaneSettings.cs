/*
 * An exception type carrying a message and, optionally, a SocketException as its inner cause.
 */
using System;
using System.Net.Sockets;

namespace IxdaRex
{
	public sealed class PaneSettings : Exception
	{
		public PaneSettings(string message)
			: base(message)
		{
		}

		public PaneSettings(string message, SocketException innerException)
			: base(message, innerException)
		{
		}
	}
}
