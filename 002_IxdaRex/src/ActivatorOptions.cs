/*
 * Returns the length of a char array as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    internal static class ActivatorOptions
    {
        internal static nuint IncreaseConfig(char[] items)
        {
            return (nuint)items.Length;
        }
    }
}
