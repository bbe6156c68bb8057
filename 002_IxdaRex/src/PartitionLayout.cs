/*
 * Resets the referenced nullable DateTime to null, not to DateTime.MinValue.
 */
using System;

namespace IxdaRex
{
    internal sealed class PartitionLayout
    {
        internal static void IncreaseConfig(ref DateTime? value)
        {
            value = default(DateTime?);
        }
    }
}
