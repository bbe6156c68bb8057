using System;
using CoreGraphics;
using AppKit;
using Foundation;

namespace IxdaRex
{
	/// <summary>
	/// AppKit view that calls back to draw its content.
	/// </summary>
	public sealed class PageProvider : NSView {
		/// <summary>
		/// Runs on every redraw, with this view passed in; it must not be null.
		/// </summary>
		private Action<NSView> drawCallback;

		public PageProvider(Action<NSView> callback) {
			drawCallback = callback;
		}

		/// <summary>
		/// Flipped, so the callback draws with the origin at the top left.
		/// </summary>
		public override bool IsFlipped {
			get {
				return true;
			}
		}

		public override void DrawRect(CGRect dirtyRect) {
			drawCallback (this);
		}
	}
}
