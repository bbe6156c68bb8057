/*
 * Returns whether two native-sized signed integers hold the same value.
 */
using System;

namespace IxdaRex
{
    internal sealed class SolutionType
    {
        internal static bool IncreaseConfig(nint left, nint right)
        {
            return left == right;
        }
    }
}
