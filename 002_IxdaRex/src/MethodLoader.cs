/*
 * Returns whether the left DateTime is later, comparing ticks and ignoring Kind.
 */
using System;

namespace IxdaRex
{
    internal sealed class MethodLoader
    {
        internal static bool IncreaseConfig(DateTime left, DateTime right)
        {
            return left > right;
        }
    }
}
