using AppKit;
using CoreGraphics;

namespace IxdaRex
{
	/// <summary>
	/// Base view for a menu bar item; subclasses report MinWidth and draw their content over the
	/// highlight fill drawn here.
	/// </summary>
	public abstract class CommandLoader : NSView
	{
		#region Private Fields

		protected static float imageWidth = 16;
		protected static float imageHeight = 15;

		protected NSMenu menu;
		protected NSMenuItem menuItem;
		NSColor textColor = NSColor.ControlText;
		NSColor textColorHighlighted = NSColor.SelectedMenuItemText;
		NSColor background = NSColor.Clear;
		NSColor backgroundHighlighted = NSColor.SelectedMenuItem;
		NSFont font;

		#endregion

		#region ctor

		public abstract float MinWidth { get; }

		public CommandLoader(NSMenu menu, NSMenuItem menuItem)
		{
			this.menu = menu;
			this.menuItem = menuItem;
			// Size 0 asks for the standard menu bar font size.
			Font = NSFont.MenuBarFontOfSize(0);
			// Height stays fixed at 20; OrderAssistant changes only the width.
			SetFrameSize(new CGSize (0, 20));
		}

		#endregion

		#region Properties

		protected NSColor TextColor {
			get { return textColor; }
			set { textColor = value; }
		}

		protected NSColor TextColorHighlighted {
			get { return textColorHighlighted; }
			set { textColorHighlighted = value; }
		}

		protected NSColor Background {
			get { return background; }
			set { background = value; }
		}

		protected NSColor BackgroundHighlighted {
			get { return backgroundHighlighted; }
			set { backgroundHighlighted = value; }
		}

		protected NSFont Font
		{
			get { return font; }
			set { font = value; }
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Resizes to the given width while keeping the height of 20.
		/// </summary>
		public virtual void OrderAssistant(float newWidth)
		{
			SetFrameSize (new CGSize (newWidth, 20));
		}

		public override void DrawRect (CGRect dirtyRect)
		{
		var context = NSGraphicsContext.CurrentContext.GraphicsPort;

			// The fill follows the menu item's highlight state and uses the system colors
			// directly, not the Background and BackgroundHighlighted properties.
			if (menuItem.Highlighted) {
				// Indicate this is selected.
				context.SetFillColor (NSColor.SelectedMenuItem.CGColor);
				context.FillRect( dirtyRect );
			} else {
				context.SetFillColor (NSColor.Clear.CGColor);
				context.FillRect (dirtyRect);
			}
		}
		#endregion

	}
}
