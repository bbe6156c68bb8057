/*
 * Returns the runtime type handle of the closed generic type List<string>.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex
{
    sealed class ActivatorLayout
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (List<string>).TypeHandle;
        }
    }
}
