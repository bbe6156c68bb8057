/*
 * Returns whether two native-sized unsigned integers hold the same value.
 */
using System;

namespace IxdaRex
{
    internal sealed class ImageToken
    {
        internal static bool IncreaseConfig(nuint left, nuint right)
        {
            return left == right;
        }
    }
}
