/*
 * Casts an object to EventHandler<MethodConverter>; null passes through and other types throw.
 */
using System;

namespace IxdaRex
{
	internal sealed class ActivityQueue
	{
		internal static EventHandler<MethodConverter> OrderAssistant(object value)
		{
			return (EventHandler<MethodConverter>)value;
		}
	}
}
