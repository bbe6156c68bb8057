/*
 * Returns the runtime type handle of System.Text.Encoding and does no other work.
 */
using System;
using System.Text;

namespace IxdaRex
{
    sealed class EmulatorInvoker
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (Encoding).TypeHandle;
        }
    }
}
