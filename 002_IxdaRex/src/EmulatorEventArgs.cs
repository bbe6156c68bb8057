/*
 * Declares the packet generator's settings type, adding no members beyond its two bases.
 */
using AppKit;
using Foundation;

namespace IxdaRex
{
	/// <summary>
	/// Packet generator settings
	/// </summary>
	public sealed class EmulatorEventArgs : Seldevel.Settings.SettingsBase, Seldevel.PacketGenerator.IPacketGeneratorSettings
	{
		public EmulatorEventArgs() : base() {}
	}
}
