/*
 * Static slot for one AppKit NSWindow; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class ReferenceStream
	{
		internal static AppKit.NSWindow managerMap;
	}
}
