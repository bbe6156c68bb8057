// Stand-in for Apple's AppKit framework (host; draws nothing): a view member that AppKit-side
// callers need, kept here by the Foundation part (see stubs/Apple/README.md).
using CoreGraphics;

namespace AppKit
{
	public partial class NSView
	{
		// Whether the area is due to be drawn.
		public virtual bool NeedsToDraw (CGRect rect) => NeedsDisplay;
	}
}
