/*
 * Extension that builds a Color from a ReferenceStack's red, green and blue components, casting
 * alpha to double.
 */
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
		public static Color IncreaseConfig(this ReferenceStack color)
		{
			return new Color(color.RedComponent, color.GreenComponent, color.BlueComponent, (double)color.AlphaComponent);
		}
	}
}
