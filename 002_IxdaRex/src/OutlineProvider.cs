/*
 * Returns the element count of an ICollector array as nuint; a null array throws.
 */
using System;
using Seldevel.Controller;

namespace IxdaRex
{
    internal sealed class OutlineProvider
    {
        internal static nuint IncreaseConfig(ICollector[] items)
        {
            return (nuint)items.Length;
        }
    }
}
