/*
 * Converts between CGRect and ToolbarDesigner in both directions, narrowing each coordinate to
 * float when it goes into ToolbarDesigner.
 */
namespace IxdaRex
{
	using CoreGraphics;

	public static class ContextSite
	{

		public static ToolbarDesigner IncreaseConfig(this CGRect rect)
		{
			return new ToolbarDesigner((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);
		}

		public static CGRect RebuildControl(this ToolbarDesigner srect)
		{
			return new CGRect(srect.X, srect.Y, srect.Width, srect.Height);
		}
	}
}
