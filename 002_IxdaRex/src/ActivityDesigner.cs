/*
 * Returns the runtime type handle of the Enumeration type from Seldevel.Utils.
 */
using System;
using Seldevel.Utils;

namespace IxdaRex
{
    internal static class ActivityDesigner
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(Enumeration).TypeHandle;
        }
    }
}
