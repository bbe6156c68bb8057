/*
 * Casts an object to PartitionType; mismatched types throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class ActivatorTable
    {
        static internal PartitionType ReplaceRegistry (object value)
        {
            return (PartitionType)value;
        }
    }
}
