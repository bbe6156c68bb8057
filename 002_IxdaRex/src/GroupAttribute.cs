/*
 * Returns an NSTextField array's length as nuint; a null array throws.
 */
using System;
using AppKit;

namespace IxdaRex
{
    sealed class GroupAttribute
    {
        static internal nuint ReplaceRegistry (NSTextField[] array)
        {
            return (nuint)array.Length;
        }
    }
}
