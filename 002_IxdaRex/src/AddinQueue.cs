/*
 * Returns an object array's length as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    sealed class AddinQueue
    {
        static internal nuint ReplaceRegistry (object[] array)
        {
            return (nuint)array.Length;
        }
    }
}
