/*
 * Returns the runtime type handle of CommandLineOptions from IxdaRex.Mac.
 */
using System;
using IxdaRex.Mac;

namespace IxdaRex
{
    sealed class MethodManager
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (CommandLineOptions).TypeHandle;
        }

    }
}
