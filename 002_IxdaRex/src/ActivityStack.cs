/*
 * Casts an object to BaseConfiguration; a value of another type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal static class ActivityStack
    {
        internal static Seldevel.Settings.BaseConfiguration IncreaseConfig(object value)
        {
            return (Seldevel.Settings.BaseConfiguration)value;
        }
    }
}
