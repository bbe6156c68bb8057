/*
 * Converts an nfloat to long by truncating toward zero, so 2.9 gives 2 and -2.9 gives -2.
 */
using System;

namespace IxdaRex
{
    sealed class Function
    {
        static internal long ReplaceRegistry (nfloat value)
        {
            return (long)value;
        }
    }
}
