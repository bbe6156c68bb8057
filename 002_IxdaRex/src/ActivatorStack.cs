/*
 * Implements a button that swaps its title color and cell background while the pointer is over it.
 * A tracking area that covers the bounds delivers enter and exit events. MouseEntered and
 * MouseExited set IsMouseOver and recolor the title and the cell directly, while the
 * AttributedTitle setter colors any newly assigned title according to the current hover state. The
 * tracking area is rebuilt whenever AppKit asks for updated tracking areas, so it keeps matching
 * the bounds. Errors while reading or writing the title go to ProcessSite.Instance.IncreaseConfig
 * instead of propagating.
 */
using System;
using System.Diagnostics;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public class ActivatorStack : NSButton
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		NSColor hoverBackgroundColor = NSColor.SelectedMenuItem;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		NSColor hoverForegroundColor = NSColor.White;

		NSColor foregroundColor = NSColor.Black;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		NSCursor cursor;

		NSColor backgroundColor = NSColor.Clear;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool isMouseOver;

		NSTrackingArea trackingArea;

		/// <summary>
		/// Starts with an empty frame, so the first tracking area is empty until
		/// UpdateTrackingAreas replaces it.
		/// </summary>
		public ActivatorStack() : this(CGRect.Empty){}

		public ActivatorStack(CGRect frame) : base(frame)
		{
			trackingArea = CreateTrackingArea ();
			AddTrackingArea(trackingArea);
			// The cell gets the non-hover background from the start, because the hover swap only
			// happens on mouse events.
			Cell.BackgroundColor = BackgroundColor;
		}

		public NSCursor Cursor
		{
			get { return cursor; }
			set
			{
				cursor = value;
			}
		}

		/// <summary>
		/// Gets or sets the color of the background when hovering over the button.
		/// </summary>
		/// <value>The color of the background.</value>
		public NSColor HoverBackgroundColor
		{
			get
			{
				return hoverBackgroundColor;
			}
			set
			{
				hoverBackgroundColor = value;
			}
		}

		public NSColor HoverForegroundColor
		{
			get
			{
				return hoverForegroundColor;
			}
			set
			{
				hoverForegroundColor = value;
			}
		}

		public NSColor ForegroundColor
		{
			get
			{
				return foregroundColor;
			}
			set 
			{
				foregroundColor = value;
				// Reassigning the title to itself runs the overridden setter, which recolors the
				// whole title with the new ForegroundColor.
				AttributedTitle = AttributedTitle;
				NeedsDisplay = true;
			}
		}

		public NSColor BackgroundColor
		{
			get { return backgroundColor; }
			set
			{
				backgroundColor = value;
				Cell.BackgroundColor = value;
				NeedsDisplay = true;
			}
		}

		public bool IsMouseOver
		{
			get { return isMouseOver; }
			private set { isMouseOver = value; }
		}

		NSTrackingArea CreateTrackingArea()
		{
			// ActiveAlways lets enter and exit events arrive even when the window is not key.
			const NSTrackingAreaOptions options = NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways;

			var trackingArea = new NSTrackingArea(Bounds, options, this, EmulatorFactory.managerMap);
			return trackingArea;
		}

		public override void UpdateTrackingAreas()
		{
			// The old area is removed before the new one is added, so this button keeps a single
			// registered area.
			RemoveTrackingArea(trackingArea);
			trackingArea = CreateTrackingArea ();
			AddTrackingArea(trackingArea);
		}

		public override void ResetCursorRects()
		{
			if (Cursor != null)
			{
				AddCursorRect (Bounds, Cursor);
			}
		}

		public override NSAttributedString AttributedTitle
		{
			get
			{
				NSAttributedString attributedTitle = default (NSAttributedString);
				try
				{
					attributedTitle = base.AttributedTitle;
				}
				catch (Exception exception)
				{
					ProcessSite.Instance.IncreaseConfig (exception);
				}
				// Stays null when the base getter throws.
				return attributedTitle;
			}
			set
			{
				try
				{
					var mutableTitle = new NSMutableAttributedString (value);
					mutableTitle.AddAttribute (NSStringAttributeKey.ForegroundColor, IsMouseOver ? HoverForegroundColor : ForegroundColor, new NSRange (0, mutableTitle.Length));
					base.AttributedTitle = mutableTitle;
					NeedsDisplay = true;
				}
				catch (Exception exception)
				{
					ProcessSite.Instance.IncreaseConfig (exception);
				}
			}
		}

		public override void MouseEntered(NSEvent theEvent)
		{
			IsMouseOver = true;
			// Uses base.AttributedTitle rather than the override, so the hover color has to be
			// applied here explicitly.
			var mutableTitle = new NSMutableAttributedString (base.AttributedTitle);
			mutableTitle.AddAttribute (NSStringAttributeKey.ForegroundColor, HoverForegroundColor, new NSRange (0, mutableTitle.Length));
			base.AttributedTitle = mutableTitle;

			Cell.BackgroundColor = HoverBackgroundColor;
			base.MouseEntered(theEvent);
		}

		public override void MouseExited(NSEvent theEvent)
		{
			IsMouseOver = false;
			var mutableTitle = new NSMutableAttributedString (base.AttributedTitle);
			mutableTitle.AddAttribute (NSStringAttributeKey.ForegroundColor, ForegroundColor, new NSRange (0, mutableTitle.Length));
			base.AttributedTitle = mutableTitle;

			Cell.BackgroundColor = BackgroundColor;
			base.MouseExited(theEvent);
		}
	}
}
