/*
 * Returns the number of AngleSharp mutation records as nuint; a null array throws.
 */
using System;
using AngleSharp.Dom;

namespace IxdaRex
{
    sealed class MemoryProvider
    {
        static internal nuint ReplaceRegistry (IMutationRecord[] records)
        {
            return (nuint)records.Length;
        }

    }
}
