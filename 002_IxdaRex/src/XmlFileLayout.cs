/*
 * Static slot for one IPacketGeneratorSettings; null until assigned.
 */
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	internal sealed class XmlFileLayout
	{
		internal static IPacketGeneratorSettings managerMap;
	}
}
