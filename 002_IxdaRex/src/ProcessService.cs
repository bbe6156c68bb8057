/*
 * Returns the element count of an int array as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    internal sealed class ProcessService
    {
        internal static nuint IncreaseConfig(int[] items)
        {
            return (nuint)items.Length;
        }
    }
}
