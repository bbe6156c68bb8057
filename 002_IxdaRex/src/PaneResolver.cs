/*
 * Returns the runtime type handle of FunctionContext, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class PaneResolver
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(FunctionContext).TypeHandle;
        }
    }
}
