/*
 * Converts an nfloat to double without losing any of its value.
 */
using System;

namespace IxdaRex
{
    sealed class MethodStack
    {
        static internal double ReplaceRegistry (nfloat native)
        {
            return (double)native;
        }
    }
}
