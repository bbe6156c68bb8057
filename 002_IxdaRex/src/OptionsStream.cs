/*
 * Converts an nint to float, which rounds integers above 2^24 in magnitude.
 */
using System;

namespace IxdaRex
{
    internal sealed class OptionsStream
    {
        internal static float IncreaseConfig(nint value)
        {
            return (float)value;
        }
    }
}
