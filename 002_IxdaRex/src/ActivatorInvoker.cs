/*
 * Casts an object to PageSite; incompatible values throw InvalidCastException.
 */
namespace IxdaRex
{
    internal static class ActivatorInvoker
    {
        internal static PageSite IncreaseConfig(object value)
        {
            return (PageSite)value;
        }
    }
}
