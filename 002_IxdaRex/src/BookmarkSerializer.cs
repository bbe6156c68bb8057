/*
 * Returns the runtime type handle of GetImageModule from WebInterface.Modules.
 */
using System;
using WebInterface.Modules;

namespace IxdaRex
{
    sealed class BookmarkSerializer
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (GetImageModule).TypeHandle;
        }
    }
}
