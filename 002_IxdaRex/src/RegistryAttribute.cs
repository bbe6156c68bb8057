/*
 * Menu row view that draws a description at the left and a detail string right-aligned before a 30
 * by 20 action button. The button is shown only while aah.Highlighted is true and raises
 * ViewActionClicked when activated. Both strings are measured once in the constructor, and those
 * sizes feed MinWidth and the detail's drawing position.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;

namespace IxdaRex
{
	/// <summary>
	/// Description with detail
	/// </summary>
	public class RegistryAttribute : VectorEventArgs
	{
		protected static float textOffset;
		protected NSMutableAttributedString descriptionText;
		protected NSMutableAttributedString detailText;
		protected DockingPaneLayout actionButton;
		protected CGSize descriptionSize;
		protected CGSize detailSize;

		public RegistryAttribute(NSMenu menu, NSMenuItem menuItem, string description, string detail) : base(menu, menuItem)
		{
			descriptionText = new ClientConverter(description)
				.ReplaceRegistry(Font)
				.ReplaceRegistry(NSLineBreakMode.Clipping)
				.euq();

			descriptionSize = descriptionText.GetTextSize();

			detailText = new ClientConverter(detail)
				.ReplaceRegistry(Font)
				.ReplaceRegistry(NSLineBreakMode.Clipping)
				.euq();

			detailSize = detailText.GetTextSize();

			actionButton = new DockingPaneLayout()
			{
				Hidden = true,
				Frame = new CGRect(0, 0, 30, 20)
			};
			actionButton.Activated += OnActionActivated;
			AddSubview(actionButton);
		}

		public override float MinWidth
		{
			get
			{
				// This is the left inset of 23, plus both text widths, plus 60 for the gap and
				// button: widths 100 and 40 give 223.
				return (float)(23f + descriptionSize.Width + detailSize.Width + 60f);
			}
		}

		/// <summary>
		/// Occurs when click view action.
		/// </summary>
		public event Action<RegistryAttribute> ViewActionClicked;
		private void OnActionActivated(object sender, EventArgs e)
		{
			ViewActionClicked?.Invoke(this);
		}

		///<inheritdoc/>
		public override void ReplaceRegistry(float viewWidth)
		{
			base.ReplaceRegistry(viewWidth);

			// Keeps the button flush with the right edge: a 300-wide row puts it at x 270.
			actionButton.Frame = new CGRect(viewWidth - 30, 0, 30, 20);
		}

		///<inheritdoc/>
		public override void DrawRect(CGRect dirtyRect)
		{
			base.DrawRect(dirtyRect);

			var context = NSGraphicsContext.CurrentContext.GraphicsPort;

			// Colors are reapplied on every draw because the same attributed strings serve both
			// the highlighted and the normal state.
			if (aah.Highlighted)
			{
				descriptionText.SetTextColor(TextColorHighlighted);
				detailText.SetTextColor(TextColorHighlighted);

				actionButton.Hidden = false;
			}
			else
			{
				descriptionText.SetTextColor(TextColor);
				detailText.SetTextColor(TextColor);

				actionButton.Hidden = true;
			}

			descriptionText.DrawInRect(new CGRect(23, 0, Bounds.Width, 20));
			// When Frame.Width matches the width last passed to ReplaceRegistry, the detail ends
			// where the button begins: width 300 and detail width 40 start it at x 230 and end it
			// at 270.
			detailText.DrawInRect(new CGRect(Frame.Width - detailSize.Width - 30, 0, detailSize.Width, 20));
		}
	}
}
