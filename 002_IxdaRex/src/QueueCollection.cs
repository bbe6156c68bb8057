/*
 * Returns the runtime type handle of DateTimeOffset, fixed when the code is compiled.
 */
using System;
using Seldevel.Alerts;

namespace IxdaRex
{
    internal sealed class QueueCollection
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(DateTimeOffset).TypeHandle;
        }
    }
}
