/*
 * Clears the referenced nullable TypeCode so it holds no value.
 */
using System;

namespace IxdaRex
{
    sealed class FileAttribute
    {
        static internal void ReplaceRegistry (ref TypeCode? type)
        {
            type = null;
        }
    }
}
