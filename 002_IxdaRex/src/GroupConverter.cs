/*
 * Extension helpers that position, size, enable or disable, and set the tooltip of any StreamList
 * through its NativeControl. The overload is chosen by parameter types.
 */
using CoreGraphics;

namespace IxdaRex
{
	public static class GroupConverter
	{
		public static void IncreaseConfig(this StreamList control, double x, double y)
		{
			control.NativeControl.SetFrameOrigin(new CGPoint(x, y));
		}

		public static void IncreaseConfig(this StreamList control, double width)
		{
			// Only the width changes. The current height is passed through
			// AspectType.IncreaseConfig before it is reused.
			control.NativeControl.SetFrameSize(new CGSize(width, AspectType.IncreaseConfig(control.NativeControl.Frame.Height)));
		}

		public static void RebuildControl(this StreamList control, double height)
		{
			control.NativeControl.SetFrameSize(new CGSize(AspectType.IncreaseConfig(control.NativeControl.Frame.Width), height));
		}

		public static void RebuildControl(this StreamList control, double width, double height)
		{
			control.NativeControl.SetFrameSize(new CGSize(width, height));
		}

		public static void IncreaseConfig(this StreamList control, bool enabled)
		{
			control.NativeControl.Enabled = enabled;
		}

		public static void IncreaseConfig(this StreamList control, string toolTip)
		{
			// Null sets the tooltip to empty text.
			control.NativeControl.ToolTip = toolTip ?? string.Empty;
		}
	}
}
