/*
 * Returns whether the left native-sized signed integer is less than the right.
 */
using System;

namespace IxdaRex
{
    internal sealed class ResourceDictionary
    {
        internal static bool IncreaseConfig(nint left, nint right)
        {
            return left < right;
        }
    }
}
