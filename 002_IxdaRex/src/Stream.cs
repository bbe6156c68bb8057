/*
 * Static NSView slot, null until assigned; within IxdaRex an unqualified Stream means this class.
 */
namespace IxdaRex
{
	internal sealed class Stream
	{
		internal static AppKit.NSView managerMap;
	}
}
