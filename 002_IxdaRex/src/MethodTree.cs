/*
 * Returns the negation of an nfloat, so 1.5 gives -1.5.
 */
using System;

namespace IxdaRex
{
    sealed class MethodTree
    {
        static internal nfloat ReplaceRegistry (nfloat left)
        {
            return -left;
        }
    }
}
