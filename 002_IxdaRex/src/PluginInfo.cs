/*
 * Casts an object to DomainTable; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class PluginInfo
    {
        internal static DomainTable IncreaseConfig(object value)
        {
            return (DomainTable)value;
        }
    }
}
