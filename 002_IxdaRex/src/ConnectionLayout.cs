/*
 * Returns the runtime type handle of Nancy's Response type.
 */
using System;
using Nancy;

namespace IxdaRex
{
    sealed class ConnectionLayout
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (Response).TypeHandle;
        }
    }
}
