/*
 * A play-button drop-down menu with a reset item, a separator and a new-target item, ordered by
 * their MenuItemStack values.
 */
using Foundation;
using AppKit;

namespace IxdaRex
{
	public sealed class MenuItemInvoker : AssistantService
	{
		[MenuItemStack(8)]
		public SelectionTree ResetRestart {
			get;
			private set;
		} = new SelectionTree (LocalizationResources.Strings.PlayButtonMenuReset);

		[MenuItemStack(11)]
		public NSMenuItem Seperator1 {
			get;
			private set;
		} = NSMenuItem.SeparatorItem;

		[MenuItemStack(14)]
		public SelectionTree NewTarget {
			get;
			private set;
		} = new SelectionTree (LocalizationResources.Strings.PlayButtonMenuNewTarget);

		public MenuItemInvoker ()
		{
			// With auto-enabling turned off, AppKit keeps the Enabled values set below instead of
			// recomputing them through menu validation.
			this.Menu.AutoEnablesItems = false;

			ResetRestart.Enabled = false;
			NewTarget.Enabled = false;
		}
	}
}
