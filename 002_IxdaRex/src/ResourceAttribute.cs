
/*
 * Unboxes or casts an object to DriveType; mismatches throw InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class ResourceAttribute
    {
        internal static DriveType IncreaseConfig(object value)
        {
            return (DriveType)value;
        }
    }
}
