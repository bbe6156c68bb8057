/*
 * Casts an object to Action<VectorInfo>; other types throw InvalidCastException.
 */
using System;

namespace IxdaRex
{
    sealed class MethodTable
    {
        static internal Action<VectorInfo> ReplaceRegistry (object o)
        {
            return (Action<VectorInfo>)o;
        }
    }
}
