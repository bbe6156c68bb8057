/*
 * A view holding one push-on/push-off button that starts Off with the state-0 localized title. On
 * each layout pass the button spans the view's full width.
 */
using System;
using AppKit;
using CoreGraphics;
using CoreText;
using Foundation;
using IxdaRex.Mac;

namespace IxdaRex
{
	public sealed partial class OptionsLayout : NSView
	{
		public NSButton Button;

		public OptionsLayout ()
		{
			Button = new NSButton ();
			Button.BezelStyle = NSBezelStyle.TexturedRounded;
			Button.SetButtonType (NSButtonType.PushOnPushOff);
			Button.Title = NSBundle.MainBundle.LocalizedString ("OptionsLayoutBtnState0", null, null);
			Button.Bordered = true;
			Button.State = NSCellStateValue.Off;
			// This 100 by 25 frame holds only until the first Layout call replaces it.
			Button.Frame = new CGRect (0, 0, 100, 25);
			AddSubview (Button);

		}

		public override void Layout ()
		{
			try {

				// Width comes straight from the view's own frame; origin and height go through
				// WindowLayout.IncreaseConfig.
				Button.Frame = new CGRect (WindowLayout.IncreaseConfig (0), WindowLayout.IncreaseConfig (0), Frame.Width, WindowLayout.IncreaseConfig (25));
				Button.Hidden = false;

				base.Layout ();
			}
			catch (Exception ex){
			
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
