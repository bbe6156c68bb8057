/*
 * Defines the maintenance dropdown used by the banner. Each property creates one menu item with a
 * localized title, and two separators split the items into groups. The ImageProvider numbers rise
 * from 8 to 29 in steps of 3, following the listing order. The banner subscribes to the items'
 * Clicked events and hides some of them for subscription licenses.
 */
using AppKit;
using Foundation;
using LocalizationResources;

namespace IxdaRex
{
	public sealed class DirectoryInvoker : DialogTree
	{
		public DirectoryInvoker()
		{
			// With auto-enabling off, AppKit does not validate items against the responder chain,
			// so their enabled state stays as set.
			Menu.AutoEnablesItems = false;
		}

		[ImageProvider(8)]
		public MemoryInvoker HideNotification { get; private set; } = new MemoryInvoker(Strings.MaintenanceMenuHideNotification);

		[ImageProvider(11)]
		public MemoryInvoker RemindInWeek { get; private set; } = new MemoryInvoker(Strings.MaintenanceMenuRemindInWeek);

		[ImageProvider(14)]
		public MemoryInvoker NeverRemind { get; private set; } = new MemoryInvoker(Strings.MaintenanceMenuNeverRemind);

		[ImageProvider(17)]
		public NSMenuItem Seperator1 { get; private set; } = NSMenuItem.SeparatorItem;

		[ImageProvider(20)]
		public MemoryInvoker VisitAccount { get; private set; } = new MemoryInvoker(Strings.MaintenanceMenuVisitAccount);

		[ImageProvider(23)]
		public MemoryInvoker RecheckStatus { get; private set; } = new MemoryInvoker(Strings.MaintenanceMenuRecheckStatus);

		[ImageProvider(26)]
		public NSMenuItem Seperator2 { get; private set; } = NSMenuItem.SeparatorItem;

		[ImageProvider(29)]
		public MemoryInvoker WhatIsMaintenance { get; private set; } = new MemoryInvoker(Strings.MaintenanceMenuWhatIsMaintenance);
	}
}
