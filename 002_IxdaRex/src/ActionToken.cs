/*
 * Returns the runtime type handle of ushort, computed without any input.
 */
using System;

namespace IxdaRex
{
    internal static class ActionToken
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(ushort).TypeHandle;
        }
    }
}
