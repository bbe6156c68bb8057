/*
 * Returns the runtime type handle of bool and does no other work.
 */
using System;

namespace IxdaRex
{
    sealed class DriveSettings
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (bool).TypeHandle;
        }
    }
}
