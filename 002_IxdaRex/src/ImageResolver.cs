/*
 * Returns the runtime type handle of DockingPane, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class ImageResolver
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(DockingPane).TypeHandle;
        }
    }
}
