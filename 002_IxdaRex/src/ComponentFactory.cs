/*
 * Converts an nint to float, so for example 16777217 becomes 16777216 and loses precision.
 */
using System;

namespace IxdaRex
{
	internal sealed class ComponentFactory
	{
		internal static float OrderAssistant(nint value)
		{
			return (float)value;
		}
	}
}
