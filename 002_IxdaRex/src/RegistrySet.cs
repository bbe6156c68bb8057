/*
 * Static slot for one AddinEditor instance; null until assigned.
 */
using AppKit;
using CoreAnimation;
using CoreGraphics;

namespace IxdaRex
{
	internal sealed class RegistrySet
	{
		internal static AddinEditor managerMap;
	}
}
