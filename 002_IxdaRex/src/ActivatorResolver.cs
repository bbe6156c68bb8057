/*
 * Returns a float array's length as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    sealed class ActivatorResolver
    {
        static internal nuint ReplaceRegistry (float[] array)
        {
            return (nuint)array.Length;
        }
    }
}
