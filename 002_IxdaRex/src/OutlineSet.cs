/*
 * Returns the runtime type handle of char and does no other work.
 */
using System;

namespace IxdaRex
{
    sealed class OutlineSet
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (char).TypeHandle;
        }
    }
}
