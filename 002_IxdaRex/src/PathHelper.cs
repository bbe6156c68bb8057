/*
 * Static slot for one MenuItemTable instance; null until some code assigns it.
 */
using AppKit;
using CoreGraphics;
using CoreVideo;
using Foundation;
using Seldevel.Common;
using ProductOS = Seldevel.Common.ProductOS;
using Seldevel.Controller;

namespace IxdaRex
{
	internal sealed class PathHelper
	{
		internal static MenuItemTable managerMap;
	}
}
