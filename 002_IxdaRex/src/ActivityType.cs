/*
 * Casts an object to DeviceResolver; incompatible values throw InvalidCastException.
 */
namespace IxdaRex
{
    internal static class ActivityType
    {
        internal static DeviceResolver IncreaseConfig(object value)
        {
            return (DeviceResolver)value;
        }
    }
}
