/*
 * Returns whether the left TimeSpan is shorter than the right, compared by ticks.
 */
using System;
using System.Timers;

namespace IxdaRex
{
    internal sealed class MemorySettings
    {
        internal static bool IncreaseConfig(TimeSpan left, TimeSpan right)
        {
            return left < right;
        }
    }
}
