/*
 * Returns whether left is greater than right for native-sized integers.
 */
using System;

namespace IxdaRex
{
    internal static class AddinTable
    {
        internal static bool IncreaseConfig(nint left, nint right)
        {
            return left > right;
        }
    }
}
