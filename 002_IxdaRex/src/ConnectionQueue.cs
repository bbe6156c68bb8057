/*
 * Defines the maintenance drop-down as eight items: six SelectionTree entries with localized
 * titles and two separators. Each item is exposed through a property tagged MenuItemStack. The tag
 * numbers run from 8 to 29 in steps of 3, in declaration order. CommandStream subscribes to the
 * entries' events and attaches Menu to its split button.
 */
using IxdaRex;
using Seldevel.Licensing;
using AppKit;
using Foundation;
using CoreGraphics;
using LocalizationResources;
using ObjCRuntime;
using ScreenResources;

namespace IxdaRex
{
	public sealed class ConnectionQueue : AssistantService
	{
		SelectionTree hideNotification = new SelectionTree(Strings.MaintenanceMenuHideNotification);
		SelectionTree remindInWeek = new SelectionTree(Strings.MaintenanceMenuRemindInWeek);
		SelectionTree neverRemind = new SelectionTree(Strings.MaintenanceMenuNeverRemind);
		/// <summary>
		/// NSMenuItem.SeparatorItem returns a new separator on each access, so the two separator
		/// fields hold distinct items.
		/// </summary>
		NSMenuItem seperator1 = NSMenuItem.SeparatorItem;
		SelectionTree visitAccount = new SelectionTree(Strings.MaintenanceMenuVisitAccount);
		SelectionTree recheckStatus = new SelectionTree(Strings.MaintenanceMenuRecheckStatus);
		NSMenuItem seperator2 = NSMenuItem.SeparatorItem;
		SelectionTree whatIsMaintenance = new SelectionTree(Strings.MaintenanceMenuWhatIsMaintenance);

		public ConnectionQueue()
		{
			// With automatic enabling off, AppKit leaves each item enabled whether or not a target
			// responds to its action.
			Menu.AutoEnablesItems = false;
		}

		/// <summary>
		/// The setters are private, so callers can only subscribe to these items, not replace them.
		/// </summary>
		[MenuItemStack(8)]
		public SelectionTree HideNotification {
			get { return hideNotification; }
			private set { hideNotification = value; }
		}

		[MenuItemStack(11)]
		public SelectionTree RemindInWeek {
			get { return remindInWeek; }
			private set { remindInWeek = value; }
		}

		[MenuItemStack(14)]
		public SelectionTree NeverRemind {
			get { return neverRemind; }
			private set { neverRemind = value; }
		}

		[MenuItemStack(17)]
		public NSMenuItem Seperator1 {
			get { return seperator1; }
			private set { seperator1 = value; }
		}

		[MenuItemStack(20)]
		public SelectionTree VisitAccount {
			get { return visitAccount; }
			private set { visitAccount = value; }
		}

		[MenuItemStack(23)]
		public SelectionTree RecheckStatus {
			get { return recheckStatus; }
			private set { recheckStatus = value; }
		}

		[MenuItemStack(26)]
		public NSMenuItem Seperator2 {
			get { return seperator2; }
			private set { seperator2 = value; }
		}

		[MenuItemStack(29)]
		public SelectionTree WhatIsMaintenance {
			get { return whatIsMaintenance; }
			private set { whatIsMaintenance = value; }
		}
	}
}
