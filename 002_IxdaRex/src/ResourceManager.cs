/*
 * Returns the object as DisplaySettings, or null when it is another type, letting callers test for
 * display settings without an exception.
 */
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.ViewModel;

namespace IxdaRex
{
    internal sealed class ResourceManager
    {
        internal static DisplaySettings IncreaseConfig(object value)
        {
            return value as DisplaySettings;
        }
    }
}
