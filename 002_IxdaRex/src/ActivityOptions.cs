/*
 * Returns whether two Type references are equal by the Type equality operator.
 */
using System;

namespace IxdaRex
{
	internal static class ActivityOptions
	{
		internal static bool IncreaseConfig(Type left, Type right)
		{
			return left == right;
		}
	}
}
