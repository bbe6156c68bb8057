/*
 * Casts an object to AppKit NSMenu; other types throw InvalidCastException.
 */
using AppKit;

namespace IxdaRex
{
    sealed class DeviceHelper
    {
        static internal NSMenu ReplaceRegistry (object menu)
        {
            return (NSMenu)menu;
        }
    }
}
