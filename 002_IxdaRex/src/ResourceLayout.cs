/*
 * Casts an object to PartitionInvoker; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class ResourceLayout
    {
        internal static PartitionInvoker IncreaseConfig(object value)
        {
            return (PartitionInvoker)value;
        }
    }
}
