/*
 * Casts an object to Seldevel.PacketGenerator.IPacketGeneratorSettings; objects that do not
 * implement it throw InvalidCastException.
 */
namespace IxdaRex
{
    sealed class AddinManager
    {
        static internal Seldevel.PacketGenerator.IPacketGeneratorSettings ReplaceRegistry (object o)
        {
            return (Seldevel.PacketGenerator.IPacketGeneratorSettings)o;
        }
    }
}
