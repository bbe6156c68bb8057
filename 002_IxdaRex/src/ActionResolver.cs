/*
 * Returns the runtime type handle of Regex from System.Text.RegularExpressions.
 */
using System;
using System.Text.RegularExpressions;

namespace IxdaRex
{
    sealed class ActionResolver
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (Regex).TypeHandle;
        }
    }
}
