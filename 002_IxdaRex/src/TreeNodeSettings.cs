/*
 * Settings class with no members of its own, joining SettingsBase with the packet generator
 * settings contract.
 */
using Seldevel.Settings;

namespace IxdaRex
{
	public sealed class TreeNodeSettings : SettingsBase, Seldevel.PacketGenerator.IPacketGeneratorSettings
	{
	}
}
