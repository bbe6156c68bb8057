/*
 * Shows one row control per entry in rowControls as a table, with an optional extra target-host
 * row after them, and sends the table's callbacks to the methods here through the PathConverter
 * built in the constructor. Columns come from column definitions and share a header context menu
 * that toggles visibility, resets to defaults and is reordered to match the columns by
 * SyncColumnMenu. Callers push data through UpdateRows, AddRow and Delete, which resize the row
 * list, rebuild controls and reload the table. Selection, double-click, sorting and row activation
 * go back out through custom events. Column layout can be saved to and restored from a
 * MethodStream.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using AppKit;

using CoreGraphics;

using Foundation;

using Seldevel.Model;
using Seldevel.ViewModel;

namespace IxdaRex
{
	public sealed class MethodCollection : NSTableView
	{
		public delegate bool ActionHelper(IHost Host);
		public delegate bool StreamLoader(IHost host);
		public StreamLoader IsTargetHost {get;set;}
		/// <summary>
		/// Called by UpdateRows only when the host count is nonzero, so it must be set by then; its
		/// result is compared by reference with the last row's host.
		/// </summary>
		public Func<IHost> GetTargetHost {get;set;}

		/// <summary>
		/// Lets Layout copy each column's live width back into its definition.
		/// </summary>
		Dictionary <NSTableColumn, DomainTable> columnDefinitionMap = new Dictionary <NSTableColumn, DomainTable> ();
		/// <summary>
		/// Holds each column's position in columnDefinitions at creation time. This value stays
		/// fixed when the user drags columns, so ClickOnCellView and ColumnIndexForTableColumn can
		/// turn a visual column into a definition index.
		/// </summary>
		Dictionary<NSTableColumn, Int32> columnIndexMap = new Dictionary<NSTableColumn, Int32>();

		public SymbolDesigner CustomizeColumnsMenu { get; private set; }
		/// <summary>
		/// Assigned in CreateColumns for every definition that TreeNodeTree.IncreaseConfig accepts,
		/// so with several such columns it holds the last one's header cell.
		/// </summary>
		public StoreFactory LatencyCellHeader { get; private set; }

		/// <summary>
		/// Index i here is table row i. The target-host row is not in this list; it sits at index
		/// Count when shown.
		/// </summary>
		List<BitmapInfo> rowControls = new List<BitmapInfo>();
		public List<BitmapInfo> Rows { get { return rowControls; } }

		/// <summary>
		/// Links a menu item to its column, so SyncColumnMenu can find and reorder it and the
		/// toggle handler can flip the right column.
		/// </summary>
		private sealed class ColumnMenuItem : NSMenuItem
		{
			public DomainTable ColumnDef {get;set;}
			public NSTableColumn TableColumn {get;set;}
		}

		public delegate void BuilderAttribute (ActionInfo row);
		BuilderAttribute clickOnState;
		public event BuilderAttribute ClickOnState
		{
			// Reads the current delegate, combines it with the new one, and publishes the result
			// only if the field still holds the value read; otherwise it retries with the newer
			// value, so concurrent subscribers are not lost. Every event below uses the same loop.
			add
			{
				BuilderAttribute handler, original;
				handler = this.clickOnState;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<BuilderAttribute>(ref this.clickOnState, (BuilderAttribute)System.Delegate.Combine(original, value), handler);
				}while(handler != original);
			}
			remove
			{
				BuilderAttribute handler, original;
				handler = this.clickOnState;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<BuilderAttribute>(ref this.clickOnState, (BuilderAttribute)System.Delegate.Remove(original, value), handler);
				}while(handler != original);
			}
		}

		public delegate void DatabaseScope (IEnumerable<ActionInfo> selectedRows);
		DatabaseScope clickOnStateChange;
		public event DatabaseScope ClickOnStateChange
		{
			add
			{
				DatabaseScope handler, original;
				handler = this.clickOnStateChange;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<DatabaseScope>(ref this.clickOnStateChange, (DatabaseScope)System.Delegate.Combine(original, value), handler);
				}while(handler != original);
			}
			remove
			{
				DatabaseScope handler, original;
				handler = this.clickOnStateChange;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<DatabaseScope>(ref this.clickOnStateChange, (DatabaseScope)System.Delegate.Remove(original, value), handler);
				}while(handler != original);
			}
		}

		Action<ActionInfo> reloadTitleBottom;
		public event Action<ActionInfo> ReloadTitleBottom
		{
			add
			{
				Action<ActionInfo> handler, original;
				handler = this.reloadTitleBottom;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<Action<ActionInfo>>(ref this.reloadTitleBottom, (Action<ActionInfo>)System.Delegate.Combine(original, value), handler);
				}while(handler != original);
			}
			remove
			{
				Action<ActionInfo> handler, original;
				handler = this.reloadTitleBottom;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<Action<ActionInfo>>(ref this.reloadTitleBottom, (Action<ActionInfo>)System.Delegate.Remove(original, value), handler);
				}while(handler != original);
			}
		}

		public delegate void DriveHelper (DomainTable colDef, Boolean ascending);
		DriveHelper clickOnColumnSortingChanged;
		public event DriveHelper ClickOnColumnSortingChanged
		{
			add
			{
				DriveHelper handler, original;
				handler = this.clickOnColumnSortingChanged;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<DriveHelper>(ref this.clickOnColumnSortingChanged, (DriveHelper)System.Delegate.Combine(original, value), handler);
				}while(handler != original);
			}
			remove
			{
				DriveHelper handler, original;
				handler = this.clickOnColumnSortingChanged;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<DriveHelper>(ref this.clickOnColumnSortingChanged, (DriveHelper)System.Delegate.Remove(original, value), handler);
				}while(handler != original);
			}
		}

		public delegate void FormDesigner ();
		FormDesigner dataChanged;
		public event FormDesigner DataChanged
		{
			add
			{
				FormDesigner handler, original;
				handler = this.dataChanged;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<FormDesigner>(ref this.dataChanged, (FormDesigner)System.Delegate.Combine(original, value), handler);
				}while(handler != original);
			}
			remove
			{
				FormDesigner handler, original;
				handler = this.dataChanged;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<FormDesigner>(ref this.dataChanged, (FormDesigner)System.Delegate.Remove(original, value), handler);
				}while(handler != original);
			}
		}

		Action<ActionInfo> rowDataConsumed;
		public event Action<ActionInfo> RowDataConsumed
		{
			add
			{
				Action<ActionInfo> handler, original;
				handler = this.rowDataConsumed;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<Action<ActionInfo>>(ref this.rowDataConsumed, (Action<ActionInfo>)System.Delegate.Combine(original, value), handler);
				}while(handler != original);
			}
			remove
			{
				Action<ActionInfo> handler, original;
				handler = this.rowDataConsumed;
				do
				{
					original = handler;
					handler = System.Threading.Interlocked.CompareExchange<Action<ActionInfo>>(ref this.rowDataConsumed, (Action<ActionInfo>)System.Delegate.Remove(original, value), handler);
				}while(handler != original);
			}
		}

		/// <summary>
		/// Subscribed to the pipeline's TimeGraphChanged in the constructor and marshalled to the
		/// main thread before rows are touched. Rows are matched by collector and host ID, and only
		/// those whose HasTimegraph differs are rebuilt, so a repeated notice with the same flag
		/// rebuilds nothing.
		/// </summary>
		private void ClickOnLatencyDataReady(AspectHelper dataReady)
		{
			this.InvokeOnMainThread(() =>
				{
					foreach(var row in rowControls)
					{
						if(row.Backing != null
							&& row.Backing.Collector.CollectorId == dataReady.CollectorID
							&& row.Backing.Host.HostID == dataReady.HostID
							&& row.Backing.HasTimegraph != dataReady.TimegraphAdded)
						{
							row.Backing.HasTimegraph = dataReady.TimegraphAdded;
							row.RebuildControl(row.Backing);
						}
					}
				});
		}

		/// <summary>
		/// MenuForRow returns this menu's root for every data row.
		/// </summary>
		public void UpdateRightClickSubmenu(BitmapTree newSubmenu)
		{
			rightClickSubmenu = newSubmenu;
		}

		readonly Seldevel.Settings.DisplaySettings displaySettings;

		private void ClickOnSortingChanged(NSTableView tableView,NSSortDescriptor[] oldDescriptors)
		{
			// Setting SortDescriptors below can raise this callback again; the flag stops that
			// re-entry and is cleared in finally.
			if(sortingInProgress) {return;}
			try{
				sortingInProgress = true;

				var sorted = SortDescriptors.FirstOrDefault();
				var colDef = columnDefinitions.IncreaseConfig(sorted == null ? MethodEditor.managerMap : sorted.Key);
				var asc = sorted.Ascending;
				// Clicks on one column cycle through three states. The first click is ascending
				// and records MethodEditor.managerMap. The second is descending and records the
				// column's name. The third is ascending with that name still recorded, so sorting
				// is cleared and MenuResolver.managerMap is reported ascending.
				if(sortedColumnName == colDef.Name && asc)
				{
					sortedColumnName = MethodEditor.managerMap;
					colDef = MenuResolver.managerMap;
					asc = true;
					SortDescriptors = Array.Empty<NSSortDescriptor>();
				}
				else
				{
					sortedColumnName = (asc ? MethodEditor.managerMap : colDef.Name);
					SortDescriptors = new [] {sorted};
				}

				if(clickOnColumnSortingChanged != null)
				{
					clickOnColumnSortingChanged(colDef, asc);
				}
			}finally{
				sortingInProgress = false;
			}
		}

		/// <summary>
		/// When the target-host row is shown, index Count, one past the last data row, maps to it.
		/// </summary>
		private BitmapInfo GetRowControl(NSTableView tableView, nint row)
		{
			if(showTargetHostRow)
			{
				if(((int)row) == rowControls.Count)
				{
					return targetHostRow;
				}
			}
			return rowControls[(int)row];
		}

		/// <summary>
		/// The table column is mapped to its definition index first, because the row control
		/// addresses cells by definition order, not by visual order.
		/// </summary>
		private NSView ClickOnCellView(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			var control = GetRowControl(tableView, row);
			var columnIndex = columnIndexMap[tableColumn];
			return control.IncreaseConfig(columnIndex);
		}

		public override void RowViewAdded(NSTableRowView rowView, nint row)
		{
			// Exceptions from the base call go to ProcessSite instead of escaping into AppKit.
			try{
				base.RowViewAdded(rowView, row);
			}catch(Exception E){
				ProcessSite.Instance.IncreaseConfig(E);
			}
		}

		string sortedColumnName;

		private void ClickOnRowDoubleClick(object sender, EventArgs e)
		{
			try
			{
				// ClickedRow is -1 for a click outside any row. The range check also excludes the
				// target-host row, and rows without a backing raise nothing.
				var row = (int)ClickedRow;
				if(0 <= row && row < rowControls.Count)
				{
					var control = rowControls[row];

					SelectRow((nint)row, false);

					if(control.Backing != null)
					{
						clickOnState(control.Backing);
					}
				}
			}
			catch(Exception E)
			{
				ProcessSite.Instance.IncreaseConfig(E);
			}
		}

		/// <summary>
		/// Gets the index of the column with the specified identifier.
		/// </summary>
		/// <returns>The column.</returns>
		/// <param name="column">Column.</param>
		public Int32 ColumnForIdentifier(NSTableColumn column)
		{
			// Returns the column's current visual position, which changes as columns are dragged.
			return (int) FindColumn(new NSString(column.Identifier));
		}

		void CreateColumns()
		{
			// Runs once from the constructor, after the reset item and separator are added, so
			// column items follow them in the menu.
			for(var loop=0; loop<columnDefinitions.Count; ++loop)
			{
				var colDef = columnDefinitions[loop];

				var tc = new NSTableColumn(colDef.Name);
				tc.HeaderCell.StringValue = colDef.Caption;
				tc.Width = colDef.CopyResource;
				tc.HeaderCell.Alignment = NSTextAlignment.Center;
				tc.HeaderToolTip = colDef.Hint;
				tc.Hidden = !colDef.Visible;

				// Only timerPosition tables get sort prototypes, so only their headers sort.
				if(rowType == MemoryCollection.timerPosition)
				{
					tc.SortDescriptorPrototype = new NSSortDescriptor(colDef.Name, true);
				}

				if(TreeNodeTree.IncreaseConfig(colDef) != null)
				{
					LatencyCellHeader = new StoreFactory();
					tc.HeaderCell = LatencyCellHeader;
				}

				var menuitem = new ColumnMenuItem () {Title = colDef.MenuCaption, ColumnDef = colDef, TableColumn = tc};

				CustomizeColumnsMenu.AddItem (menuitem);
				menuitem.State = tc.Hidden ? NSCellStateValue.Off : NSCellStateValue.On;
				// Each closure captures its own column and menu item, so toggling flips visibility
				// and the check mark together.
				menuitem.Activated += (sender, e) => {
					try
					{
						tc.Hidden = !tc.Hidden;
						menuitem.State = tc.Hidden ? NSCellStateValue.Off : NSCellStateValue.On;
					}
					catch(Exception E)
					{
						ProcessSite.Instance.IncreaseConfig(E);
					}
				};

				columnDefinitionMap.Add(tc, colDef);
				columnIndexMap.Add(tc, loop);
				AddColumn(tc);
			}
		}

		private void ResetColumns()
		{
			// Walks the defaults in order, restoring width (also into the live definition) and
			// visibility, and moves each column to its default index. Names with no matching
			// column are skipped.
			for(var loop=0; loop<defaultColumnDefinitions.Count; ++loop)
			{
				var columnInfo = defaultColumnDefinitions[loop];

				var colDef = columnDefinitions.IncreaseConfig(columnInfo.Name);

				var tc = TableColumns().FirstOrDefault(columnTableColumn => columnTableColumn.Identifier == columnInfo.Name);
				if(tc != null)
				{
					tc.Width = colDef.CopyResource = columnInfo.CopyResource;
					tc.Hidden = !columnInfo.Visible;

					MoveColumn((nint)ColumnForIdentifier(tc), (nint)loop);
				}
			}

			SyncColumnMenu();
			SizeLastColumnToFit();
		}

		IList<ColumnMenuItem> GetColumnMenuItems()
		{
			return CustomizeColumnsMenu.ItemArray().OfType<ColumnMenuItem>().ToList();
		}

		void SyncColumnMenu()
		{
			var columnMenuItems = GetColumnMenuItems();

			IList<ColumnMenuItem> menuitems = columnMenuItems;
			// Counts the items before the first column item; with the constructor's reset item and
			// separator this is 2.
			var leadingItems = 0;
			foreach(var mi in CustomizeColumnsMenu.ItemArray())
			{
				if(mi is ColumnMenuItem) {break;}

				++leadingItems;
			}

			// Moves each column's item to its visual index plus the leading count, so a column at
			// visual index 3 lands at menu position 5.
			foreach(var tc in TableColumns())
			{
				var mi = menuitems.FirstOrDefault(menuitem => menuitem.TableColumn == tc);
				if(mi != null)
				{
					mi.State = tc.Hidden ? NSCellStateValue.Off : NSCellStateValue.On;

					CustomizeColumnsMenu.RemoveItem (mi);
					CustomizeColumnsMenu.InsertItem (mi, (nint)(ColumnForIdentifier(tc) + leadingItems));
				}
			}
		}

		public MethodStream SaveUserLayout()
		{
			var columns = new List<ColumnDisplayState>();
			foreach(NSTableColumn tc in TableColumns())
			{
				// Width is truncated to int; Index is the current visual position.
				var cds = new ColumnDisplayState ()
				{
					ColDefName = tc.Identifier,
					Index = ColumnForIdentifier(tc),
					Width = (int) tc.Width,
					Hidden = tc.Hidden
				};
				columns.Add(cds);
			}

			return new MethodStream(columns);
		}

		public void RestoreUserLayout(MethodStream ml)
		{
			var tc = TableColumns();

			// Applying entries in ascending Index order fills slots from the left, so later moves
			// do not shift columns already placed. Names match case-insensitively, and entries
			// with no definition or column are skipped.
			foreach(var cp in ml.OrderBy(c=>c.Index))
			{
				var colDef = columnDefinitions.IncreaseConfig(cp.ColDefName);
				if(colDef != null)
				{
					var column = tc.FirstOrDefault(columnTableColumn => string.Equals(columnTableColumn.Identifier, cp.ColDefName, StringComparison.InvariantCultureIgnoreCase));
					if(column != null)
					{
						column.Hidden = cp.Hidden;
						column.Width = (nfloat)cp.Width;
						MoveColumn(FindColumn(new NSString(column.Identifier)), cp.Index);
					}
				}
			}

			SyncColumnMenu();
		}

		public void RefreshLatencyDisplay()
		{
			// A positive ScaleSampleTimesMS is shown as is; otherwise the last pitch is rounded,
			// so scale 0 and pitch 12.6 show "13".
			LatencyCellHeader.IncreaseConfig = ((displaySettings.ScaleSampleTimesMS > 0) ? displaySettings.ScaleSampleTimesMS : Math.Round(currentPitch)).ToString();
			foreach(var control in rowControls)
			{
				FunctionList.IncreaseConfig(control.LatencyGraphCell);
				FunctionList.IncreaseConfig(control.StatusCell);
			}
		}

		/// <summary>
		/// Each row's backing carries its selection, which the hop column sorts on.
		/// </summary>
		void UpdateSelectionState()
		{
			// Called on every selection change, and also passed to PathConverter.
			for(var loop=0; loop<rowControls.Count; ++loop)
			{
				var info = rowControls[loop].Backing;
				if(info != null)
				{
					info.IsSelected = IsRowSelected((nint)loop);
				}
			}
		}

		void OnSelectionChanged()
		{
			UpdateSelectionState ();

			// Selection state is copied to the backings even when nobody listens.
			if(clickOnStateChange == null)
			{
				return;
			}

			clickOnStateChange (GetSelectedInfos());
		}


		public Dictionary<BitmapInfo, bool> GetRowSelection()
		{
			// Covers every data row, including rows without a backing.
			var selection = new Dictionary<BitmapInfo, bool>();
			for(var loop=0; loop<rowControls.Count; ++loop)
			{
				selection[rowControls[loop]] = IsRowSelected((nint)loop);
			}
			return selection;
		}

		public ReadOnlyCollection<ActionInfo> GetSelectedInfos()
		{
			var selectedRows = new List<ActionInfo>();
			// Indexes rowControls directly; ShouldSelectRow keeps the target-host row at index
			// Count out of user selection.
			foreach(var row in SelectedRows)
			{
				var info = rowControls[(int)row].Backing;
				if(info != null)
				{
					selectedRows.Add(info);
				}
			}
			return selectedRows.AsReadOnly();
		}

		public ReadOnlyCollection<ActionInfo> GetSelectedHostInfos()
		{
			var selectedRows = new List<ActionInfo>();
			foreach(var row in SelectedRows)
			{
				var info = rowControls[(int)row].Backing;
				// Also drops rows whose host is empty.
				if(info != null && !info.Host.IsEmpty())
				{
					selectedRows.Add(info);
				}
			}
			return selectedRows.AsReadOnly();
		}

		public ReadOnlyCollection<BitmapInfo> GetSelectedControls()
		{
			var selectedRows = new List<BitmapInfo>();
			foreach(var row in SelectedRows)
			{
				var info = rowControls[(int)row];
				if(info.Backing != null)
				{
					selectedRows.Add(info);
				}
			}
			return selectedRows.AsReadOnly();
		}

		public ReadOnlyCollection<ActionInfo> GetAllInfos()
		{
			// Null backings are kept here, unlike in GetHostInfos.
			return rowControls.Select(n=>n.Backing).ToList().AsReadOnly();
		}

		public ReadOnlyCollection<ActionInfo> GetHostInfos()
		{
			return rowControls.Select(n=>n.Backing).Where(n=>n != null && !n.Host.IsEmpty()).ToList().AsReadOnly();
		}

		bool ShouldSelectRow(NSTableView tableView, nint row)
		{
			// Rejects the target-host row, which is the only index at or past Count.
			return ((int)row) < rowControls.Count;
		}

		nint GetRowCount(NSTableView tableView)
		{
			// For example, 5 data rows with the target-host row shown give 6.
			var rows = rowControls.Count + (showTargetHostRow ? 1 : 0);
			return (nint)rows;
		}

		public override void Layout()
		{
			var layoutConstraintNeeded = false;
			bool? sizeToFitNeeded = null;
			// Copies every column's live width into its definition on each layout, so the
			// definitions follow user resizing.
			foreach(var kvp in columnDefinitionMap)
			{
				kvp.Value.CopyResource = (int) kvp.Key.Width;

				// Stops checking after the first column whose CommandTable entry has ccd set. Any
				// such column rebuilds all backed rows before the base layout.
				if(!layoutConstraintNeeded)
				{
					var col = CommandTable.IncreaseConfig(kvp.Value);
					sizeToFitNeeded = col?.ccd;
					if(sizeToFitNeeded.HasValue && sizeToFitNeeded.Value)
					{
						layoutConstraintNeeded = true;
					}
				}
			}

			if(layoutConstraintNeeded)
			{
				foreach(var control in rowControls)
				{
					if(control.Backing != null)
					{
						control.RebuildControl(control.Backing);
					}
				}
			}

			base.Layout ();
		}

		nfloat ClickOnRowHeight(NSTableView tableView, nint row)
		{
			var iRow = (int) row;
			if(iRow < Rows.Count)
			{
				// Data rows take their own height, index Count takes the target-host row's height,
				// and anything past that gets 1.
				return (nfloat)Rows[iRow].Height;
			}
			else if(iRow == Rows.Count)
			{
				return (nfloat)targetHostRow.Height;
			}

			return (1);
		}

		BitmapInfo CreateRow()
		{
			// Passes the column-index and row-index lookups so a control can map visual columns
			// and find its own row. Only timerPosition tables subscribe to CellsUpdateRequested.
			var row = new BitmapInfo (rowType, displaySettings, columnDefinitions, new BitmapInfo.DeviceSettings (ColumnIndexForTableColumn), new DialogStack (IndexOfRow));
			if (rowType == MemoryCollection.timerPosition) {
				row.CellsUpdateRequested += ClickOnRowActivated;
			}
			return row;
		}

		private void ClickOnRowActivated(BitmapInfo control)
		{
			// A control no longer in the list gives -1; selection is skipped, but RowDataConsumed
			// is still raised.
			var row = rowControls.IndexOf(control);
			if(0 <= row)
			{
				SelectRow((nint)row, false);
			}

			if (rowDataConsumed == null)
				return;

			rowDataConsumed(control.Backing);
		}

		private bool RowCountUpdate(Int32 count)
		{
			// Trims from the end or appends new controls until the counts match, and returns
			// whether anything changed. For example, 3 rows and a count of 5 append two; a count
			// of 2 from 5 removes the last three.
			if(count == rowControls.Count)
			{
				return false;
			}

			while(count < rowControls.Count)
			{
				rowControls.RemoveAt(rowControls.Count-1);
			}
			while(count > rowControls.Count)
			{
				var control = CreateRow();
				rowControls.Add(control);
			}
			return true;
		}

		/// <summary>
		/// Called to convert the specified tableview columns to our column's index.
		/// </summary>
		/// <returns>The index.</returns>
		int ColumnIndexForTableColumn(Int32 index)
		{
			// Index is a visual position: if definition 0 is dragged to position 2,
			// TableColumns()[2] maps back to 0.
			var col = TableColumns()[index];
			var colIndex = columnIndexMap[col];
			return colIndex;
		}

		public void UpdateRows(Int32 totalHosts, Dictionary<Int32, ActionInfo> idx, Single collapseGraphs)
		{
			// Only the row indexes listed in idx are rebuilt; other rows keep their current
			// content.
			var bNeedsReload = RowCountUpdate(totalHosts);

			foreach(var kvp in idx)
			{
				rowControls[kvp.Key].RebuildControl(kvp.Value);
			}

			// The zero check guards against indexing an empty list and calling GetTargetHost. The
			// extra row appears when the last row's host is the target host, and it is rebuilt
			// from that row's backing.
			var newIsLocal = totalHosts != 0 && (GetTargetHost() == rowControls[rowControls.Count-1]?.Backing?.Host);
			if(showTargetHostRow != newIsLocal)
			{
				showTargetHostRow = newIsLocal;
				bNeedsReload = true;
			}
			if(showTargetHostRow)
			{
				var control = rowControls[rowControls.Count-1];
				targetHostRow.RebuildControl(control.Backing);
			}

			// The pitch is applied on every call; the table reloads and DataChanged fires only
			// when the row count or the extra row's visibility changed.
			Pitch(collapseGraphs);
			if(bNeedsReload)
			{
				ReloadData ();
				dataChanged?.Invoke();
			}
		}

		public void Pitch(Single pitch)
		{
			// Stored so RefreshLatencyDisplay can rebuild the header text later.
			currentPitch = pitch;
			LatencyCellHeader.IncreaseConfig = ((displaySettings.ScaleSampleTimesMS > 0) ? displaySettings.ScaleSampleTimesMS : Math.Round(pitch)).ToString();
		}

		public BitmapInfo AddRow(ActionInfo ac, Single collapseGraphs)
		{
			// The control is rebuilt before it is appended and before the reload.
			// showTargetHostRow is left as it is.
			var control = CreateRow();
			control.RebuildControl(ac);
			rowControls.Add(control);
			ReloadData ();
			return control;
		}

		public void Delete(ActionInfo ac)
		{
			for(var loop = 0; loop < rowControls.Count; ++loop)
			{
				// Rows match on collector ID, then host ID. Only the first match is removed, and
				// no match throws with the action's name as message.
				if(rowControls[loop].Backing.Collector.CollectorId == ac.Collector.CollectorId)
				{
					if(rowControls[loop].Backing.Host.HostID == ac.Host.HostID)
					{
						rowControls.RemoveAt(loop);
						ReloadData ();
						return;
					}
				}
			}

			throw new Exception(ac.Name);
		}

		public override NSMenu MenuForEvent(NSEvent theEvent)
		{
			// The event location is in window coordinates and must be converted into this view
			// before GetRow.
			var locationInView = this.ConvertPointFromView(theEvent.LocationInWindow, Stream.managerMap);
			var row = GetRow (locationInView);

			// A click on no row (-1) or on the target-host row gets the column menu.
			if (((int)row) < 0 || ((int)row) == rowControls.Count) {
				return CustomizeColumnsMenu;
			}

			// In categoryInstance tables the clicked row always becomes the single selection. In
			// timerPosition tables an existing multi-selection is kept when the clicked row is
			// already part of it.
			if (rowType == MemoryCollection.categoryInstance) {
				SelectRow (row, false);
			} else if (rowType == MemoryCollection.timerPosition) {
				if (!IsRowSelected (row)) {
					SelectRow (row, false);
				}
			}

			return MenuForRow((int)row);
		}

		BitmapInfo SelectedControl
		{
			get
			{
				var row = SelectedRow;
				// SelectedRow is negative when nothing is selected.
				if(((int)row) < 0)
				{
					return null;
				}
				else
				{
					return rowControls[(int)row];
				}
			}
		}

		NSMenu MenuForRow(Int32 row)
		{
			var control = rowControls[row];
			return rightClickSubmenu.RootMenu;
		}

		bool IsPipelineHost(IHost host)
		{
			// Hosts match by HostID, not by reference.
			return pluginStack.GetHosts().FirstOrDefault(h=>h.HostID == host.HostID) != null;
		}

		Int32 IndexOfRow(BitmapInfo capture)
		{
			return rowControls.IndexOf(capture);
		}

		void ClickOnResetColumns(object sender, EventArgs e)
		{
			ResetColumns();
		}

		private readonly TextFileType columnDefinitions;
		private readonly TextFileType defaultColumnDefinitions;
		private readonly PluginStack pluginStack;
		private OptionsSettings targetHostRow;
		private BitmapTree rightClickSubmenu;
		private Boolean showTargetHostRow;
		private Single currentPitch;
		private MemoryCollection rowType;
		private Boolean sortingInProgress;

		public MethodCollection(MemoryCollection typeToCreate, Seldevel.Settings.DisplaySettings settings, TextFileType colDefs, TextFileType defaultColDefs, PluginStack pipelinePlugins) : base()
		{
			displaySettings = settings;
			columnDefinitions = colDefs;
			defaultColumnDefinitions = defaultColDefs;
			pluginStack = pipelinePlugins;
			rowType = typeToCreate;
			// Only categoryInstance tables build the target-host row.
			if (typeToCreate == MemoryCollection.categoryInstance) {
				targetHostRow = new OptionsSettings (typeToCreate, settings, colDefs, new BitmapInfo.DeviceSettings (ColumnIndexForTableColumn), new DialogStack (IndexOfRow));
			}

			// The reset item and separator go in first; they are the leading items SyncColumnMenu
			// counts.
			CustomizeColumnsMenu = new SymbolDesigner(null, SyncColumnMenu) { AutoEnablesItems = false };
			CustomizeColumnsMenu.AddItem(new NSMenuItem(BuilderResolver.IncreaseConfig(2771), ClickOnResetColumns) { Enabled = true, State = NSCellStateValue.Off});
			CustomizeColumnsMenu.AddItem(NSMenuItem.SeparatorItem);

			CreateColumns();

			IntercellSpacing = new CGSize(0, 0);
			// A custom row size style together with zero spacing means rows take the heights from
			// ClickOnRowHeight.
			this.RowSizeStyle = NSTableViewRowSizeStyle.Custom;
			this.AllowsColumnResizing = true;

			// PathConverter receives the cell, row-count, height, selectability, row-control,
			// sorting and selection callbacks defined above; columns already exist by this point.
			this.Source = new PathConverter (new PathConverter.StoreToken (ClickOnCellView), new PathConverter.StreamManager (GetRowCount), new PathConverter.AssemblyContext (ClickOnRowHeight), new PathConverter.MenuItemDesigner (ShouldSelectRow), new PathConverter.TextFileSite (GetRowControl), new PathConverter.ComponentDictionary (ClickOnSortingChanged), OnSelectionChanged, UpdateSelectionState);
			
			this.HeaderView.Menu = CustomizeColumnsMenu;

			this.DoubleClick += ClickOnRowDoubleClick;

			ReloadData();

			// Subscribed last, after the table is fully set up, because the handler walks
			// rowControls and rebuilds rows.
			pipelinePlugins.TimeGraphChanged += ClickOnLatencyDataReady;
		}
	}
}
