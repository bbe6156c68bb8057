/*
 * Returns the runtime type handle of long, the 64-bit signed integer.
 */
using System;

namespace IxdaRex
{
    sealed class ConfigEventArgs
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (long).TypeHandle;
        }
    }
}
