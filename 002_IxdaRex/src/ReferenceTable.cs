/*
 * Casts an object to System.Collections.BitArray; other types throw InvalidCastException.
 */
using System.Collections;

namespace IxdaRex
{
    internal sealed class ReferenceTable
    {
        internal static BitArray IncreaseConfig(object value)
        {
            return (BitArray)value;
        }
    }
}
