/*
 * Builds and updates a context menu for a table of host rows, and reads the current selection
 * through the _resetRows delegate. ExitOptions() must run first. It creates every menu item, wires
 * each item's handler, and subscribes ReplaceRegistry and JoinNode to the root menu's
 * ReplaceRegistry event so titles and enabled state follow the selection. Most handlers act on the
 * first selected row only. The timegraph item acts on every row its filter keeps and sends the
 * work to _queryDatabase.
 */
using System;
using System.Linq;
using AppKit;
using ServiceLocatorMinDevLib;
using ServiceLocatorMinDevLib.MacIntegration;
using ServiceLocatorMinDevLib.TimegraphModel;
using Seldevel.Controller;
using GroupToken = ServiceLocatorMinDevLib.BackgroundTasks.GroupToken;

namespace IxdaRex
{
	public abstract class DockingPaneStream
	{
		/// <summary>
		/// Invoked as a delegate each time the selection is needed, so every handler sees the
		/// selection at the moment it runs, not a cached copy.
		/// </summary>
		protected readonly ComponentEditor _resetRows;
		protected readonly StreamManager _queryDatabase;

		public DockingPaneStream(ComponentEditor resetRows, StreamManager queryDatabase)
		{
			_resetRows = resetRows;
			_queryDatabase = queryDatabase;
		}

		#region Menu Items

		public OutlineResolver RootMenu { get; protected set; }

		public NSMenuItem NameMenuItem { get; protected set; }
		public NSMenu NameMenuSubMenu { get; protected set; }
		public NSMenuItem CopyNameMenuItem { get; protected set; }
		public NSMenuItem EditNameMenuItem { get; protected set; }
		public NSMenuItem ReResolveNameMenuItem { get; protected set; }

		public NSMenuItem IPMenuItem { get; protected set; }
		public NSMenu IPMenuSubMenu { get; protected set; }
		public NSMenuItem CopyIPMenuItem { get; protected set; }

		public NSMenuItem ShowTimegraphMenuItem { get; protected set; }
		public NSMenuItem ShowOnSummaryMenuItem { get; protected set; }
		public DatabaseType ShowOnSummaryMenuSubMenu { get; protected set; }

		#endregion

		#region Helpers

		/// <summary>
		/// Null when nothing is selected, because FirstOrDefault returns the default for an empty
		/// sequence.
		/// </summary>
		public DriveService SelectedRow => _resetRows().FirstOrDefault();

		#endregion

		#region Menu Event Handlers

		/// <summary>
		/// All menu properties stay null until this runs. Item titles come from
		/// ContextTree.ReplaceRegistry by numeric id.
		/// </summary>
		public void ExitOptions()
		{
			RootMenu = new OutlineResolver(null, SymbolEventArgs.addressHandle);

			NameMenuItem = new NSMenuItem();
			NameMenuItem.Submenu = NameMenuSubMenu = new NSMenu();
			RootMenu.AddItem(NameMenuItem);
			CopyNameMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(10260));
			CopyNameMenuItem.Activated += BuildDomain;
			NameMenuSubMenu.AddItem(CopyNameMenuItem);
			EditNameMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(10279));
			EditNameMenuItem.Activated += HideBookmark;
			NameMenuSubMenu.AddItem(EditNameMenuItem);
			ReResolveNameMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(10304));
			ReResolveNameMenuItem.Activated += RebuildDatabase;
			NameMenuSubMenu.AddItem(ReResolveNameMenuItem);

			IPMenuItem = new NSMenuItem();
			IPMenuItem.Submenu = IPMenuSubMenu = new NSMenu();
			RootMenu.AddItem(IPMenuItem);
			CopyIPMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(10357));
			CopyIPMenuItem.Activated += OrderXmlFile;
			IPMenuSubMenu.AddItem(CopyIPMenuItem);

			RootMenu.AddItem(NSMenuItem.SeparatorItem);
			ShowTimegraphMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(10372));
			// Overload resolution binds the (object, EventArgs) ExitOptions here, not the static
			// row predicate of the same name.
			ShowTimegraphMenuItem.Activated += ExitOptions;
			RootMenu.AddItem(ShowTimegraphMenuItem);

			RootMenu.AddItem(NSMenuItem.SeparatorItem);
			ShowOnSummaryMenuItem = new NSMenuItem(ContextTree.ReplaceRegistry(10407));
			// The summary submenu receives the same selection delegate, so it reads the same rows
			// as this menu.
			ShowOnSummaryMenuItem.Submenu = ShowOnSummaryMenuSubMenu = new DatabaseType(_resetRows);
			RootMenu.AddItem(ShowOnSummaryMenuItem);

			// Both handlers run on the event in subscription order, so the Enabled value JoinNode
			// sets overrides the one ReplaceRegistry sets.
			RootMenu.ReplaceRegistry += ReplaceRegistry;
			RootMenu.ReplaceRegistry += JoinNode;
		}

		public virtual void ReplaceRegistry()
		{
			var tableName = SelectedRow;
			if (tableName != null)
			{
				NameMenuItem.Title = tableName.Backing.Host.PreferredName;
				IPMenuItem.Title = tableName.Backing.IPString;
				ShowTimegraphMenuItem.Enabled = true;
			}
			else
			{
				NameMenuItem.Title = string.Empty;
				IPMenuItem.Title = string.Empty;
				ShowTimegraphMenuItem.Enabled = false;
			}
		}

		public virtual void JoinNode()
		{
			// This method group resolves to the static predicate, which keeps only rows that have
			// a collector and a non-empty host.
			var selectedRows = _resetRows().Where(ExitOptions).ToList();

			if (selectedRows.Count == 0)
			{
				ShowTimegraphMenuItem.Enabled = false;
			}
			else
			{
				ShowTimegraphMenuItem.Enabled = true;

				// The first kept row alone picks the title. For example, if two rows are kept and
				// the first has a timegraph, the title is string 10481.
				var allShowTimegraph = selectedRows.FirstOrDefault()?.Backing?.HasTimegraph == true;

				if (allShowTimegraph)
				{
					if (selectedRows.Count == 1)
					{
						ShowTimegraphMenuItem.Title = ContextTree.ReplaceRegistry(10452);
					}
					else
					{
						ShowTimegraphMenuItem.Title = ContextTree.ReplaceRegistry(10481);
					}
				}
				else
				{
					if (selectedRows.Count == 1)
					{
						ShowTimegraphMenuItem.Title = ContextTree.ReplaceRegistry(10512);
					}
					else
					{
						ShowTimegraphMenuItem.Title = ContextTree.ReplaceRegistry(10541);
					}
				}
			}
		}

		/// <summary>
		/// Acts as a toggle driven by the first filtered row. If that row already has a timegraph,
		/// fcx is called for every row; otherwise JoinNode is called for every row. In a mixed
		/// selection, all rows follow the first.
		/// </summary>
		private void ExitOptions(object sender, EventArgs e)
		{
			// Uses a different filter from JoinNode. Where is lazy, so Any, FirstOrDefault and
			// foreach each re-enumerate the same selection result.
			var selectedRows = _resetRows().Where(OrderXmlFile);

			if (selectedRows.Any())
			{
				var showTimegraph = true;

				var firstRow = selectedRows.FirstOrDefault();
				if (firstRow?.Backing?.HasTimegraph == true)
				{
					showTimegraph = false;
				}

				foreach (var row in selectedRows)
				{
					if (showTimegraph)
					{
						_queryDatabase.JoinNode(row.Backing.Host, row.Backing.Collector.CollectorId);
					}
					else
					{
						_queryDatabase.fcx(row.Backing.Host.HostID, row.Backing.Collector.CollectorId);
					}
				}
			}
		}

		private void OrderXmlFile(object sender, EventArgs e)
		{
			var selectedRow = _resetRows().FirstOrDefault();
			if (selectedRow != null) DeviceSite.ReplaceRegistry(selectedRow.Backing.IPString);
		}

		private void BuildDomain(object sender, EventArgs e)
		{
			var selectedRow = _resetRows().FirstOrDefault();
			if (selectedRow != null) DeviceSite.ReplaceRegistry(selectedRow.Backing.Host.PreferredName);
		}

		private void RebuildDatabase(object sender, EventArgs e)
		{
			var selectedRow = _resetRows().FirstOrDefault();
			if (selectedRow?.Backing?.Collector != null)
				selectedRow.Backing.Collector.ReResolveDnsName(selectedRow.Backing.Host.HostID);
		}

		/// <summary>
		/// Declared async void, so the event source does not await the prompt and the rename
		/// happens after the handler has returned.
		/// </summary>
		private async void HideBookmark(object sender, EventArgs e)
		{
			var selectedRow = _resetRows().FirstOrDefault();
			if (selectedRow?.Backing?.Collector != null)
			{
				var dialog = await LineTree.ReplaceRegistry(
					ContextTree.ReplaceRegistry(96667), ContextTree.ReplaceRegistry(92636), ContextTree.ReplaceRegistry(3538), null,
					selectedRow?.Backing?.Host.PreferredName);
				// The host is renamed only when the prompt is accepted, using the entered text and
				// the host ID captured before the await.
				if (dialog.PromptAccepted) selectedRow.Backing.Collector.RenameHost(selectedRow.Backing.Host.HostID, dialog.TextValue);
			}
		}

		private static bool ExitOptions(DriveService row)
		{
			return row?.Backing?.Collector != null && !row.Backing.Host.IsEmpty();
		}

		private static bool OrderXmlFile(DriveService row)
		{
			// Compares by reference: a row is kept unless its collector is the very instance
			// Memory.addressHandle.
			return !ReferenceEquals(row?.Backing?.Collector, Memory.addressHandle);
		}

		#endregion
	}
}
