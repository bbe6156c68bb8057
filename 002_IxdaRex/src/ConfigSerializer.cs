/*
 * Casts an object to EventHandler<PcitureSettings>; null passes through unchanged and other types
 * throw.
 */
using System;

namespace IxdaRex
{
	internal sealed class ConfigSerializer
	{
		internal static EventHandler<PcitureSettings> OrderAssistant(object value)
		{
			return (EventHandler<PcitureSettings>)value;
		}
	}
}
