/*
 * Reports whether the first native integer is less than or equal to the second.
 */
using System;

namespace IxdaRex
{
	internal sealed class DeploymentProvider
	{
		internal static bool OrderAssistant(nint left, nint right)
		{
			return left <= right;
		}
	}
}
