/*
 * Returns the value as SettingsBase, or null when it is another type.
 */
using Seldevel.Settings;

namespace IxdaRex
{
    internal static class AssistantContext
    {
        internal static SettingsBase IncreaseConfig(object value)
        {
            return value as SettingsBase;
        }
    }
}
