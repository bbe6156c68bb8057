/*
 * View that stacks an optional bold title above caller-supplied content and places a row of
 * buttons from the right edge in a bottom band. The constructor positions the title, moves the
 * content below it, and derives its own height from the content's bottom, ButtonHeight and Margin.
 * AddButton appends a button and requests layout, and Layout gives the buttons their frames.
 * Exceptions in the flipped-coordinate getter, in resizing and in layout go to
 * ProcessSite.Instance.IncreaseConfig.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class ToolboxDesigner : NSView
	{
		/// <summary>
		/// Static, so every instance uses the same button height and margin in its size and
		/// position calculations.
		/// </summary>
		private static nfloat ButtonHeight = ComponentProvider.IncreaseConfig(25f);
		private static nfloat Margin = ComponentProvider.IncreaseConfig(10f);

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		NSTextView titleView;

		private List<NSButton> buttons = new List<NSButton>();

		public ToolboxDesigner(NSView content, string title) : base()
		{
			if (!string.IsNullOrEmpty(title))
			{
				this.TitleView = new NSTextView();
				this.TitleView.BackgroundColor = NSColor.Clear;
				this.TitleView.Value = title;
				this.TitleView.Editable = false;
				// Bold runs from 0 for Value.Length, so it covers the whole title.
				this.TitleView.TextStorage.ApplyFontTraits(NSFontTraitMask.Bold, new NSRange(Database.IncreaseConfig(0), Database.IncreaseConfig(this.TitleView.Value.Length)));

				this.TitleView.Frame = new CGRect(WindowLayout.IncreaseConfig(10), WindowLayout.IncreaseConfig(10), content.Frame.Width, WindowLayout.IncreaseConfig(22));

				// CGRect is a struct, so the frame is copied, changed and assigned back.
				var contentFrame = content.Frame;
				// Because IsFlipped is true and y grows downward, taking Y from the title's Bottom
				// puts the content directly under the title.
				contentFrame.Y = this.TitleView.Frame.Bottom;
				content.Frame = contentFrame;

				this.AddSubview(this.TitleView);
			}

			this.AddSubview(content);

			// The origin is zero, and the height comes from content.Frame.Bottom, ButtonHeight and
			// Margin through LineFactory.IncreaseConfig.
			this.Frame = new CGRect(WindowLayout.IncreaseConfig(0), WindowLayout.IncreaseConfig(0), content.Frame.Width, LineFactory.IncreaseConfig(LineFactory.IncreaseConfig(content.Frame.Bottom, ButtonHeight), Margin));
		}

		public override bool IsFlipped
		{
			get
			{
				var result = false;

				try
				{
					result = true;
				}

				catch (Exception ex)
				{
					ProcessSite.Instance.IncreaseConfig(ex);
				}

				return result;
			}
		}

		public NSTextView TitleView
		{
			get
			{
				return this.titleView;
			}

			private set
			{
				this.titleView = value;
			}
		}

		/// <summary>
		/// Adds a button to the right end of the bottom row; Layout places it.
		/// </summary>
		public void AddButton(string title, Action activated)
		{
			var button = new NSButton { Title = title };
			button.Activated += (sender, e) => activated();
			this.buttons.Add(button);
			this.AddSubview(button);
			// Requests a layout pass, in which the new button receives its frame.
			this.NeedsLayout = true;
		}

		/// <summary>
		/// Each resize reruns Layout, so the buttons follow the view's new size.
		/// </summary>
		public override void ResizeSubviewsWithOldSize(CoreGraphics.CGSize oldSize)
		{
			try
			{
				this.Layout();
			}

			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		public override void Layout()
		{
			try
			{
				// The top of the button row is derived from the view height, ButtonHeight and
				// Margin through DialogEditor.IncreaseConfig.
				var top = DialogEditor.IncreaseConfig(DialogEditor.IncreaseConfig(this.Frame.Height, ButtonHeight), Margin);
				var right = this.Bounds.Width;

				// Goes from the last button back to the first. Each button is sized to its title
				// and placed left of the previous one's left edge, so the first one added ends up
				// leftmost.
				for (var i = this.buttons.Count - 1; i >= 0; i--)
				{
					this.buttons[i].SizeToFit();

					var width = this.buttons[i].Bounds.Width;

					this.buttons[i].Frame = new CGRect(DialogEditor.IncreaseConfig(DialogEditor.IncreaseConfig(right, Margin), width), top, width, ButtonHeight);
					right = this.buttons[i].Frame.Left;
				}
			}

			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	} /* ToolboxDesigner */
} /* IxdaRex */
