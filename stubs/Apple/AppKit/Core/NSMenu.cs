// Stand-in for Apple's AppKit framework (the host; draws nothing): menus, menu items and the
// status bar. Menus hold their items; performing an item raises its Activated event.
using System;
using System.Collections.Generic;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
	public class NSMenuDelegate : NSObject
	{
		public virtual void MenuWillOpen (NSMenu menu) { }

		public virtual void NeedsUpdate (NSMenu menu) { }

		public virtual void MenuWillHighlightItem (NSMenu menu, NSMenuItem item) { }
	}

	public class NSMenu : NSObject
	{
		readonly List<NSMenuItem> items = new List<NSMenuItem> ();

		public NSMenu () { }

		public NSMenu (IntPtr handle) : base (handle) { }

		public virtual string Title { get; set; } = string.Empty;

		public virtual bool AutoEnablesItems { get; set; } = true;

		public virtual NSMenuDelegate Delegate { get; set; }

		public virtual NSMenuItem [] ItemArray () => items.ToArray ();

		public virtual void AddItem (NSMenuItem newItem) => InsertItem (newItem, items.Count);

		public virtual void InsertItem (NSMenuItem newItem, nint index)
		{
			items.Insert ((int) index, newItem);
			newItem.Menu = this;
		}

		public virtual void RemoveItem (NSMenuItem item)
		{
			if (items.Remove (item))
				item.Menu = null;
		}

		public virtual void RemoveAllItems ()
		{
			foreach (var item in items)
				item.Menu = null;
			items.Clear ();
		}

		public virtual void CancelTrackingWithoutAnimation () { }

		// Does what choosing the item at index does: raises its Activated event.
		public virtual void PerformActionForItem (nint index) => items [(int) index].SendActivated ();

		// The menu is "opened" for its delegate; no one picks an item here.
		public static void PopUpContextMenu (NSMenu menu, NSEvent theEvent, NSView view)
		{
			menu.Delegate?.NeedsUpdate (menu);
			menu.Delegate?.MenuWillOpen (menu);
		}
	}

	public class NSMenuItem : NSObject
	{
		public NSMenuItem () { }

		public NSMenuItem (string title) { Title = title; }

		public NSMenuItem (string title, string charCode) { Title = title; }

		public NSMenuItem (string title, EventHandler handler)
		{
			Title = title;
			Activated += handler;
		}

		public NSMenuItem (string title, Selector selectorAction, string charCode)
		{
			Title = title;
			Action = selectorAction;
		}

		public NSMenuItem (IntPtr handle) : base (handle) { }

		public static NSMenuItem SeparatorItem => new NSMenuItem ();

		public event EventHandler Activated;

		internal void SendActivated ()
		{
			if (Enabled && !Hidden)
				Activated?.Invoke (this, EventArgs.Empty);
		}

		public virtual string Title { get; set; } = string.Empty;

		public virtual NSAttributedString AttributedTitle { get; set; }

		public virtual Selector Action { get; set; }

		public virtual bool Enabled { get; set; } = true;

		public virtual bool Hidden { get; set; }

		public virtual bool Highlighted { get; }

		public virtual NSCellStateValue State { get; set; }

		public virtual nint Tag { get; set; }

		public virtual NSView View { get; set; }

		public virtual NSMenu Menu { get; internal set; }

		public virtual NSMenu Submenu { get; set; }
	}

	public class NSStatusBar : NSObject
	{
		readonly List<NSStatusItem> items = new List<NSStatusItem> ();

		NSStatusBar () { }

		public static NSStatusBar SystemStatusBar { get; } = new NSStatusBar ();

		public NSStatusItem CreateStatusItem (NSStatusItemLength length)
		{
			var item = new NSStatusItem ();
			lock (items)
				items.Add (item);
			return item;
		}

		public void RemoveStatusItem (NSStatusItem item)
		{
			lock (items)
				items.Remove (item);
		}
	}

	public class NSStatusItem : NSObject
	{
		internal NSStatusItem () { }

		public virtual NSImage Image { get; set; }

		public virtual NSMenu Menu { get; set; }

		public virtual bool HighlightMode { get; set; }
	}
}
