/*
 * Compares two System.Version values with their == operator, which is true when both are null.
 */
using System;

namespace IxdaRex
{
	internal sealed class ComponentScope
	{
		internal static bool OrderAssistant(System.Version left, System.Version right)
		{
			return left == right;
		}
	}
}
