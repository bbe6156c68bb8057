/*
 * Holds one shared NSWindow in a static field, null until assigned.
 */
using AppKit;

namespace IxdaRex
{
	internal sealed class ClientManager
	{
		internal static NSWindow urlHeader;
	}
}
