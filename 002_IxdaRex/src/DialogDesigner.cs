/*
 * Allocates a PacketInformation array of the given length, with every element at its default.
 */
namespace IxdaRex
{
	internal sealed class DialogDesigner
	{
		internal static Seldevel.PacketGenerator.PacketInformation[] OrderAssistant(int length)
		{
			return new Seldevel.PacketGenerator.PacketInformation[length];
		}
	}
}
