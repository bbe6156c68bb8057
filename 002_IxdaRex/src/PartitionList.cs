/*
 * Returns the object as EditorAttribute, or null when it is another type.
 */
using MetaUI;

namespace IxdaRex
{
    internal sealed class PartitionList
    {
        internal static EditorAttribute IncreaseConfig(object value)
        {
            return value as EditorAttribute;
        }
    }
}
