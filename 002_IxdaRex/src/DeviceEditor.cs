/*
 * Casts an object to Action<IHost>; other types throw InvalidCastException.
 */
using System;
using Seldevel.Model;

namespace IxdaRex
{
    sealed class DeviceEditor
    {
        static internal Action<IHost> ReplaceRegistry (object o)
        {
            return (Action<IHost>)o;
        }
    }
}
