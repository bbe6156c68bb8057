/*
 * Widens an int to nint, and every int value converts exactly.
 */
using System;

namespace IxdaRex
{
    sealed class NodeEventArgs
    {
        static internal nint ReplaceRegistry (int value)
        {
            return (nint)value;
        }
    }
}
