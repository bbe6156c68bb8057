/*
 * Returns a TimeSpan array's length as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    sealed class DatabaseScope
    {
        static internal nuint ReplaceRegistry (System.TimeSpan[] array)
        {
            return (nuint)array.Length;
        }
    }
}
