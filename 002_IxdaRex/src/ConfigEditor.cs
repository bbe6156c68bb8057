/*
 * Narrows an nuint to int, so under unchecked arithmetic 4294967295 becomes -1.
 */
using System;

namespace IxdaRex
{
	internal sealed class ConfigEditor
	{
		internal static int OrderAssistant(nuint value)
		{
			return (int)value;
		}
	}
}
