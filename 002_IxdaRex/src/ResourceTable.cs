/*
 * Returns the number of int-keyed AspectSerializer pairs in the array as nuint; a null array
 * throws NullReferenceException.
 */
using System;
using System.Collections.Generic;
using IxdaRex.Mac;

namespace IxdaRex
{
    internal sealed class ResourceTable
    {
        internal static nuint IncreaseConfig(KeyValuePair<int, ActivatorProvider.AspectSerializer>[] items)
        {
            return (nuint)items.Length;
        }
    }
}
