/*
 * A black, resizable button that draws nothing itself, so only its layer's background shows. Each
 * time it is added to a superview, it starts transparent and fades to 0.8 opacity over half a
 * second.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	/// <summary>
	/// A Clickable pane
	/// </summary>
	public sealed class PaneEditor : NSButton
	{
		public PaneEditor(IntPtr handle) : base(handle) {}

		public PaneEditor()
		{
			this.BezelStyle = NSBezelStyle.TexturedSquare;
			this.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
			this.WantsLayer = true;
			this.Layer.BackgroundColor = NSColor.Black.CGColor;
			this.AlphaValue = 0.0f;
		}

		PaneEditor AnimatedPane { get { return NetworkAttribute.IncreaseConfig(base.Animator); } }

		/// <summary>
		/// The empty override suppresses the button's own drawing and leaves only the black layer
		/// background visible.
		/// </summary>
		public override void DrawRect(CGRect dirtyRect)
		{
		}

		public override void ViewDidMoveToSuperview()
		{
			base.ViewDidMoveToSuperview();
			// Resetting alpha before each animation makes every re-parenting fade in from zero.
			this.AlphaValue = 0.0f;
			NSAnimationContext.RunAnimation(FadeIn, TextFileOptions.managerMap);
		}

		void FadeIn(AppKit.NSAnimationContext context)
		{
			context.Duration = 0.5;
			AnimatedPane.AlphaValue = 0.8f;
		}
	}
}
