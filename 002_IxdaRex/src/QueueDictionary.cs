/*
 * Converts a ulong to nuint; in an unchecked context, a 32-bit process keeps only the low bits.
 */
using System;
using Seldevel.Settings;

namespace IxdaRex
{
    internal sealed class QueueDictionary
    {
        internal static nuint IncreaseConfig(ulong value)
        {
            return (nuint)value;
        }
    }
}
