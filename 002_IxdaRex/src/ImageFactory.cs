/*
 * Returns an ISessionSnapshot array's length as nuint; a null array throws.
 */
using System;
using Seldevel.Persistence;

namespace IxdaRex
{
    sealed class ImageFactory
    {
        static internal nuint ReplaceRegistry (ISessionSnapshot[] array)
        {
            return (nuint)array.Length;
        }          
    }
}
