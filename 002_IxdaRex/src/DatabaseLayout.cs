/*
 * Returns a DateTime array's length as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    sealed class DatabaseLayout
    {
        static internal nuint ReplaceRegistry (System.DateTime[] array)
        {
            return (nuint)array.Length;
        }
    }
}
