/*
 * Returns the runtime type handle of System.Diagnostics.Process, named with the global::
 * qualifier.
 */
using System;

namespace IxdaRex
{
    sealed class IconHelper
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (global::System.Diagnostics.Process).TypeHandle;
        }
    }
}
