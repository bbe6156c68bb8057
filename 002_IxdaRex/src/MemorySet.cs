using System;
using System.Linq;
using AppKit;

namespace IxdaRex
{
	/// <summary>
	/// MenuDelegate encapsulates all the events and notifications from an NSMenu for ease of being able to provide some
	/// actions to occur when a menu happens to be opened or closed as well as when a new item has been focused.
	/// </summary>
	public sealed class MemorySet : NSMenuDelegate
	{
		/// <summary>
		/// Represents an event that occurs when the MenuDelegate (menuDidHighlightItem:) is invoked with a menu item,
		/// where item is the newly highlighted item of the menu.
		/// </summary>
		public event Action<NSMenuItem> MenuHiglighted;

		/// <summary>
		/// Represents an event that occurs when the MenuDelegate (menuWillOpen:) is invoked with menu, which is the
		/// menu that is about to be opened.
		/// </summary>
		public event Action MenuOpening;

		/// <summary>
		/// This callback runs after the MenuOpening subscribers every time the menu opens. It may
		/// be null.
		/// </summary>
		Action optionalOpening;

		public MemorySet(Action optionalOpening = null)
		{
			this.optionalOpening = optionalOpening;
		}

		/// <summary>
		/// Subscribers and the constructor callback both fire on every open. Neither is required.
		/// </summary>
		public override void MenuWillOpen(NSMenu menu)
		{
			if (MenuOpening != null)
				MenuOpening();
			if (optionalOpening != null)
				optionalOpening();
		}

		public override void NeedsUpdate(NSMenu menu)
		{
		}

		/// <summary>
		/// The highlight notification is raised with the item as given. An item of null, when the
		/// highlight leaves all items, is passed through unchanged.
		/// </summary>
		public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
		{
			if (MenuHiglighted != null)
				MenuHiglighted(item);
		}
	}
}
