/*
 * Delegate building an IMetaStuff from PacketGenInfo and generator settings.
 */
using Seldevel.PacketGenerator;
using Seldevel.Settings;

namespace IxdaRex
{
	public delegate IMetaStuff VectorInfo (PacketGenInfo info, IPacketGeneratorSettings genSettings);
}
