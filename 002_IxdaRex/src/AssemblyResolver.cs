/*
 * Converts a long to nint; when unchecked, a 32-bit process keeps only the low 32 bits.
 */
using System;

namespace IxdaRex
{
    sealed class AssemblyResolver
    {
        static internal nint ReplaceRegistry (long value)
        {
            return (nint)value;
        }
    }
}
