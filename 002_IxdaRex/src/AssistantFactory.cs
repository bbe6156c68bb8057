/*
 * Casts an object to NodeSite; incompatible values throw InvalidCastException.
 */
namespace IxdaRex
{
    internal static class AssistantFactory
    {
        internal static NodeSite IncreaseConfig(object value)
        {
            return (NodeSite)value;
        }
    }
}
