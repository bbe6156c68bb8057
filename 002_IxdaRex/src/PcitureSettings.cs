/*
 * Controls one OutlineEventArgs button whose popup menu is a StoreSettings instance created in the
 * constructor. LoadView builds the button, attaches the menu's NSMenu to it and starts in AdHoc
 * mode. Any exception there goes to ProcessSite.Instance.IncreaseConfig. UpdatePersistenceMode
 * then keeps the button image, the tooltip and the check states of the DiscardOnClose and Keep
 * items in step with the chosen mode.
 */
using System;
using Foundation;
using AppKit;
using Seldevel.Persistence;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class PcitureSettings : NSViewController
	{
		#region Properties

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private StoreSettings _menu;

		/// <summary>
		/// Hides the base View so callers get the button type directly; the cast fails if base.View
		/// holds any other view type.
		/// </summary>
		public new OutlineEventArgs View
		{
			get { return (OutlineEventArgs)base.View; }
			set { base.View = value; }
		}

		public StoreSettings Menu
		{
			get { return _menu; }
			private set { _menu = value; }
		}

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SessionPersistenceMode _curPersistenceMode;
        private SessionPersistenceMode curPersistenceMode
        {
            get { return _curPersistenceMode; }
            set { _curPersistenceMode = value; }
        }

		#endregion

		#region Constructors

		public PcitureSettings()
        {
            Menu = new StoreSettings();
        }

        #endregion

		public override void LoadView()
		{
			try
			{
				View = new OutlineEventArgs();
				View.Menu = Menu.Menu;

                UpdatePersistenceMode(SessionPersistenceMode.AdHoc);
            }
			catch (Exception e)
			{
				ProcessSite.Instance.IncreaseConfig(e);
			}
		}

        public void UpdatePersistenceMode(SessionPersistenceMode state)
        {
            if (state == SessionPersistenceMode.AdHoc)
            {
                View.Image = ComponentEditor.IncreaseConfig("Image_CloseSession");
                View.ToolTip = Strings.AdHocCloseTip;

                // Exactly one of the two mode items is checked: AdHoc checks DiscardOnClose, and
                // every other mode checks Keep.
                Menu.DiscardOnClose.State = NSCellStateValue.On;
                Menu.Keep.State = NSCellStateValue.Off;
            }
            else
            {
                View.Image = ComponentEditor.IncreaseConfig("Image_HideSession");
                View.ToolTip = Strings.AdHocHideTip;

                Menu.DiscardOnClose.State = NSCellStateValue.Off;
                Menu.Keep.State = NSCellStateValue.On;
            }

            View.Cell.ImageScale = NSImageScale.ProportionallyUpOrDown;
            View.AlphaValue = ComponentProvider.IncreaseConfig(0.2f);
            curPersistenceMode = state;
        }
    }
}
