/*
 * Builds the status-bar icon and its menu, and keeps the most recent handler in the static
 * Instance. CreateInstance turns off the old handler's icon before replacing it. The constructor
 * fills the menu with a show/hide toggle, a separator and Quit. It then applies the saved tray
 * setting, and the property setter creates or removes the status item. Each time the menu opens,
 * the toggle's title is refreshed from MainClass.WindowsHidden. The toggle either hides every
 * trace window or asks MainClass to show them all.
 */
using System;
using ObjCRuntime;
using AppKit;
using Foundation;
using IxdaRex;

namespace IxdaRex
{
	public sealed class StatusIconHandler
	{
		public static StatusIconHandler Instance { get; private set; }
		bool _showIconInTray = false;
		public bool ShowIconInTray
		{
			get
			{
				return _showIconInTray;
			}
			
			set
			{
				_showIconInTray = value;
				
				// Setting true creates an item only if none exists. Setting false removes it from
				// the system status bar and clears the reference, so repeated sets in either
				// direction are harmless.
				if (ShowIconInTray)
				{
					if (this.StatusBarIcon == null)
					{
						this.CreateIcon ();	
					}
				}
				
				else
				{
					if (this.StatusBarIcon != null)
					{
						NSStatusBar.SystemStatusBar.RemoveStatusItem (this.StatusBarIcon);
						this.StatusBarIcon = null;
					}
				}
				
			}
			
			
		}
		
		public NSStatusItem StatusBarIcon { get; private set; }
		public StatusBarMenu Menu { get; private set; }
		
		public StatusBarMenuItem MenuItemShowHideToggle {get; private set;}
		public StatusBarMenuItem MenuItemQuit {get; private set; }
		
		public StatusIconHandler ()
		{
			this.Menu = new StatusBarMenu (MainClass.AppDisplayName, null);
			this.MenuItemShowHideToggle = new StatusBarMenuItem (LocalizationResources.Strings.StatusBarMenuHideWindows);
			this.MenuItemQuit = new StatusBarMenuItem (LocalizationResources.Strings.MenuAppQuit);
			this.Menu.AddItem (this.MenuItemShowHideToggle);
			this.Menu.AddItem (NSMenuItem.SeparatorItem);
			this.Menu.AddItem (this.MenuItemQuit);
			// Runs the setter, so the status item exists after construction whenever the setting
			// is on.
			this.ShowIconInTray = MainClass.GeneralSettings.IconInToolTray;
			
			this.Menu.OnWillShow += this.HandlerMenuOnWillShow;
			
			this.MenuItemShowHideToggle.Activated += this.HandlerMenuItemShowHideToggleActivated;
			
			this.MenuItemQuit.Activated += this.HandlerMenuItemQuitAllActivated;
			
		}
		private void HandlerMenuOnWillShow ()
		{
			// The title reads "Show" while windows are hidden and "Hide Windows" otherwise, looked
			// up through the static Instance.
			StatusIconHandler.Instance.MenuItemShowHideToggle.Title = MainClass.WindowsHidden ? LocalizationResources.Strings.StatusBarMenuShow : LocalizationResources.Strings.StatusBarMenuHideWindows;
			
		}
		void CreateIcon ()
		{
			
			this.StatusBarIcon = NSStatusBar.SystemStatusBar.CreateStatusItem (NSStatusItemLength.Square);
			this.StatusBarIcon.Image = NSApplication.SharedApplication.ApplicationIconImage;
			// Scales the application icon to 18 by 18 for the square status item.
			this.StatusBarIcon.Image.Size = new CoreGraphics.CGSize (18, 18);
			
			this.StatusBarIcon.Menu = this.Menu;
			this.StatusBarIcon.HighlightMode = true;
		}
		void HandlerMenuItemQuitAllActivated (object sender, EventArgs e)
		{
			MainClass.BeginExit ();
		}
		void HandlerMenuItemShowHideToggleActivated (object sender, EventArgs e)
		{
			if (!MainClass.WindowsHidden)
			{
				// Orders out each trace window, then records the hidden state. Showing is left to
				// ShowAllWindows.
				foreach (var win in MainClass.BaseTraceWindowControllers)
				{
					win.Window.OrderOut (MainClass.Instance);
				}
				
				MainClass.WindowsHidden = true;
				
			}
			else
			{
				MainClass.ShowAllWindows ();
			}
			
		}
		
		public static void CreateInstance ()
		{
			
			// Removes the previous handler's status item so it is not left in the status bar
			// beside the new one.
			if (StatusIconHandler.Instance != null)
			{
				StatusIconHandler.Instance.ShowIconInTray = false;
			}
			
			StatusIconHandler.Instance = new StatusIconHandler ();
		}
	}
}
