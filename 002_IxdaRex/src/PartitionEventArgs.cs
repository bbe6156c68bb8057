/*
 * Casts an object to the GeneralSettingsChangedHandler delegate; a delegate or object of another
 * type throws InvalidCastException.
 */
using Seldevel.Settings;
using Seldevel.Common;

namespace IxdaRex
{
    internal sealed class PartitionEventArgs
    {
        internal static GeneralSettingsChangedHandler IncreaseConfig(object value)
        {
            return (GeneralSettingsChangedHandler)value;
        }
    }
}
