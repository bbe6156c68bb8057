/*
 * Returns whether left is earlier than or equal to right, compared by ticks.
 */
using System;

namespace IxdaRex
{
    internal static class ActivatorTree
    {
        internal static bool IncreaseConfig(DateTime left, DateTime right)
        {
            return left <= right;
        }
    }
}
