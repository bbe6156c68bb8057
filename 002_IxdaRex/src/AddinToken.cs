/*
 * Multiplies two nfloat values; ProjectManager uses it to scale fractions by bounds sizes.
 */
using System;

namespace IxdaRex
{
    internal static class AddinToken
    {
        internal static nfloat IncreaseConfig(nfloat left, nfloat right)
        {
            return left * right;
        }
    }
}
