/*
 * An empty sealed type whose only role is implementing IPacketGeneratorSettings.
 */
using System.Net.Sockets;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	public sealed class MenuDictionary : IPacketGeneratorSettings
    {
    }
}
