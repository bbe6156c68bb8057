/*
 * Returns the object as PartitionStack, or null when it is another type.
 */
namespace IxdaRex
{
    internal sealed class PathList
    {
        internal static PartitionStack IncreaseConfig(object value)
        {
            return value as PartitionStack;
        }
    }
}
