/*
 * Returns the object as ArgumentException or a subclass of it, and null otherwise.
 */
using System;

namespace IxdaRex
{
    sealed class AspectService
    {
        static internal ArgumentException ReplaceRegistry (object o)
        {
            return o as ArgumentException;
        }
    }
}
