/*
 * Returns the runtime type handle of System.Threading.Thread and does no other work.
 */
using System;
using System.Threading;

namespace IxdaRex
{
    sealed class Bitmap
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (Thread).TypeHandle;
        }
    }
}
