/*
 * Returns whether left is greater than or equal to right for native integers.
 */
using System;

namespace IxdaRex
{
    internal static class AssemblyQueue
    {
        internal static bool IncreaseConfig(nint left, nint right)
        {
            return left >= right;
        }
    }
}
