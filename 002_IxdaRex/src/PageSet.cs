/*
 * Static slot for one AppKit NSMenu; null until assigned.
 */
namespace IxdaRex
{
	internal sealed class PageSet
	{
		internal static AppKit.NSMenu managerMap;
	}
}
