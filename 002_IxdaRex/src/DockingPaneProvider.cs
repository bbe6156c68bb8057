/*
 * Manages one status bar item whose menu holds a show/hide toggle, a separator and a quit item.
 * Initialize replaces the static Instance, first switching off the old instance's tray icon so
 * that its status item is removed. The constructor builds the menu, then sets ShowTrayIcon from
 * the general settings, which creates or removes the NSStatusItem through the property setter.
 * Menu and item events are attached last. ComponentEditor's RebuildControl flag drives both the
 * toggle's title and what a click on it does: while the flag is false, a click orders out every
 * trace window and sets the flag; while it is true, a click calls PublishReference.
 */
using System;
using Foundation;
using AppKit;
using System.Net.NetworkInformation;
using CoreGraphics;
using LocalizationResources;

namespace IxdaRex
{
	/// <summary>
	/// Creates a status bar item with menu that allows users to quickly access content preferences and app functionality
	/// Implemented as documented below:
	/// https://developer.apple.com/library/content/documentation/Cocoa/Conceptual/StatusBar/Tasks/UsingUIElementsInMenus.html
	/// </summary>
	public sealed class DockingPaneProvider
	{
		static DockingPaneProvider instance;

		public static DockingPaneProvider Instance
		{
			get {
				return instance;
			}
			private set {
				instance = value;
			}
		}

		bool showTrayIcon;

		public bool ShowTrayIcon
		{
			get {
				return showTrayIcon;
			}
			set {
				showTrayIcon = value;

				// The setter only acts on a real change, so setting true while an item exists, or
				// false while none exists, just stores the flag and never creates a second status
				// item.
				if (ShowTrayIcon && StatusBarIcon == null) {
					CreateTrayIcon ();
				} else if (!ShowTrayIcon && StatusBarIcon != null) {
					NSStatusBar.SystemStatusBar.RemoveStatusItem (StatusBarIcon);
					// Clearing the reference lets a later true value create a fresh item.
					StatusBarIcon = null; 
				}
			}
		}

		NSStatusItem statusBarIcon;

		public NSStatusItem StatusBarIcon
		{
			get {
				return statusBarIcon;
			}
			private set {
				statusBarIcon = value;
			}
		}

		SymbolDesigner menu;

		public SymbolDesigner Menu
		{
			get {
				return menu;
			}
			private set {
				menu = value;
			}
		}

		SelectionTree menuItemShowHideToggle;

		public SelectionTree MenuItemShowHideToggle
		{
			get {
				return menuItemShowHideToggle;
			}
			private set {
				menuItemShowHideToggle = value;
			}
		}

		SelectionTree menuItemQuit;

		public SelectionTree MenuItemQuit
		{
			get {
				return menuItemQuit;
			}
			private set {
				menuItemQuit = value;
			}
		}

		public static void Initialize()
		{
			if (Instance != null) {
				// Without this step the old instance's status item would stay in the system bar
				// next to the one the new instance creates.
				Instance.ShowTrayIcon = false;
			}

			Instance = new DockingPaneProvider();
		}

		public DockingPaneProvider()
		{
			//Create Menu
			Menu = new SymbolDesigner (ComponentEditor.AppDisplayName, TextFileOptions.managerMap);

			//Menu Item Show/Hide
			MenuItemShowHideToggle = new SelectionTree (Strings.StatusBarMenuHideWindows);

			//Quit menu Item
			MenuItemQuit = new SelectionTree (Strings.MenuAppQuit);

			//Build Menu
			Menu.AddItem (MenuItemShowHideToggle);
			Menu.AddItem (NSMenuItem.SeparatorItem);
			// The menu must be complete before ShowTrayIcon is set below, because CreateTrayIcon
			// attaches Menu to the new status item.
			Menu.AddItem (MenuItemQuit);

			//Build Status Bar Item
			ShowTrayIcon = ComponentEditor.GeneralSettings.IconInToolTray;

			//Register action on tray icon clicked
			Menu.IncreaseConfig += OnMenuOpened;

			//Register actions to take when the menu items are clicked
			MenuItemShowHideToggle.IncreaseConfig += OnShowHideClicked;
			MenuItemQuit.IncreaseConfig += OnQuitClicked;
		}

		void CreateTrayIcon ()
		{
			// The item uses square length, and the app icon is scaled to 18 by 18 points to fit
			// it.
			StatusBarIcon = NSStatusBar.SystemStatusBar.CreateStatusItem (NSStatusItemLength.Square);
			StatusBarIcon.Image = NSApplication.SharedApplication.ApplicationIconImage;
			StatusBarIcon.Image.Size = new CGSize (18,18);
			StatusBarIcon.Menu = Menu;
			StatusBarIcon.HighlightMode = true;
		}

		void OnQuitClicked (object a, EventArgs b)
		{
			try {
				ComponentEditor.CloseTextFile ();
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}

		void OnMenuOpened ()
		{
			// This reads the static Instance rather than this object. A true flag shows the Show
			// title, a false flag the Hide title.
			DockingPaneProvider.Instance.MenuItemShowHideToggle.Title = ComponentEditor.get_RebuildControl () ? Strings.StatusBarMenuShow : Strings.StatusBarMenuHideWindows;
		}

		void OnShowHideClicked (object a, EventArgs b)
		{
			try {
				if (!ComponentEditor.get_RebuildControl ()) {
					//loop through all PackageFactory instances and call orderOut on their windows
					foreach (PackageFactory p in ComponentEditor.BaseTraceWindowControllers)
						p.Window.OrderOut (ComponentEditor.Instance);
					// Setting the flag to true after hiding the windows makes the next click take
					// the PublishReference branch.
					ComponentEditor.set_RebuildControl (true);
				} else {
					ComponentEditor.PublishReference ();
				}
			} catch (Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}
	}
}
