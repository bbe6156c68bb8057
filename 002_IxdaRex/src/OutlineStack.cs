/*
 * Casts an object to the SettingChangedHandler delegate; other types throw InvalidCastException.
 */
using MetaUI;

namespace IxdaRex
{
    internal sealed class OutlineStack
    {
        internal static SettingChangedHandler IncreaseConfig(object value)
        {
            return (SettingChangedHandler)value;
        }
    }
}
