/*
 * Returns the runtime type handle of DateTime, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class MethodAttribute
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(DateTime).TypeHandle;
        }
    }
}
