using AppKit;
using Foundation;
using Seldevel.Settings;
using Seldevel.ViewModel;
using IxdaRex;
using NGraphics;
using CoreText;
using CoreGraphics;

namespace IxdaRex
{
	public static class OptionsResolver
	{
		public static Color ToColor(this NodeConverter color)
		{
			// Converts to an NGraphics colour; only the fourth component needs an explicit cast to
			// double.
			return new Color(color.AlertConfig, color.BusyState, color.QueueProperty, (double)color.UndoConfig);
		}
	}
}
