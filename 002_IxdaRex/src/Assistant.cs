/*
 * Returns the length of an IRouteHostStat array as nuint; a null array throws.
 */
using System;
using Seldevel.Model;

namespace IxdaRex
{
    internal static class Assistant
    {
        internal static nuint IncreaseConfig(IRouteHostStat[] items)
        {
            return (nuint)items.Length;
        }
    }
}
