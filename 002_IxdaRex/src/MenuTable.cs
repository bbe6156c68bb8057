/*
 * Returns the runtime type handle of ActivatorAttribute, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class MenuTable
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(ActivatorAttribute).TypeHandle;
        }
    }
}
