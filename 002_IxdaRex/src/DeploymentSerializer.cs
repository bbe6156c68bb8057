/*
 * Allocates an NSTextField array of the given length, with every slot starting as null.
 */
namespace IxdaRex
{
	internal sealed class DeploymentSerializer
	{
		internal static AppKit.NSTextField[] OrderAssistant(int length)
		{
			return new AppKit.NSTextField[length];
		}
	}
}
