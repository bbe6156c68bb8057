/*
 * Casts an object to SelectionManager; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class PluginSettings
    {
        internal static SelectionManager IncreaseConfig(object value)
        {
            return (SelectionManager)value;
        }
    }
}
