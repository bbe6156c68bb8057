/*
 * Casts an object to SettingsBase, succeeding for derived types; unrelated types throw
 * InvalidCastException.
 */
using Seldevel.Settings;
using Seldevel.ScriptedDOMPage;
using Jint.Native;

namespace IxdaRex
{
    internal sealed class MenuToken
    {
        internal static SettingsBase IncreaseConfig(object value)
        {
            return (SettingsBase)value;
        }
    }
}
