/*
 * Returns the runtime type handle of CoreFoundation's CFStreamClientContext, fixed when the code
 * is compiled.
 */
using System;
using CoreFoundation;

namespace IxdaRex
{
    internal sealed class PaneDesigner
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(CFStreamClientContext).TypeHandle;
        }
    }
}
