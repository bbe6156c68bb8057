/*
 * Returns an object array's element count as nuint; a null array throws.
 */
using System;
using Foundation;

namespace IxdaRex
{
    internal sealed class MenuConverter
    {
        internal static nuint IncreaseConfig(object[] items)
        {
            return (nuint)items.Length;
        }
    }
}
