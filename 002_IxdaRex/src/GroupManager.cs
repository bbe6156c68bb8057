/*
 * Casts an object to SettingAttribute; an object of another type throws InvalidCastException.
 */
using Seldevel.Settings;

namespace IxdaRex
{
    internal sealed class GroupManager
    {
        internal static SettingAttribute IncreaseConfig(object value)
        {
            return (SettingAttribute)value;
        }
    }
}
