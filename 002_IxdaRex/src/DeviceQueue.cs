/*
 * Returns the runtime type handle of the AppKit NSMenu class.
 */
using System;
using AppKit;

namespace IxdaRex
{
    sealed class DeviceQueue
    {
        static internal RuntimeTypeHandle ReplaceRegistry ()
        {
            return typeof (NSMenu).TypeHandle;
        }
    }
}
