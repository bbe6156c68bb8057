/*
 * A flipped AppKit view with no drawing of its own: each DrawRect hands the view to the callback
 * given at construction. Any exception from that callback goes to
 * ProcessSite.Instance.IncreaseConfig.
 */
using System;

using AppKit;
using CoreGraphics;

namespace IxdaRex
{
	/// <summary>
	/// View to draw canvas.
	/// </summary>
	public sealed class AssemblyEditor
		: NSView
	{
		Action <NSView> drawAction;

		public AssemblyEditor (Action <NSView> drawGraph)
			: base ()
		{
			drawAction = drawGraph;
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

		public override void DrawRect (CGRect dirtyRect)
		{
			try {
				drawAction (this);
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}
	}
}
