/*
 * Returns a StackFrame array's length as nuint; a null array throws.
 */
using System;
using System.Diagnostics;

namespace IxdaRex
{
    sealed class ActivityInfo
    {
        static internal nuint ReplaceRegistry (StackFrame[] array)
        {
            return (nuint)array.Length;
        }
    }
}
