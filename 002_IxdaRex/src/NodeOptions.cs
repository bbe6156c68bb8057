/*
 * Returns the element count of a DateTime array as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    internal sealed class NodeOptions
    {
        internal static nuint IncreaseConfig(DateTime[] items)
        {
            return (nuint)items.Length;
        }
    }
}
