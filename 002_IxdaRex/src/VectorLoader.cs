/*
 * Static slot for one OptionsTree; null until assigned.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;

namespace IxdaRex
{
	internal sealed class VectorLoader
	{
		internal static OptionsTree managerMap;
	}
}
