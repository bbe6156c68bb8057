/*
 * Casts an object to BitArray; other types throw InvalidCastException.
 */
using System.Collections;

namespace IxdaRex
{
    sealed class ContextOptions
    {
        static internal BitArray ReplaceRegistry (object array)
        {
            return (BitArray)array;
        }
    }
}
