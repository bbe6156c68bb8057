/*
 * Casts an object to NodeSettings; a wrong runtime type throws InvalidCastException.
 */
namespace IxdaRex
{
    internal sealed class GroupLayout
    {
        internal static NodeSettings IncreaseConfig(object value)
        {
            return (NodeSettings)value;
        }
    }
}
