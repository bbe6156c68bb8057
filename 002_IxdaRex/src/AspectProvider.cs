/*
 * Returns the runtime type handle of ulong, computed without any input.
 */
using System;

namespace IxdaRex
{
    internal static class AspectProvider
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(ulong).TypeHandle;
        }
    }
}
