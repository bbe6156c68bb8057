/*
 * Returns the runtime type handle of Nancy's JsonpApplicationStartup type.
 */
using System;
using Nancy;


namespace IxdaRex
{
    sealed class AssemblyInvoker
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (JsonpApplicationStartup).TypeHandle;
        }
    }
}
