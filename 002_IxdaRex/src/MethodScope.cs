/*
 * Returns the element count of an EditorScope array as nuint; a null array throws.
 */
using System;
using AngleSharp.Dom;

namespace IxdaRex
{
    internal sealed class MethodScope
    {
        internal static nuint IncreaseConfig(EditorScope[] items)
        {
            return (nuint)items.Length;
        }
    }
}
