/*
 * Shows a JPEG screenshot over all but the bottom 12 points and puts a checkbox in that 12-point
 * strip. Because the view is flipped, y = Height - 12 is the bottom. The checkbox starts from the
 * saved SupportTicketSendImage setting.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class MenuList: NSView
	{
		public NSButton SendScreenshotCheckbox { get; private set; }

		public MenuList(CGRect frame, byte[] screenshotJpeg) : base(frame)
		{
			var imageView = new NSImageView (new CGRect (0, 0, frame.Width, frame.Height - 12f));
			var image = new NSImage (NSData.FromArray (screenshotJpeg));
			imageView.Image = image;
			AddSubview (imageView);

			SendScreenshotCheckbox = new NSButton (new CGRect(12f, frame.Height - 12f, frame.Width, 12f));
			SendScreenshotCheckbox.SetButtonType (NSButtonType.Switch);
			SendScreenshotCheckbox.State = ComponentEditor.PlatformSettings.SupportTicketSendImage? NSCellStateValue.On : NSCellStateValue.Off;
			SendScreenshotCheckbox.Title = Strings.SupportTicketDialogScreenshotNote;
			AddSubview (SendScreenshotCheckbox);
		}

		public override bool IsFlipped {
			get { return true; }
		}
	}
}
