/*
 * Returns the object as SettingsBase or a subclass of it, and null otherwise.
 */
using Seldevel.Settings;

namespace IxdaRex
{
    sealed class ComponentService
    {
        static internal SettingsBase ReplaceRegistry (object o)
        {
            return o as SettingsBase;
        }
    }
}
