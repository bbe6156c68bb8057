/*
 * Returns whether left is strictly earlier than right, comparing ticks and ignoring Kind.
 */
using System;

namespace IxdaRex
{
    internal static class Activator
    {
        internal static bool IncreaseConfig(DateTime left, DateTime right)
        {
            return left < right;
        }
    }
}
