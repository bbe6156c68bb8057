/*
 * Reports whether two nint values are equal by numeric comparison.
 */
using System;

namespace IxdaRex
{
    sealed class ContextStack
    {
        static internal bool ReplaceRegistry (nint left, nint right)
        {
            return left == right;
        }
    }
}
