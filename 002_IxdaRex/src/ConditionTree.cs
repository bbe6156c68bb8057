/*
 * Builds a 330 by 155 titled window holding a read-only description and a row of buttons, and
 * reports the clicked button as a Task<int>. dup creates the window through PublishReference and
 * returns that task. A click completes the task with the button's index and closes the window.
 * EnableFunction cancels the task if no click came first.
 */
using System;
using System.Linq;
using CoreGraphics;
using AppKit;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace IxdaRex
{
	public sealed class ConditionTree : DiskScope
	{
		protected static DiskScope managerMap = null;
		protected override DiskScope CheckPlugin { get { return managerMap; } set { managerMap = value; } }

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private TaskCompletionSource<int> buttonClickedTask;

		AppKit.NSTextView descriptionView;

		ConditionTree (NSWindow icon, string header, string description, params string[] buttons) : base (icon)
		{
			buttonViews = new List<NSButton> ();

			ButtonClickedTask = new TaskCompletionSource<int> ();

			icon.Title = header ?? ComponentEditor.AppDisplayName;

			// Buttons are laid out right to left in array order, all at one height. The first ends
			// one gap short of the window width, and each later one ends one gap left of the
			// previous button's left edge.
			for (var buttonIndex = 0; buttonIndex < buttons.Length; buttonIndex++) {

				// A copy of the loop counter, so each click handler reports its own index.
				int index = buttonIndex;
				var button = new NSButton ();
				button.BezelStyle = NSBezelStyle.RegularSquare;
				button.Title = buttons [buttonIndex];
				button.SizeToFit ();

				var lastButton = buttonViews.LastOrDefault ();

				var origin = lastButton?.Frame.Location ?? new CGPoint (icon.Frame.Width, WindowLayout.IncreaseConfig (10));

				var frame = origin;
				frame.X -= button.Frame.Size.Width + WindowLayout.IncreaseConfig (8);

				button.SetFrameOrigin (frame);
				var buttonFrame = button.Frame;

				button.Activated += (a, b) =>
				{
					try {
						// A second completion makes SetResult throw. The catch reports it rather
						// than letting it escape the event.
						ButtonClickedTask.SetResult (index);
						CloseTextFile ();
					} catch (Exception ex) {
						ProcessSite.Instance.IncreaseConfig (ex);
					}
				};
				buttonViews.Add (button);

				var view = icon.ContentView;

				view.AddSubview (button);
			}

			var x = WindowLayout.IncreaseConfig (0);
			// First throws when no button titles were passed, so at least one button is required.
			var first = buttonViews.First();
			var y = first.Frame.Bottom;
			var width = icon.ContentView.Bounds.Width;
			var height = icon.ContentView.Bounds.Height - buttonViews.First ().Frame.Bottom;
			descriptionView = new NSTextView (new CGRect (x, y, width, height));
			descriptionView.Editable = false;
			descriptionView.TextContainerInset = new CGSize (20f, 20f);
			descriptionView.BackgroundColor = NSColor.Clear;
			descriptionView.AutoresizingMask = NSViewResizingMask.WidthSizable;
			descriptionView.Value = description;

			var content = icon.ContentView;
			content.AddSubview (descriptionView);
		}

		List<NSButton> buttonViews;

		public static ConditionTree PublishReference (string a, string b, params string[] c)
		{
			var icon = new NSWindow (new CGRect (0, 0, 330, 155), NSWindowStyle.Titled, NSBackingStore.Buffered, false);
			var sheet = new ConditionTree (icon, a, b, c);
			sheet.CopyResource ();

			return sheet;
		}

		public static Task<int> dup (string a, string b, params string[] c)
		{
			var sheet = PublishReference (a, b, c);
			return sheet.ButtonClickedTask.Task;
		}

		public TaskCompletionSource<int> ButtonClickedTask {
			get {
				return buttonClickedTask;
			}
			private set {
				buttonClickedTask = value;
			}
		}

		public override void EnableFunction ()
		{
			ButtonClickedTask.TrySetCanceled ();
		}
	}
}
