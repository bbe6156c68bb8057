/*
 * Casts an object to ReferenceConverter; incompatible values throw InvalidCastException.
 */
namespace IxdaRex
{
    internal static class BitmapType
    {
        internal static ReferenceConverter IncreaseConfig(object value)
        {
            return (ReferenceConverter)value;
        }
    }
}
