/*
 * Returns the element count of an AngleSharp IMutationRecord array as nuint; a null array throws.
 */
using System;
using CoreText;
using AngleSharp.Dom;

namespace IxdaRex
{
    internal sealed class QueueResolver
    {
        internal static nuint IncreaseConfig(IMutationRecord[] items)
        {
            return (nuint)items.Length;
        }
    }
}
