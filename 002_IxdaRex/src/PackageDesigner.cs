/*
 * Negates an nfloat; NaN stays NaN, and zero flips its sign bit.
 */
using System;

namespace IxdaRex
{
    internal sealed class PackageDesigner
    {
        internal static nfloat IncreaseConfig(nfloat value)
        {
            return -value;
        }
    }
}
