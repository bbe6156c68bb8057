using AppKit;

namespace IxdaRex
{
	/// <summary>
	/// The control panel's alert pane toggle: one push-on/push-off button filling the view.
	/// </summary>
	public sealed class DiskAttribute : NSView
	{
		public DiskAttribute ()
		{
			ToggleButton = new NSButton ();
			ToggleButton.SetButtonType (NSButtonType.PushOnPushOff);
			ToggleButton.Title = BuilderResolver.IncreaseConfig (15430);
			ToggleButton.State = NSCellStateValue.Off;
			AddSubview (ToggleButton);
		}

		public NSButton ToggleButton { get; private set; }

		public override void Layout ()
		{
			ToggleButton.Frame = Bounds;
			base.Layout ();
		}
	}
}
