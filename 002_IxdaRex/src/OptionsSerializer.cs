/*
 * Casts an object to MemoryEventArgs; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class OptionsSerializer
    {
        internal static MemoryEventArgs IncreaseConfig(object value)
        {
            return (MemoryEventArgs)value;
        }
    }
}
