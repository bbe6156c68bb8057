/*
 * Returns the runtime type handle of Nancy's ViewEngineApplicationStartup type.
 */
using System;
using Nancy.ViewEngines;

namespace IxdaRex
{
    sealed class FormQueue
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (ViewEngineApplicationStartup).TypeHandle;
        }
    }
}
