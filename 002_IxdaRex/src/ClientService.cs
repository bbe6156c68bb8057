/*
 * A view controller for a two-segment CommandEditor button. Segment 0 shows one image and, when
 * clicked, raises ToggleClicked through this controller. Segment 1 shows another image and carries
 * the drop-down menu held by MenuItemInvoker.
 */
using System;
using CoreGraphics;
using Foundation;
using AppKit;

namespace IxdaRex
{
    public sealed class ClientService : NSViewController
    {
        public ClientService ()
        {
			// The menu is built in the constructor so that it already exists when LoadView
			// attaches it to segment 1.
			this.Menu = new MenuItemInvoker ();
        }

		public CommandEditor ButtonView {
			get {
				return (CommandEditor)this.View;
			}
			set {
				this.View = value;
			}
		}

		public MenuItemInvoker Menu { get; private set; }

		public event Action ToggleClicked;

        public override void LoadView ()
        {
			try {
				this.ButtonView = new CommandEditor ();
				this.ButtonView.ToggleClicked += ButtonView_ToggleClicked;
				this.ButtonView.SegmentCount = 2;
				this.ButtonView.SegmentStyle = NSSegmentStyle.TexturedSquare;
				this.ButtonView.SetImage (ComponentEditor.IncreaseConfig(BuilderResolver.IncreaseConfig(3784)), 0);
				this.ButtonView.SetImage (ComponentEditor.IncreaseConfig(BuilderResolver.IncreaseConfig(3823)), 1);
				// The menu is attached only to segment 1, so segment 0 stays a plain click target.
				this.ButtonView.SetMenu (this.Menu.Menu, 1);
			} catch(Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
        }

        void ButtonView_ToggleClicked ()
        {
			ToggleClicked();
		}
	}
}
