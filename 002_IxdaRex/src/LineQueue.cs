/*
 * Casts an object to IconSet; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class LineQueue
    {
        internal static IconSet IncreaseConfig(object value)
        {
            return (IconSet)value;
        }
    }
}
