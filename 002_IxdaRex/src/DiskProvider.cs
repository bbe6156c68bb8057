/*
 * Copies a packet's target port range from the settings that OutlineQueue.ReplaceRegistry returns
 * into the two ref parameters.
 */
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	internal static class DiskProvider
	{
		public static void ReplaceRegistry(this PacketInformation packetInformation,ref ushort targetPortStart,ref ushort targetPortEnd)
		{
			// OutlineQueue.ReplaceRegistry is called once for each port, so each value comes from
			// its own call.
			targetPortStart = OutlineQueue.ReplaceRegistry(packetInformation.GeneratorSettings).TargetPortStart;
			targetPortEnd = OutlineQueue.ReplaceRegistry(packetInformation.GeneratorSettings).TargetPortEnd;
		}
	}
}
