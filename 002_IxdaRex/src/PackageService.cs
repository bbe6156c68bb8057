/*
 * Casts an object to the DisplaySettingsChangedHandler delegate; an object of another type throws
 * InvalidCastException.
 */
using System.Net.NetworkInformation;
using Seldevel.Settings;

namespace IxdaRex
{
    internal sealed class PackageService
    {
        internal static DisplaySettingsChangedHandler IncreaseConfig(object value)
        {
            return (DisplaySettingsChangedHandler)value;
        }
    }
}
