/*
 * Returns a SolutionSite array's length as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    sealed class DatabaseHelper
    {
        static internal nuint ReplaceRegistry (SolutionSite[] array)
        {
            return (nuint)array.Length;
        }
    }
}
