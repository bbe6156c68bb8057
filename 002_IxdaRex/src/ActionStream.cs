/*
 * Casts an object to OutlineService, throwing InvalidCastException on incompatible values.
 */
namespace IxdaRex
{
    internal static class ActionStream
    {
        internal static OutlineService IncreaseConfig(object value)
        {
            return (OutlineService)value;
        }
    }
}
