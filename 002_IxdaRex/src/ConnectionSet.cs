/*
 * Returns the runtime type handle of decimal and does no other work.
 */
using System;

namespace IxdaRex
{
    sealed class ConnectionSet
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (decimal).TypeHandle;
        }
    }
}
