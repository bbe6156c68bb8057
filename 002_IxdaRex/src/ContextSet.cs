/*
 * Returns the runtime type handle of DateTime and does no other work.
 */
using System;

namespace IxdaRex
{
    sealed class ContextSet
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (DateTime).TypeHandle;
        }
    }
}
