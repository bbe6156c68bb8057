/*
 * Returns whether two DateTime values differ in ticks, ignoring their Kind.
 */
using System;

namespace IxdaRex
{
    internal static class AspectCollection
    {
        internal static bool IncreaseConfig(DateTime left, DateTime right)
        {
            return left != right;
        }
    }
}
