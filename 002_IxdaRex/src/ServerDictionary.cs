/*
 * Returns the element count of an ICollectorSessionData array as nuint; a null array throws
 * NullReferenceException.
 */
using System;
using Seldevel.Controller;

namespace IxdaRex
{
    internal sealed class ServerDictionary
    {
        internal static nuint IncreaseConfig(ICollectorSessionData[] items)
        {
            return (nuint)items.Length;
        }
    }
}
