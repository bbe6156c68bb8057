using System.Diagnostics;
using AppKit;

namespace IxdaRex
{
	/// <summary>
	/// The right-click menu for a trace row. It holds the name and IP items, each with a copy
	/// submenu, plus a time graph toggle. The MenuItemStack numbers on the properties give each
	/// item's position.
	/// </summary>
	public sealed class SymbolEventArgs : AssistantService
	{
		/// <summary>
		/// Accesses the last trace table row opened with in this view.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		BitmapInfo lastRowOpenedWith;

		/// <summary>
		/// The name menu item on the right-click menu.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree preferredName = new SelectionTree ();

		/// <summary>
		/// The name menu item's submenu
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SymbolDesigner clipboardCopyNameMenu = new SymbolDesigner (null, TextFileOptions.managerMap);

		/// <summary>
		/// The name copy menu item.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree clipboardCopyName = new SelectionTree (LocalizationResources.Strings.TraceGraphRowMenuClipboardCopyName);

		/// <summary>
		/// The IP menu item on the right-click menu.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree ip = new SelectionTree ();

		/// <summary>
		/// The IP menu item's submenu.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SymbolDesigner clipboardCopyIPMenu = new SymbolDesigner (null, TextFileOptions.managerMap);

		/// <summary>
		/// The IP copy menu item.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree clipboardCopyIP = new SelectionTree (LocalizationResources.Strings.TraceGraphRowMenuClipboardCopyIP);

		/// <summary>
		/// A separator.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		NSMenuItem separator2 = NSMenuItem.SeparatorItem;

		/// <summary>
		/// Another separator.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		NSMenuItem separator3 = NSMenuItem.SeparatorItem;

		/// <summary>
		/// The show timegraph menu item.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree showTimegraph = new SelectionTree (LocalizationResources.Strings.TraceGraphRowMenuShowTimeGraph);

		/// <summary>
		/// Initializes a new instance of <see cref="SymbolEventArgs"/>.
		/// </summary>
		public SymbolEventArgs ()
		{
			// The submenus are attached in the constructor because field initializers cannot refer
			// to other instance fields.
			ClipboardCopyNameMenu.AddItem (ClipboardCopyName);
			PreferredName.Submenu = ClipboardCopyNameMenu;

			ClipboardCopyIPMenu.AddItem (ClipboardCopyIP);
			IP.Submenu = ClipboardCopyIPMenu;
		}

		/// <summary>
		/// Accesses PreferredName.
		/// </summary>
		[MenuItemStack (9)]
		public SelectionTree PreferredName {
			get {
				return preferredName;
			}
			private set {
				preferredName = value;
			}
		}

		/// <summary>
		/// Accesses ClipboardCopyNameMenu.
		/// </summary>
		public SymbolDesigner ClipboardCopyNameMenu {
			get {
				return clipboardCopyNameMenu;
			}
			private set {
				clipboardCopyNameMenu = value;
			}
		}

		/// <summary>
		/// Accesses ClipboardCopyName.
		/// </summary>
		public SelectionTree ClipboardCopyName {
			get {
				return clipboardCopyName;
			}
			private set {
				clipboardCopyName = value;
			}
		}

		/// <summary>
		/// Accesses IP.
		/// </summary>
		[MenuItemStack (15)]
		public SelectionTree IP {
			get {
				return ip;
			}
			private set {
				ip = value;
			}
		}

		/// <summary>
		/// Accesses ClipboardCopyIPMenu.
		/// </summary>
		public SymbolDesigner ClipboardCopyIPMenu {
			get {
				return clipboardCopyIPMenu;
			}
			private set {
				clipboardCopyIPMenu = value;
			}
		}

		/// <summary>
		/// Accesses ClipboardCopyIP.
		/// </summary>
		public SelectionTree ClipboardCopyIP {
			get {
				return clipboardCopyIP;
			}
			private set {
				clipboardCopyIP = value;
			}
		}

		/// <summary>
		/// Accesses Seperator2.
		/// </summary>
		[MenuItemStack (21)]
		public NSMenuItem Seperator2 {
			get {
				return separator2;
			}
			private set {
				separator2 = value;
			}
		}

		/// <summary>
		/// Accesses Seperator3.
		/// </summary>
		[MenuItemStack (24)]
		public NSMenuItem Seperator3 {
			get {
				return separator3;
			}
			private set {
				separator3 = value;
			}
		}

		/// <summary>
		/// Accesses ShowTimegraph.
		/// </summary>
		[MenuItemStack (27)]
		public SelectionTree ShowTimegraph {
			get {
				return showTimegraph;
			}
			private set {
				showTimegraph = value;
			}
		}

		/// <summary>
		/// Accesses LastRowOpenedWith
		/// </summary>
		public BitmapInfo LastRowOpenedWith {
			get {
				return lastRowOpenedWith;
			}
			private set {
				lastRowOpenedWith = value;
			}
		}

		/// <summary>
		/// Updates the menu for the given row's status.
		/// </summary>
		public void IncreaseConfig (BitmapInfo row, bool showIsActivated, bool isTimeGraphActive)
		{
			// This must be called before the menu is shown for a row. It records the row, so the
			// copy actions can read it later from LastRowOpenedWith.
			ShowTimegraph.Title = showIsActivated ? LocalizationResources.Strings.TraceGraphRowMenuHideTimeGraph : LocalizationResources.Strings.TraceGraphRowMenuShowTimeGraph;
			LastRowOpenedWith = row;
			// Reads row.Backing without a null check, so the row must already have been rebuilt
			// with data.
			PreferredName.Title = row.Backing.Host.PreferredName;
			IP.Title = row.Backing.IPString;
			// The time graph item is hidden unless a time graph is active; showIsActivated only
			// switches its title between Show and Hide.
			ShowTimegraph.Hidden = !isTimeGraphActive;
		}
	}
}
