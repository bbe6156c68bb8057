/*
 * Subtracts two DateTime values by ticks, ignoring their Kind.
 */
using System;

namespace IxdaRex
{
    internal sealed class RegistryService
    {
        internal static TimeSpan IncreaseConfig(DateTime left, DateTime right)
        {
            return left - right;
        }
    }
}
