/*
 * Allocates a Type array of the given length, with each entry null.
 */
using System;

namespace IxdaRex
{
    sealed class DriveSite
    {
        static internal Type[] ReplaceRegistry (int length)
        {
            return new Type [length];
        }
    }
}
