/*
 * Returns the runtime type handle of System.Exception and does no other work.
 */
using System;

namespace IxdaRex
{
    sealed class PackageToken
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (Exception).TypeHandle;
        }      
    }
}
