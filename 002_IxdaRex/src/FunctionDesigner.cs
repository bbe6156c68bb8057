/*
 * Shows a captured screenshot above a checkbox that decides whether the image goes with a support
 * ticket. The checkbox's y uses the same expression as the image view's height, built from the
 * frame height and a value from 12f. Because IsFlipped returns true, y is measured from the top,
 * so the checkbox starts exactly where the image ends. OptionsLoader reads
 * SendScreenshotCheckbox.State on submit and writes it back to PlatformSettings.
 */
using System.Diagnostics;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex {
	public sealed class FunctionDesigner : NSView {
		[System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
		private NSButton sendScreenshotCheckbox;

		public FunctionDesigner(CGRect frame, byte[] screenshot) : base(frame) {
			var imageView = new NSImageView(new CGRect(WindowLayout.IncreaseConfig(0), WindowLayout.IncreaseConfig(0), frame.Width, DialogEditor.IncreaseConfig(frame.Height, ComponentProvider.IncreaseConfig(12f)))){Image = new NSImage(NSData.FromArray(screenshot))};
			AddSubview(imageView);
			SendScreenshotCheckbox = new NSButton(new CGRect(ComponentProvider.IncreaseConfig(12f), DialogEditor.IncreaseConfig(frame.Height, ComponentProvider.IncreaseConfig(12f)), frame.Width, ComponentProvider.IncreaseConfig(12f)));
			SendScreenshotCheckbox.SetButtonType(NSButtonType.Switch);
			// Starts from the choice saved in PlatformSettings, so the user's last decision
			// carries over to the next ticket.
			SendScreenshotCheckbox.State = ComponentEditor.PlatformSettings.SupportTicketSendImage ? NSCellStateValue.On : NSCellStateValue.Off;
			SendScreenshotCheckbox.Title = LocalizationResources.Strings.SupportTicketDialogScreenshotNote;
			AddSubview(SendScreenshotCheckbox);
		}

		public override bool IsFlipped {
			get {
				var flipped = default(bool);

				try {
					flipped = true;
				}
				catch (System.Exception exception) {
					ProcessSite.Instance.IncreaseConfig(exception);
				}
				return flipped;
			}
		}

		public NSButton SendScreenshotCheckbox
		{
			[DebuggerStepThrough]
			get { return sendScreenshotCheckbox; }
			private set { sendScreenshotCheckbox = value; }
		}
	}
}
