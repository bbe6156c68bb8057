/*
 * Returns the runtime type handle of TimeSpanParser from Seldevel.Utils.
 */
using System;
using Seldevel.Utils;

namespace IxdaRex
{
    sealed class DatabaseDictionary
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (TimeSpanParser).TypeHandle;
        }
    }
}
