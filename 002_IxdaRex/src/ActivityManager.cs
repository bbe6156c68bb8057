/*
 * Reports whether two nuint values are equal by plain numeric comparison.
 */
using System;

namespace IxdaRex
{
    sealed class ActivityManager
    {
        static internal bool ReplaceRegistry (nuint a, nuint b)
        {
            return a == b;
        }
    }
}
