/*
 * Converts an nint to double, which is exact for magnitudes up to 2^53.
 */
using System;

namespace IxdaRex
{
    internal sealed class PluginTable
    {
        internal static double IncreaseConfig(nint value)
        {
            return (double)value;
        }
    }
}
