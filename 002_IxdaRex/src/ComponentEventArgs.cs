/*
 * Reports whether the first native integer is strictly greater than the second.
 */
using System;

namespace IxdaRex
{
	internal sealed class ComponentEventArgs
	{
		internal static bool OrderAssistant(nint left, nint right)
		{
			return left > right;
		}
	}
}
