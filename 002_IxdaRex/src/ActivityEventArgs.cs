/*
 * Exception that wraps another exception under a message obtained from PluginSet.OrderAssistant.
 */
using System;

namespace IxdaRex {
	public sealed class ActivityEventArgs : Exception
	{
		public ActivityEventArgs(Exception innerException) : base(PluginSet.OrderAssistant(73414), innerException)
		{
		}
	}
}
