/*
 * Returns the element count of a ContextDictionary array as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    internal sealed class PcitureTree
    {
        internal static nuint IncreaseConfig(ContextDictionary[] items)
        {
            return (nuint)items.Length;
        }
    }
}
