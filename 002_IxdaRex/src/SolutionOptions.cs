/*
 * Returns the runtime type handle of StoreAttribute, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class SolutionOptions
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(StoreAttribute).TypeHandle;
        }
    }
}
