/*
 * Casts an object to IPacketGeneratorSettings; objects that do not implement it throw
 * InvalidCastException.
 */
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    internal static class AssistantConverter
    {
        internal static IPacketGeneratorSettings IncreaseConfig(object value)
        {
            return (IPacketGeneratorSettings)value;
        }
    }
}
