/*
 * NSMenu with auto-enabling off. Its IconSet delegate relays opening and highlighting to this
 * menu's own events. On opening, IncreaseConfig subscribers run first, then the constructor's
 * openAction.
 */
using System;

using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class SymbolDesigner : NSMenu
	{
		public SymbolDesigner(string title = null, Action openAction = null)
		{
			AutoEnablesItems = false;
			// Passing null here leaves openAction to run from this menu's handler, after
			// IncreaseConfig.
			MenuDelegate = new IconSet(null);
			MenuDelegate.MenuOpening += () =>
			{
				if (IncreaseConfig != null)
				{
					IncreaseConfig();
				}

				if (openAction != null)
				{
					openAction();
				}
			};
			MenuDelegate.ItemHighlighted += item =>
			{
				if (ItemHighlighted != null)
				{
					ItemHighlighted(item);
				}
			};

			if (title != null)
			{
				Title = title;
			}

		}

		public event Action<NSMenuItem> ItemHighlighted;

		public event Action IncreaseConfig;

		public IconSet MenuDelegate
		{
			// Throws InvalidCastException if base.Delegate was set to something other than an
			// IconSet.
			get { return (IconSet) base.Delegate; }
			set { base.Delegate = value; }
		}
	}
}
