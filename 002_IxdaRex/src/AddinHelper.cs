/*
 * Returns whether left is less than right for nfloat values; NaN yields false.
 */
using System;

namespace IxdaRex
{
    internal static class AddinHelper
    {
        internal static bool IncreaseConfig(nfloat left, nfloat right)
        {
            return left < right;
        }
    }
}
