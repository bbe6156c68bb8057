/*
 * Returns an IHostStatDef array's length as nuint; a null array throws.
 */
using System;
using Seldevel.Model;

namespace IxdaRex
{
    sealed class EmulatorCollection
    {
        static internal nuint ReplaceRegistry (IHostStatDef[] array)
        {
            return (nuint)array.Length;
        }
    }
}
