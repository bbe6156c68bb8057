/*
 * Returns the runtime type handle of AlertTemplateDataSource, fixed when the code is compiled.
 */
using System;
using Seldevel.Alerts;

namespace IxdaRex
{
    internal sealed class MemoryContext
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(AlertTemplateDataSource).TypeHandle;
        }
    }
}
