/*
 * Returns an ICollectorSessionData array's length as nuint; a null array throws.
 */
using System;
using Seldevel.Controller;

namespace IxdaRex
{
    sealed class AspectSerializer
    {
        static internal nuint ReplaceRegistry (ICollectorSessionData[] array)
        {
            return (nuint)array.Length;
        }
    }
}
