/*
 * Returns the runtime type handle of sbyte, the signed 8-bit integer.
 */
using System;

namespace IxdaRex
{
    sealed class ComponentType
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (sbyte).TypeHandle;
        }
    }
}
