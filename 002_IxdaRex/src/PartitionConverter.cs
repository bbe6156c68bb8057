/*
 * Casts an object to TextFileCollection; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class PartitionConverter
    {
        internal static TextFileCollection IncreaseConfig(object value)
        {
            return (TextFileCollection)value;
        }
    }
}
