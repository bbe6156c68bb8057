/*
 * Reports whether nint left is strictly less than right.
 */
using System;

namespace IxdaRex
{
    sealed class FormTree
    {
        static internal bool ReplaceRegistry (nint left, nint right)
        {
            return left < right;
        }
    }
}
