/*
 * Menu delegate that relays menu-opening and item-highlight callbacks to its events and an
 * optional action. It catches every exception and hands it to ProcessSite.Instance instead of
 * letting it reach AppKit.
 */
using System;

using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class IconSet : NSMenuDelegate
	{
		Action openAction;

		public IconSet(Action openAction = null)
		{
			this.openAction = openAction;
		}

		public event Action<NSMenuItem> ItemHighlighted;

		public event Action MenuOpening;
		
		public override void MenuWillOpen(NSMenu menu)
		{

			try
			{
				if (MenuOpening != null)
				{
					MenuOpening();
				}

				// Runs after the MenuOpening subscribers, and is skipped if one of them throws.
				if (openAction != null)
				{
					openAction();
				}
			}

			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		/// <summary>
		/// Performs no work; only the guard is present.
		/// </summary>
		public override void NeedsUpdate(NSMenu menu)
		{

			try
			{}

			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}

		public override void MenuWillHighlightItem(NSMenu menu, NSMenuItem item)
		{

			try
			{
				if (ItemHighlighted != null)
				{
					ItemHighlighted(item);
				}
			}

			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
