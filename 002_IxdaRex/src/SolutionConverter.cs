/*
 * Adds a TimeSpan to a DateTime; results outside DateTime's range throw
 * ArgumentOutOfRangeException.
 */
using System;

namespace IxdaRex
{
    internal sealed class SolutionConverter
    {
        internal static DateTime IncreaseConfig(DateTime left, TimeSpan right)
        {
            return left + right;
        }
    }
}
