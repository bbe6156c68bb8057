/*
 * Casts an object to Action<NSMenuItem>; other types throw InvalidCastException.
 */
using System;
using AppKit;

namespace IxdaRex
{
    sealed class DockingPaneStack
    {
        static internal Action<NSMenuItem> ReplaceRegistry (object o)
        {
            return (Action<NSMenuItem>)o;
        }
    }
}
