using System;
using AppKit;
using Foundation;
using LocalizationResources;

namespace IxdaRex
{
	/// <summary>
	/// A table data source and delegate that hands every call to the callbacks it was given. Each
	/// call catches and reports its exceptions, so a failing callback never reaches AppKit.
	/// </summary>
	public sealed class PathConverter : NSTableViewSource
	{
		/// <summary>
		/// A function that returns the cell view for the requested row, column and View
		/// </summary>
		public delegate NSView StoreToken (NSTableView tableView, NSTableColumn tableColumn, nint row);

		/// <summary>
		/// A function that returns the total row count.
		/// </summary>
		public delegate nint StreamManager (NSTableView tableView);

		/// <summary>
		/// A function that returns the row for the given table view.
		/// </summary>
		public delegate NSTableRowView TextFileSite (NSTableView tableView, nint row);

		/// <summary>
		/// A function that returns the row height for the given table view.
		/// </summary>
		public delegate nfloat AssemblyContext (NSTableView tableView, nint row);

		/// <summary>
		/// A function that Called when the sort descriptors changed
		/// </summary>
		public delegate void ComponentDictionary (NSTableView tableView, NSSortDescriptor[] oldDescriptors);

		/// <summary>
		/// A function that should select the row and returns true if so.
		/// </summary>
		public delegate bool MenuItemDesigner (NSTableView tableView, nint row);

		StoreToken getView;
		StreamManager getRowCount;
		AssemblyContext getRowHeight;
		MenuItemDesigner shouldSelectRow;
		TextFileSite getRowView;
		ComponentDictionary sortDescriptorsChanged;
		Action selectionDidChange;
		Action selectionIsChanging;

		public PathConverter (StoreToken getView, StreamManager getRowCount, AssemblyContext getRowHeight, MenuItemDesigner shouldSelectRow, TextFileSite getRowView, ComponentDictionary sortDescriptorsChanged, Action selectionDidChange, Action selectionIsChanging)
		{
			this.getView = getView;
			this.getRowCount = getRowCount;
			this.getRowHeight = getRowHeight;
			this.shouldSelectRow = shouldSelectRow;
			this.selectionDidChange = selectionDidChange;
			this.selectionIsChanging = selectionIsChanging;
			this.getRowView = getRowView;
			// No null check is made, so every callback must be supplied. A null callback throws
			// when it is called, and the catch block turns that into a reported error.
			this.sortDescriptorsChanged = sortDescriptorsChanged;
		}

		/// <summary>
		/// Handles the sort descriptor changed event triggered by clicking on the a table view column.
		/// </summary>
		/// <remarks>This observer will toggle between ascending and descending sorts when the column is single or double clicked.</remarks>
		/// <param name="tableView">Table view.</param>
		/// <param name="oldDescriptors">Old descriptors.</param>
		public override void SortDescriptorsChanged (NSTableView tableView, NSSortDescriptor[] oldDescriptors)
		{
			try {
				sortDescriptorsChanged (tableView, oldDescriptors);
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}
		}

		/// <summary>
		/// Gets the row count.
		/// </summary>
		public override nint GetRowCount (NSTableView tableView)
		{
			try {
				return getRowCount(tableView);
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}

			// If the callback fails, the table shows zero rows instead of crashing.
			return default(nint);
		}

		/// <summary>
		/// Gets the view for the table view.
		/// </summary>
		/// <returns>The view for item.</returns>
		/// <param name="tableView">Table view to place the view in.</param>
		/// <param name="tableColumn">Table column.</param>
		/// <param name="row">Row.</param>
		public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			try {
				return getView(tableView, tableColumn, row);
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}

			// If the callback fails, the cell is left without a view.
			return default(NSView);
		}

		/// <summary>
		/// Gets the row for tableView.
		/// </summary>
		/// <returns>The row view.</returns>
		/// <param name="tableView">Table view to return the view back to.</param>
		/// <param name="row">Row.</param>
		/// <remarks><see cref="GetRowView"/> is used when calculating the row height via <see cref="GetRowHeight"/></remarks>
		public override NSTableRowView GetRowView (NSTableView tableView, nint row)
		{
			try {
				return getRowView(tableView, row);
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}

			return default(NSTableRowView);
		}

		/// <summary>
		/// Gets the height of the row.
		/// </summary>
		/// <returns>The row height.</returns>
		/// <param name="tableView">Table view.</param>
		/// <param name="row">Row.</param>
		public override nfloat GetRowHeight (NSTableView tableView, nint row)
		{
			try {
				return getRowHeight(tableView, row);
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}

			// If the callback fails, the height falls back to zero.
			return default(nfloat);
		}

		/// <summary>
		/// Selects the row
		/// </summary>
		/// <returns>if set to <c>true</c> [should select row].</returns>
		/// <param name="tableView">Table view.</param>
		/// <param name="row">Row.</param>
		public override bool ShouldSelectRow (NSTableView tableView, nint row)
		{
			try {
				return shouldSelectRow (tableView, row);
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}

			// If the callback fails, the row is refused selection.
			return default(bool);
		}

		/// <summary>
		/// Selects the did change.
		/// </summary>
		/// <param name="notification">Notification.</param>
		/// <remarks>The notification will be NSTableView.SelectionDidChangeNotification</remarks>
		public override void SelectionDidChange (NSNotification notification)
		{
			try {
				selectionDidChange ();
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}
		}

		/// <summary>
		/// Selections the is changing.
		/// </summary>
		/// <param name="notification">Notification.</param>
		/// <remarks>The notification will be NSTableView.SelectionIsChangingNotification</remarks>
		public override void SelectionIsChanging (NSNotification notification)
		{
			try {
				selectionIsChanging ();
			} catch (Exception e) {
				ProcessSite.Instance.IncreaseConfig (e);
			}
		}
	}
}
