/*
 * Returns the button array's length as an nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
	internal sealed class ControlTree
	{
		internal static nuint OrderAssistant(AppKit.NSButton[] buttons)
		{
			return (nuint)buttons.Length;
		}
	}
}
