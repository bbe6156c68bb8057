/*
 * Returns the runtime type handle of byte, fixed when the code is compiled.
 */
using System;

namespace IxdaRex
{
    internal sealed class IconService
    {
        internal static RuntimeTypeHandle IncreaseConfig()
        {
            return typeof(byte).TypeHandle;
        }
    }
}
