/*
 * Clears the referenced nullable nfloat so it holds no value.
 */
using System;

namespace IxdaRex
{
    sealed class DeviceEventArgs
    {
        static internal void ReplaceRegistry (ref nfloat? a)
        {
            a = null;
        }
    }
}
