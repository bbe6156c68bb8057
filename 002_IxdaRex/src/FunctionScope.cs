/*
 * Reports whether two nfloat values are unequal.
 */
using System;

namespace IxdaRex
{
    sealed class FunctionScope
    {
        static internal bool ReplaceRegistry (nfloat left, nfloat right)
        {
            return left != right;
        }
    }
}
