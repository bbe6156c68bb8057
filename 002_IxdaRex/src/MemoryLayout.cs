/*
 * Reports whether nint left is strictly greater than right.
 */
using System;

namespace IxdaRex
{
    sealed class MemoryLayout
    {
        static internal bool ReplaceRegistry (nint left, nint right)
        {
            return left > right;
        }
    }
}
