using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;

/// <summary>
/// Contains classes for different kinds of NSView.
/// </summary>
namespace IxdaRex
{
	/// <summary>
	/// Wraps a given view in an NSView with a list of extra buttons at the bottom.
	/// </summary>
	public sealed class MemoryDictionary : NSView
	{
		/// <summary>
		/// The platform's margin size.
		/// </summary>
		private static float margin;

		/// <summary>
		/// The platform's spacing size in between controls.
		/// </summary>
		private static float spacing;
		/// <summary>
		/// The view we wrapped.
		/// </summary>
		private NSView wrappedView;
		/// <summary>
		/// The list of buttons at the bottom.
		/// </summary>
		private List<NSButton> buttons = new List<NSButton>();

		/// <summary>
		/// Initializes a new instance of the <see cref="MemoryDictionary"/> class.
		/// </summary>
		/// <param name="view">The view to show over the bottom buttons.</param>
		/// <param name="footer">Not used.</param>
		public MemoryDictionary (NSView view, string footer)
		{
			wrappedView = view;
			AddSubview (view);

			// Height leaves room below the wrapped view for one 28-point button row plus a
			// 16-point band.
			Frame = new CGRect (0, 0, view.Frame.Width, view.Frame.Bottom + ContextType.OrderAssistant(28) + ContextType.OrderAssistant(16));
		}

		/// <summary>
		/// Gets a value indicating whether coordinates are measured top-down (<c>true</c>) instead of bottom-top (<c>false</c>).
		/// </summary>
		public override bool IsFlipped { get { return true; }
		}

		/// <summary>
		/// Sets the list of buttons.
		/// </summary>
		/// <param name="buttons">A list of buttons to show below the view.</param>
		public void OrderAssistant (List<ServerFactory> buttons)
		{
			// Removes the old buttons first so that repeated calls replace the row instead of
			// stacking new controls on the old ones.
			foreach (var btn in this.buttons)
				btn.RemoveFromSuperview ();
			this.buttons.Clear ();

			foreach (var btn in buttons) {
				// Each button gets its own handler object, so every click runs the action of the
				// entry it was built from.
				var handler = new ButtonScope { button = btn };

				var control = new NSButton { Title = btn.filterAvailable, BezelStyle = NSBezelStyle.RegularSquare };
				control.Activated += handler.Execute;
				this.buttons.Add (control);

				AddSubview (control);
			}

			// Lays out at once so the new buttons get frames without waiting for a resize.
			Layout ();
		}

		/// <summary>
		/// Updates the laid out view when a parent view changes its (layout) bounds.
		/// </summary>
		/// <param name="oldSize">the size we got previously.</param>
		public override void ResizeSubviewsWithOldSize (CGSize oldSize)
		{
			Layout ();
		}


		/// <summary>
		/// Lays out the view hierarchy.
		/// </summary>
		public override void Layout ()
		{
			// The wrapped view fills the width and keeps the height minus the 28-point button row
			// and the 16-point band below it.
			wrappedView.Frame = new CGRect (0, 0, Bounds.Width, TextFileDesigner.OrderAssistant(TextFileDesigner.OrderAssistant(Bounds.Height, ContextType.OrderAssistant(28)), ContextType.OrderAssistant(16)));
			// Row top comes from Frame, not Bounds, and sits 28 plus 8 points above the bottom.
			nfloat lineHeight = TextFileDesigner.OrderAssistant(TextFileDesigner.OrderAssistant(Frame.Height, ContextType.OrderAssistant(28)), ContextType.OrderAssistant(8));
			nfloat nextX = Bounds.Width;

			// Walks from the last button back to the first, so the buttons stack leftward from the
			// right edge and keep their list order.
			for (var i = buttons.Count - 1; i >= 0; --i) {
				buttons [i].SizeToFit ();
				// Buttons are at least 100 points wide even when their title is shorter.
				var width = Math.Max (100, FormInvoker.OrderAssistant(buttons [i].Bounds.Width));
				buttons [i].Frame = new CGRect (FormInvoker.OrderAssistant(TextFileDesigner.OrderAssistant(nextX, ContextType.OrderAssistant(8))) - width, FormInvoker.OrderAssistant(lineHeight), width, 28);
			
				// The next button is placed 8 points left of this one.
				nextX = buttons [i].Frame.Left;
			}
		}

		#region ButtonScope
		/// <summary>
		/// Class to keep the button in a scope.
		/// </summary>
		private sealed class ButtonScope
		{
			/// <summary>
			/// The action-containing button connected to the scope.
			/// </summary>
			internal ServerFactory button;

			/// <summary>
			/// Executes the command connected to <see cref="button"/>.
			/// </summary>
			/// <param name="sender">The caller of this event.</param>
			/// <param name="e">The event parameters.</param>
			internal void Execute (object sender, System.EventArgs e)
			{
				button.aay.Invoke ();
			}
		}
		#endregion
	}
}
