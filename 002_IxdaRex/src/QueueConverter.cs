/*
 * Flipped container holding one PageProvider, which it resizes to fill its bounds on every layout
 * and subview resize.
 */
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class QueueConverter : NSView {
		private PageProvider content;

		public QueueConverter(PageProvider view) {
			content = view;
			AddSubview (view);
		}

		public override bool IsFlipped {
			get {
				return true;
			}
		}

		public override void Layout() {
			content.Frame = Bounds;
		}

		public override void ResizeSubviewsWithOldSize(CGSize oldSize) {
			Layout ();
		}
	}
}
