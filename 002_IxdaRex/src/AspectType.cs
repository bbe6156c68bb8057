/*
 * Converts an nfloat to double, a widening that keeps the value exactly.
 */
using System;

namespace IxdaRex
{
    internal static class AspectType
    {
        internal static double IncreaseConfig(nfloat value)
        {
            return (double)value;
        }
    }
}
