/*
 * Compares two Versions by value with Version's == operator, which treats two nulls as equal.
 */
using System;

namespace IxdaRex
{
    sealed class FunctionSerializer
    {
        static internal bool ReplaceRegistry (Version left, Version right)
        {
            return left == right;
        }
    }
}
