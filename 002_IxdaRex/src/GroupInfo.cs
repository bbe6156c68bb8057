/*
 * Returns whether the left Version is less than the right one.
 */
using System;

namespace IxdaRex
{
    internal sealed class GroupInfo
    {
        internal static bool IncreaseConfig(Version left, Version right)
        {
            return left < right;
        }
    }
}
