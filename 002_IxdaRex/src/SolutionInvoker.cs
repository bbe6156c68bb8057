/*
 * Converts a ReferenceStack color to an NSColor through the CGColor that
 * VectorStack.IncreaseConfig returns.
 */
namespace IxdaRex
{
	using AppKit;

	public static class SolutionInvoker
	{
		public static NSColor IncreaseConfig(this ReferenceStack color)
		{
			return NSColor.FromCGColor(VectorStack.IncreaseConfig(color));
		}
	}
}
