/*
 * Reports whether nfloat a is strictly greater than b, so equal values give false.
 */
using System;

namespace IxdaRex
{
    sealed class ActionQueue
    {
        static internal bool ReplaceRegistry (nfloat a, nfloat b)
        {
            return a > b;
        }
    }
}
