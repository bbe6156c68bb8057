/*
 * Returns the runtime type handle of AggregateException, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class IconSettings
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(AggregateException).TypeHandle;
        }
    }
}
