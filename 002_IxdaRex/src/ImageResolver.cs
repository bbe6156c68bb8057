using System;

namespace IxdaRex
{
    internal sealed class ImageResolver
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            // This returns the type handle for PcitureInfo, with the name kept as it is written.
            return typeof(PcitureInfo).TypeHandle;
        }
    }
}
