/*
 * Compares two IntPtr handles by their raw pointer value, not the objects behind them.
 */
using System;

namespace IxdaRex
{
	internal sealed class ActivatorFactory
	{
		internal static bool OrderAssistant(IntPtr left, IntPtr right)
		{
			return left == right;
		}
	}
}
