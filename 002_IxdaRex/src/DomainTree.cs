/*
 * Reports whether two IntPtr values hold the same address value.
 */
using System;

namespace IxdaRex
{
    sealed class DomainTree
    {
        static internal bool ReplaceRegistry (IntPtr left, IntPtr right)
        {
            return left == right;
        }
    }
}
