/*
 * Returns the runtime type handle of AggregateException and does no other work.
 */
using System;

namespace IxdaRex
{
    sealed class ActionConverter
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (AggregateException).TypeHandle;
        }
    }
}
