/*
 * Casts an object to StoreDesigner; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class RegistryInvoker
    {
        internal static StoreDesigner IncreaseConfig(object value)
        {
            return (StoreDesigner)value;
        }
    }
}
