/*
 * A flipped container for one AssemblyEditor that keeps the editor's frame equal to its own bounds
 * on every layout pass and every resize.
 */
using System;

using AppKit;
using CoreGraphics;

namespace IxdaRex
{
	/// <summary>
	/// View that holds Canvas.
	/// </summary>
	public sealed class ToolbarContext
		: NSView
	{
		AssemblyEditor canvasView;

		public ToolbarContext (AssemblyEditor ctVw)
		{
			canvasView = ctVw;
			AddSubview (ctVw);
		}

		public override bool IsFlipped {
			get {
				bool result = default(bool);
				try {
					result = true;
				} catch (Exception ex) {
					ProcessSite.Instance.IncreaseConfig (ex);
				}
				return result;
			}
		}

		public override void Layout ()
		{
			try {
				canvasView.Frame = Bounds;
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		/// <summary>
		/// Goes through Layout so that a size change resizes the editor right away, and there is no
		/// second sizing rule to keep in step.
		/// </summary>
		public override void ResizeSubviewsWithOldSize (CGSize oldSize)
		{
			try {
				Layout ();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
