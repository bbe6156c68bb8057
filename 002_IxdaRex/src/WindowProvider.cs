using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	/// <summary>
	/// Toolbar initial view
	/// </summary>
	public sealed class WindowProvider : NSView
	{

		/// <summary>
		/// Gets or sets the control panel.
		/// </summary>
		/// <value>The control panel.</value>
		public DomainType ControlPanel { get; set; }

		/// <summary>
		/// Gets or sets the free ware banner.
		/// </summary>
		/// <value>The free ware banner.</value>
		public MenuLayout FreeWareBanner { get; set; }

		/// <summary>
		/// Gets a value indicating whether this <see cref="NSView"/> is flipped.
		/// </summary>
		public override bool IsFlipped {
			// Flipped coordinates put the origin at the top, so layout can stack the banner then
			// the panel downward.
			get {
				try
				{
					return true;
				}
				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}

				return default(bool);
			}			
		}
		
		/// <summary>
		/// Tells the <see cref="NSView" /> to layout its subviews.
		/// </summary>
		public override void Layout ()
		{
			try
			{
				var top = (nfloat)0;
				if (FreeWareBanner != null)
				{
					// Zero height lets the HTML render to its natural height at the current width.
					FreeWareBanner.LiteHtmlContainer.ContextSize = new CGSize (Bounds.Width, 0);
					var container_return_code =  FreeWareBanner.LiteHtmlContainer.Document.Render ((int)Bounds.Width);
					// The rendered banner height becomes the panel's top offset; for example a
					// 24-point banner puts the panel at 24 to 84.
					top = FreeWareBanner.LiteHtmlContainer.Document.Height ();
					FreeWareBanner.Frame = new CGRect (0, 0, Bounds.Width, top);
				}
				
				ControlPanel.Frame = new CGRect (0, top, Bounds.Width, 60);
				// The view's own height is resized to end at the panel bottom, so it grows or
				// shrinks with the banner.
				var frame = Frame;
				frame.Height = ControlPanel.Frame.Bottom;
				Frame = frame;
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
