/*
 * Returns the runtime type handle of Guid, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class ImageSite
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(Guid).TypeHandle;
        }
    }
}
