/*
 * Casts an object to SettingsBase and throws InvalidCastException on unrelated types.
 */
using Seldevel.Settings;

namespace IxdaRex
{
    sealed class DomainFactory
    {
        static internal SettingsBase ReplaceRegistry (object o)
        {
            return (SettingsBase)o;
        }
    }
}
