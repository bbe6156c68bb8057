/*
 * Casts an object to Foundation's NSArray; other types throw InvalidCastException.
 */
using Foundation;

namespace IxdaRex
{
    internal sealed class LineTree
    {
        internal static NSArray IncreaseConfig(object value)
        {
            return (NSArray)value;
        }
    }
}
