/*
 * Holds one shared NSMenuItem in a static field, null until assigned.
 */
using AppKit;

namespace IxdaRex
{
	internal sealed class MethodList
	{
		internal static NSMenuItem urlHeader;
	}
}
