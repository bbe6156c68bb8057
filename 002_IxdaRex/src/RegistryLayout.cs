/*
 * Converts a long to nfloat, which can round large values.
 */
using System;

namespace IxdaRex
{
    internal sealed class RegistryLayout
    {
        internal static nfloat IncreaseConfig(long value)
        {
            return (nfloat)value;
        }
    }
}
