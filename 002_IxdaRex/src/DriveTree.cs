/*
 * Casts an object to Action<ServerConfiguration>; other types throw InvalidCastException.
 */
using System;
using Seldevel.Settings;

namespace IxdaRex
{
    sealed class DriveTree
    {
        static internal Action<ServerConfiguration> ReplaceRegistry (object o)
        {
            return (Action<ServerConfiguration>)o;
        }
    }
}
