/*
 * Casts an object to ConfigLoader; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class MemoryManager
    {
        internal static ConfigLoader IncreaseConfig(object value)
        {
            return (ConfigLoader)value;
        }
    }
}
