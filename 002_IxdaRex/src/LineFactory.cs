/*
 * Adds two nfloat values, whose width follows the process's native pointer size.
 */
using System;

namespace IxdaRex
{
    internal sealed class LineFactory
    {
        internal static nfloat IncreaseConfig(nfloat left, nfloat right)
        {
            return left + right;
        }
    }
}
