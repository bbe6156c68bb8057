/*
 * A table view that shows one row object per monitored item, plus an optional summary row after
 * the last real row, and passes user actions outward through delegate fields registered with
 * add_/remove_ pairs. The constructor builds columns from the column definitions, fills a header
 * context menu with a restore entry and one toggle item per column, gives the private callbacks to
 * a ProcessDictionary source, and subscribes to connection changes. Callers push data through
 * UncheckView(int, Dictionary, float), which resizes the row list, refreshes changed rows, decides
 * whether the summary row shows, and reloads only when the row count or summary visibility
 * changed. Column layout is captured by ebz and restored by UncheckView(NodeFactory); both paths
 * keep the header menu in column order through OrderMenu.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Seldevel;
using Seldevel.Model;
using Seldevel.ViewModel;
using Seldevel.Settings;
using IxdaRex;

namespace IxdaRex
{
	/// <summary>
	/// ixdarex view
	/// </summary>
    public sealed class ToolboxContext : NSTableView
	{
		public delegate bool PaneService (IHost Host);
        public delegate void AddinStack (BuilderSerializer colDef, bool ascending);
        public delegate bool ContextCollection (IHost host);
		
		/// <summary>
		/// Each delegate field backs an add_/remove_ pair below: rowDoubleClicked is raised by
		/// OnDoubleClick, selectionChanged by OnSelectionChanged, sortChanged by the sort handler,
		/// rowsReloaded after a reload in the update method, and rowActivated by OnRowAction.
		/// </summary>
		private OptionsStream rowDoubleClicked;
		private ToolboxContext.QueueContext selectionChanged;
		private Action<TemplateTree> templateHandler;
		private ToolboxContext.AddinStack sortChanged;
		private ToolboxContext.BitmapCollection rowsReloaded;
        private Action<TemplateTree> rowActivated;

		/// <summary>
		/// Layout writes each column's current width back into its definition through this map.
		/// </summary>
		private Dictionary<NSTableColumn, BuilderSerializer> columnDefsByColumn = new Dictionary<NSTableColumn, BuilderSerializer>();
		/// <summary>
		/// Holds the definition index, which stays fixed when the user drags columns, so cells are
		/// built by definition rather than by display position.
		/// </summary>
		private Dictionary<NSTableColumn, int> columnIndexByColumn = new Dictionary<NSTableColumn, int>();
		/// <summary>
		/// Holds only the real rows; the summary row is never in this list, and ResizeRows grows or
		/// trims it.
		/// </summary>
		private List<ActionDictionary> rows = new List<ActionDictionary>();

		private readonly DisplaySettings displaySettings;
        private GroupSet summaryRow;
        private SelectionResolver selectionResolver;
		
		/// <summary>
		/// When true, the table reports one extra row at index rows.Count, which is served by
		/// summaryRow.
		/// </summary>
		private bool showSummaryRow;

		/// <summary>
		/// The last value passed to UncheckView(float); RegisterQueue falls back to it when
		/// ScaleSampleTimesMS is not positive.
		/// </summary>
		private float scaleValue;
        private ControlSerializer columnDefs;
        private ControlSerializer savedColumns;
		private NetworkService networkService;
        private SymbolSettings mode;
		/// <summary>
		/// Guards against re-entry, because assigning SortDescriptors inside the sort handler can
		/// raise the handler again.
		/// </summary>
		private bool sorting = false;
		/// <summary>
		/// Holds a column name only after a descending sort, so a later ascending click on the same
		/// column is recognised as the third click.
		/// </summary>
		private string lastSortColumn;

		public ToolboxContext (SymbolSettings a, DisplaySettings b, ControlSerializer c, ControlSerializer d, NetworkService e)
		{
			this.displaySettings = b;
			this.columnDefs = c;
			this.savedColumns = d;
			this.networkService = e;
			this.mode = a;

			// The summary row exists only in versionLength mode.
			if (a == SymbolSettings.versionLength)
			{
				// The callbacks let a row map a display column to its definition index and find
				// its own position in rows.
				this.summaryRow = new GroupSet (a, b, c, GetColumnDefIndex, IndexOfRow);
			}

			// The menu must exist before BuildColumns, which appends toggle items to it; the
			// restore item and separator added first are the leading items that OrderMenu skips.
			CustomizeColumnsMenu = new PackageToken (null, OrderMenu) { AutoEnablesItems = false };

			CustomizeColumnsMenu.AddItem (new NSMenuItem (NetworkEventArgs.UncheckView (2771), OnRestoreColumns) { Enabled = true, State = NSCellStateValue.Off });
            CustomizeColumnsMenu.AddItem (NSMenuItem.SeparatorItem);

            BuildColumns ();

			IntercellSpacing = new CGSize (0, 0);
			RowSizeStyle = NSTableViewRowSizeStyle.Custom;
			AllowsColumnResizing = true;

			// The overloaded HandleTableSource methods are told apart only by the delegate types
			// of the parameters they are passed to.
			Source = new ProcessDictionary (HandleTableSource, HandleTableSource, GetRowHeight, CanSelectRow, HandleTableSource, HandleTableSource, OnSelectionChanged, OnColumnsChanged);

			HeaderView.Menu = CustomizeColumnsMenu;

			DoubleClick += OnDoubleClick;

			ReloadData ();
			
			// OnConnectionChanged moves its work to the main thread, because this event is not
			// assumed to arrive there.
			e.add_UncheckView (new Action<ConnectionList> (OnConnectionChanged));
		}

		/// <summary>
		/// The add_UncheckView/remove_UncheckView overloads are distinguished only by the handler's
		/// delegate type.
		/// </summary>
		public void add_UncheckView (OptionsStream handler)
		{
			rowDoubleClicked += handler;
		}

		public void remove_UncheckView (OptionsStream handler)
		{
			rowDoubleClicked -= handler;
		}

		public void add_UncheckView (QueueContext handler)
		{
			selectionChanged += handler;
		}

		public void remove_UncheckView (QueueContext handler)
		{
			selectionChanged -= handler;
		}

		public void add_UncheckView (Action<TemplateTree> handler)
		{
			templateHandler += handler;
		}

		public void remove_UncheckView (Action<TemplateTree> handler)
		{
			templateHandler -= handler;
		}

		public void add_UncheckView (AddinStack handler)
		{
			sortChanged += handler;
		}

		public void remove_UncheckView (AddinStack handler)
		{
			sortChanged -= handler;
		}

		public void add_UncheckView (BitmapCollection handler)
		{
			rowsReloaded += handler;
		}

		public void remove_UncheckView (BitmapCollection handler)
		{
			rowsReloaded -= handler;
		}

		public void add_RegisterFile (Action<TemplateTree> handler)
		{
			rowActivated += handler;
		}

		public void remove_RegisterFile (Action<TemplateTree> handler)
		{
			rowActivated -= handler;
		}

		public ToolboxContext.ContextCollection IsTargetHost { get; set;  }
		/// <summary>
		/// Called by the update method whenever the row count is non-zero, so it must be set before
		/// data is pushed.
		/// </summary>
		public Func<IHost> GetTargetHost { get; set; }
		public PackageToken CustomizeColumnsMenu { get; private set; }

		/// <summary>
		/// Assigned only in BuildColumns, for a column where Addin.UncheckView returns non-null;
		/// RegisterQueue and UncheckView(float) write the scale text into it.
		/// </summary>
		public StreamScope LatencyCellHeader { get; private set; }

		/// <summary>
		/// Returns the live list, so callers see later resizes.
		/// </summary>
		public List<ActionDictionary> Rows {
			get {
				return rows;
			}
		}

		/// <summary>
		/// For each row whose collector ID and host ID match the event, copies the timegraph flag
		/// and re-renders the row, but only when the flag actually differs.
		/// </summary>
		private void OnConnectionChanged (ConnectionList a)
		{
			InvokeOnMainThread (() => {
				foreach (ActionDictionary entry in rows) {
                    string backingCollectorId = entry.Backing?.Collector.CollectorId;

                    if (DeviceSerializer.UncheckView (backingCollectorId, a.CollectorID)) {
						int? num = entry.Backing?.Host.HostID;
						int hostID = a.HostID;

					    // The non-short-circuit & with the null check makes a row with no Backing
					    // or host compare false; for example, a null num fails even though
					    // GetValueOrDefault gives 0.
					    if (num.GetValueOrDefault() == hostID & num != null)
					    {
					        bool hasChanged = !(entry.Backing.HasTimegraph == a.TimegraphAdded);
                            
					        if (hasChanged)
					        {
					            entry.Backing.HasTimegraph = a.TimegraphAdded;
					            entry.RegisterFile(entry.Backing);
					        }
					    }
                    }
				}
			});
		}

		/// <summary>
		/// Stores the resolver whose RootMenu is returned for row context menus; it must be set
		/// before a row is right-clicked.
		/// </summary>
		public void UncheckView (SelectionResolver a)
		{
			selectionResolver = a;
		}

		/// <summary>
		/// Sorting cycles ascending, descending, default: click X ascending (lastSortColumn becomes
		/// the default key), click again descending (lastSortColumn becomes X), click a third time
		/// ascending, which matches X, so descriptors are cleared and the default column is
		/// reported ascending.
		/// </summary>
		private void HandleTableSource (NSTableView a, NSSortDescriptor[] b)
		{
			if (sorting)
				return;

			try {
				sorting = true;

                NSSortDescriptor c = SortDescriptors.FirstOrDefault();
				// With no descriptor, the definition falls back to the one keyed by
				// ToolboxLoader.urlHeader.
				BuilderSerializer d = columnDefs.UncheckView (c != null ? c.Key : ToolboxLoader.urlHeader);
				bool e = c.Ascending;
				
				if (DeviceSerializer.UncheckView (lastSortColumn, d.Name) && e) {
					// default sorting
					lastSortColumn = ToolboxLoader.urlHeader;
					d = ResourceSite.urlHeader;
					e = true;

					SortDescriptors = new NSSortDescriptor[0];
				} else {
					lastSortColumn = e ? ToolboxLoader.urlHeader : d.Name;
					SortDescriptors = new NSSortDescriptor[] { c };
				}
				
				// Listeners receive the definition and direction to sort by; the table itself does
				// not reorder rows.
				sortChanged?.Invoke(d, e);
			} finally {
				sorting = false;
			}
		}

        /// <summary>
        /// rows to items view model converter
        /// </summary>
		private ActionDictionary HandleTableSource (NSTableView a, nint b)
		{
			if (showSummaryRow && b == rows.Count)
				return summaryRow;

			return rows[(int)b];
		}

		/// <summary>
		/// Looks the cell up by definition index, so a column's content follows it after the user
		/// reorders columns.
		/// </summary>
		private NSView HandleTableSource (NSTableView a, NSTableColumn b, nint c)
		{
			ActionDictionary d = HandleTableSource (a, c);
            
			int e = columnIndexByColumn[b];
			SolutionStream f = d.UncheckView (e);
			return f;
		}
        
		public override void RowViewAdded (NSTableRowView rowView, nint row)
		{
			base.RowViewAdded (rowView, row);
		}

		/// <summary>
		/// ClickedRow is -1 outside any row, and the upper bound excludes the summary row, so only
		/// real rows react.
		/// </summary>
		private void OnDoubleClick (object a, EventArgs b)
		{
			int c = (int)ClickedRow;
			if (c >= 0 && c < rows.Count) {
				ActionDictionary d = rows[c];
                // Passing false replaces any existing selection with the double-clicked row.
                SelectRow(c, false);
				if (d.Backing != null) {
					rowDoubleClicked (d.Backing);
				}
			}
		}

		/// <summary>
		/// Returns the column's current display index, found through its identifier, which
		/// BuildColumns set to the definition name.
		/// </summary>
		public int UncheckView (NSTableColumn a)
		{
			return (int)FindColumn (new NSString (a.Identifier));
		}

		/// <summary>
		/// Creates one column per definition, in definition order, so the display index starts
		/// equal to the definition index stored in columnIndexByColumn.
		/// </summary>
		private void BuildColumns ()
		{
			for (int a = 0; a < columnDefs.Count; ++a) {
				BuilderSerializer b = columnDefs [a];
				NSTableColumn c = new NSTableColumn (b.Name);
				c.HeaderCell.StringValue = b.Caption;
				c.Width = b.OrderMenu;
				c.HeaderCell.Alignment = NSTextAlignment.Center;
				c.HeaderToolTip = b.Hint;
				c.Hidden = !b.Visible;
                // Only wrapperCount mode gets sort prototypes, so only there do header clicks
                // produce sort descriptors.
                if (mode == SymbolSettings.wrapperCount) {
					c.SortDescriptorPrototype = new NSSortDescriptor (b.Name, true);
				}
				
				if (Addin.UncheckView (b) != null) {
					LatencyCellHeader = new StreamScope ();
					c.HeaderCell = LatencyCellHeader;
				}

                ColumnMenuItem menuItem = new ColumnMenuItem { Title = b.MenuCaption, ColumnDef = b, TableColumn = c };

                //menu item for toggle columns
                CustomizeColumnsMenu.AddItem(menuItem);
                menuItem.State = c.Hidden ? NSCellStateValue.Off : NSCellStateValue.On;
                // The toggle closure captures this iteration's column and item, so each menu entry
                // hides or shows only its own column.
                menuItem.Activated += (obj, e) =>
                {
                    c.Hidden = !c.Hidden;
                    menuItem.State = c.Hidden ? NSCellStateValue.Off : NSCellStateValue.On;
                };
                this.columnDefsByColumn.Add(c, b);
				this.columnIndexByColumn.Add (c, a);

				AddColumn (c);
			}
		}

        /// <summary>
        /// loads settings and applies them to table columns
        /// </summary>
		private void ApplySavedColumns ()
		{
			for (int a = 0; a < savedColumns.Count; ++a) {
				BuilderSerializer b = savedColumns [a];
				BuilderSerializer c = columnDefs.UncheckView (b.Name);
				NSTableColumn d = TableColumns().FirstOrDefault(e => DeviceSerializer.UncheckView (e.Identifier, b.Name));

				if (d != null) {
					d.Width = c.OrderMenu = b.OrderMenu;
					d.Hidden = !b.Visible;
                    MoveColumn(UncheckView(d), a);
                }
			}

            // The menu is reordered after all moves, then the last column absorbs the leftover
            // width.
            OrderMenu();
            SizeLastColumnToFit();
		}

		/// <summary>
		/// Returns only the column toggles, skipping the restore entry and the separator.
		/// </summary>
		IList<ColumnMenuItem> GetColumnMenuItems ()
		{
			return CustomizeColumnsMenu.ItemArray().OfType<ColumnMenuItem>().ToList ();
		}

        /// <summary>
        /// order context menu entries by its position in table view
        /// </summary>
		private void OrderMenu ()
		{
			IList<ColumnMenuItem> menuItems = GetColumnMenuItems ();

            //location where the headers should be
            int startIndex = 0;
            //list of NSItems
            NSMenuItem[] itemsArray = CustomizeColumnsMenu.ItemArray();
            for (int i = 0; i < itemsArray.Length; i++)
            {
                NSMenuItem item = itemsArray[i];
                if (item is ColumnMenuItem)
                {
                    // `startIndex` now contains the amount of NSItems that were at the start of the menu
                    break;
                }
                startIndex++;
			}

			NSTableColumn[] columns = TableColumns();

			for (int a = 0; a < columns.Length; ++a) {
				NSTableColumn b = columns [a];
				int existingMenuIndex =  UncheckView (b);

                ColumnMenuItem menuItem = menuItems.FirstOrDefault(e => e.TableColumn == b);

				if (menuItem != null) {
					// the column is injected in the customizecolumnsmenu
					menuItem.State = b.Hidden ? NSCellStateValue.Off : NSCellStateValue.On;
					CustomizeColumnsMenu.RemoveItem (menuItem); //remove the existing placement
					CustomizeColumnsMenu.InsertItem (menuItem, existingMenuIndex + startIndex); //put it as the new placement
				}
			}
		}

		/// <summary>
		/// Snapshots each column's name, display index, converted width and hidden flag, for
		/// UncheckView(NodeFactory) to restore later.
		/// </summary>
		public NodeFactory ebz ()
		{
			List<ColumnDisplayState> a = new List<ColumnDisplayState> ();
			NSTableColumn[] columns = this.TableColumns ();

			foreach (NSTableColumn b in columns) {
				ColumnDisplayState columnState = new ColumnDisplayState {
					ColDefName = b.Identifier,
					Index = this.UncheckView (b),
					Width = ActivatorProvider.UncheckView (b.Width),
					Hidden = b.Hidden
				};
				
				a.Add (columnState);
			}

			return new NodeFactory (a);
		}

		public void UncheckView (NodeFactory a)
		{
			NSTableColumn[] columns = TableColumns ();

			// Applying states in ascending Index order means a later move does not push an already
			// placed column out of its slot.
			foreach (ColumnDisplayState b in a.OrderBy(state => state.Index)) {
				BuilderSerializer columnDef = columnDefs.UncheckView (b.ColDefName);
				if (columnDef == null)
					continue;

				// The column match ignores case, while columnDefs.UncheckView above decides first
				// whether the name is known at all.
				NSTableColumn matchingColumn = columns.FirstOrDefault (c => string.Equals (c.Identifier, b.ColDefName, StringComparison.InvariantCultureIgnoreCase));

				if (matchingColumn != null) {
					matchingColumn.Hidden = b.Hidden;
					matchingColumn.Width = ToolbarHelper.UncheckView (b.Width);

					// Clamps the target to the last column; for example, with 5 columns a saved
					// Index of 7 moves the column to 4.
					nint targetIndex = (nint)Math.Min ((long)(ColumnCount - 1), (long)b.Index);
					MoveColumn (FindColumn ((NSString)matchingColumn.Identifier), targetIndex);
				}
			}

			OrderMenu ();
		}

		/// <summary>
		/// Rewrites the scale header with the same rule as UncheckView(float), then refreshes every
		/// real row's latency and status cells through ServerAttribute.
		/// </summary>
		public void RegisterQueue ()
		{
			LatencyCellHeader.set_UncheckView ((displaySettings.ScaleSampleTimesMS > 0 ? displaySettings.ScaleSampleTimesMS : Math.Round (scaleValue)).ToString ());

			foreach (ActionDictionary entry in rows) {
				ServerAttribute.UncheckView (entry.LatencyGraphCell);
				ServerAttribute.UncheckView (entry.StatusCell);
			}
		}

		private void OnColumnsChanged ()
		{
		}

		private void OnSelectionChanged ()
		{
			OnColumnsChanged ();

			// Listeners receive the backing templates of the selected rows, with null backings
			// already dropped by ecb.
			selectionChanged?.Invoke (ecb ());
		}

		/// <summary>
		/// Maps every real row to its selection flag; the summary row is never a key.
		/// </summary>
		public Dictionary<ActionDictionary, bool> eca ()
		{
			Dictionary<ActionDictionary, bool> rowMap = new Dictionary<ActionDictionary, bool>();
			for (int i = 0; i < rows.Count; i++)
			{
				rowMap[rows[i]] = IsRowSelected(i);
			}
			
			return rowMap;
		}

		public ReadOnlyCollection<TemplateTree> ecb ()
		{
			List<TemplateTree> result = new List<TemplateTree> ();

			// SelectedRows cannot contain the summary index, because CanSelectRow rejects it, so
			// indexing rows stays in range.
			foreach (nuint rowIndex in SelectedRows)
            {
				TemplateTree templateForRows = rows[(int)rowIndex].Backing;
				if (templateForRows != null) {
                    result.Add(templateForRows);
				}
			}
            
			return result.AsReadOnly();
		}

		/// <summary>
		/// Like ecb, but also drops templates whose Host reports IsEmpty.
		/// </summary>
		public ReadOnlyCollection<TemplateTree> ece ()
		{
			List<TemplateTree> result = new List<TemplateTree> ();

			foreach (nuint rowIndex in SelectedRows) {
				TemplateTree templateForRows = rows [(int)rowIndex].Backing;
				if (templateForRows != null) {
					if (!templateForRows.Host.IsEmpty()) {
						result.Add (templateForRows);
					}
				}

			}

			return result.AsReadOnly ();
		}

        /// <summary>
        /// gets the selected rows
        /// </summary>
		public ReadOnlyCollection<ActionDictionary> ecc ()
		{
			List<ActionDictionary> result = new List<ActionDictionary> ();

            foreach (nuint rowIndex in SelectedRows) {
				ActionDictionary entry = rows [(int)rowIndex];

				if (entry.Backing != null) {
					result.Add (entry);
				}
			}
            return result.AsReadOnly ();
		}

		public ReadOnlyCollection<TemplateTree> ecf ()
		{
			// Keeps null backings, so the result lines up index for index with rows.
			return rows.Select (entry => entry.Backing).ToList ().AsReadOnly ();
		}

		public ReadOnlyCollection<TemplateTree> ecg ()
		{
			return rows.Select (entry => entry.Backing).Where (template => template != null && !template.Host.IsEmpty()).ToList ().AsReadOnly ();
		}

		private bool CanSelectRow (NSTableView a, nint b)
		{
			// Refuses the summary row at rows.Count.
			return b < rows.Count;
		}

		private nint HandleTableSource (NSTableView a)
		{
			// One extra row is reported while the summary row is shown.
			return rows.Count + (showSummaryRow ? 1 : 0);
		}

		public override void Layout ()
		{
			// Every column's width is copied into its definition, but only the first definition
			// whose Does.HasChanged is true matters; any such change re-renders every backed row
			// before the base layout runs.
			bool changed = false;

			foreach (KeyValuePair<NSTableColumn, BuilderSerializer> keyValuePair in columnDefsByColumn) {
                keyValuePair.Value.OrderMenu = (float)keyValuePair.Key.Width;

				if (!changed) {
                    bool? columnChanged = keyValuePair.Value.Does?.HasChanged;

					if (columnChanged.HasValue && columnChanged.Value)
						changed = true;
				}
			}

			if (changed) {
				foreach (ActionDictionary entry in rows) {
					if (entry.Backing != null) {
						entry.RegisterFile (entry.Backing);
					}
				}
			}

			base.Layout ();
		}

		/// <summary>
		/// Real rows give their own height and index rows.Count gives the summary row's; any other
		/// index gets 1.
		/// </summary>
		private nfloat GetRowHeight (NSTableView a, nint b)
		{
			int c = (int)b;

			if (c < Rows.Count) {
				return Rows [c].Height;
			} else if (c == Rows.Count) {
				return summaryRow.Height;
			} else {
				return 1;
			}
		}

		private ActionDictionary CreateRow ()
		{
			// Real rows get the same column and position callbacks as the summary row.
			ActionDictionary row = new ActionDictionary (mode, displaySettings, columnDefs, GetColumnDefIndex, IndexOfRow);

			// Only wrapperCount rows report actions back to the table.
			if (mode == SymbolSettings.wrapperCount) {
				row.add_OrderMenu (new Action<ActionDictionary> (OnRowAction));
			}

			return row;
		}

		/// <summary>
		/// Selects the row if it is still listed, and raises rowActivated with its backing even if
		/// it has already left the list.
		/// </summary>
		private void OnRowAction (ActionDictionary a)
		{
			int rowIndex = rows.IndexOf (a);
			if (rowIndex >= 0)
            {
                SelectRow(rowIndex, false);
            }

            rowActivated?.Invoke (a.Backing);
		}

		/// <summary>
		/// Trims from the end or appends fresh rows until the count equals a; for example, 5 rows
		/// with a = 3 removes indices 4 and 3. Returns false only when nothing changed, so the
		/// caller can skip a reload.
		/// </summary>
		private bool ResizeRows (int a)
		{
			if (a == rows.Count) {
				return false;
			}

			while (a < rows.Count) {
				rows.RemoveAt (rows.Count - 1);
			}

			while (a > rows.Count) {
				ActionDictionary newRow = CreateRow ();
				rows.Add (newRow);
			}

			return true;
		}

		/// <summary>
		/// Turns a display position into a definition index; for example, with definitions [A, B,
		/// C] and C dragged to the front, position 0 gives 2.
		/// </summary>
		private int GetColumnDefIndex (int a)
		{
			NSTableColumn tableColumn = TableColumns () [a];
			int i = columnIndexByColumn [tableColumn];
			return i;
		}

		/// <summary>
		/// fromRowIndex is the new total number of rows, and every key in
		/// changedOrNewElementsByIndex must be below it. Rows whose content changed are refreshed
		/// in place, without a full reload.
		/// </summary>
		public void UncheckView (int fromRowIndex, Dictionary<int, TemplateTree> changedOrNewElementsByIndex, float scrollToRatio)
		{
			bool changed = ResizeRows (fromRowIndex);

			foreach (KeyValuePair<int, TemplateTree> colDef in changedOrNewElementsByIndex) {
				rows [colDef.Key].RegisterFile (colDef.Value);
			}

			// A count of zero skips the lookup, which would otherwise index an empty list;
			// otherwise the summary row shows when the last row's host is the target host.
			bool showSummary = fromRowIndex == 0 ? false : GetTargetHost () == rows [rows.Count - 1]?.Backing?.Host;

			if (showSummaryRow != showSummary) {
				showSummaryRow = showSummary;
				changed = true;
			}

			if (showSummaryRow) {
				ActionDictionary lastRow = rows [rows.Count - 1];
				// The summary row mirrors the last real row's backing.
				summaryRow.RegisterFile (lastRow.Backing);
			}

			// The scale header is updated on every push, whether or not a reload follows.
			UncheckView (scrollToRatio);
			
			if (changed)
			{
				ReloadData ();
				rowsReloaded?.Invoke ();
			}
		}

		/// <summary>
		/// Header text is ScaleSampleTimesMS when it is positive, otherwise the rounded scale;
		/// Math.Round rounds half to even, so 12.5 shows as "12" and 12.6 as "13".
		/// </summary>
		public void UncheckView (float a)
		{
			scaleValue = a;

			LatencyCellHeader.set_UncheckView ((displaySettings.ScaleSampleTimesMS > 0 ? displaySettings.ScaleSampleTimesMS : Math.Round (a)).ToString ());
		}

		/// <summary>
		/// Returns the existing row with the same host ID and collector ID. Otherwise it creates,
		/// fills and appends a row, then reloads.
		/// </summary>
		public ActionDictionary UncheckView (TemplateTree a, float b)
		{
            ActionDictionary existing = rows.FirstOrDefault(c => c.Backing.Host.HostID == a.Host.HostID && DeviceSerializer.UncheckView(c.Backing.Collector.CollectorId, a.Collector.CollectorId));
            if (existing != null)
                return existing;

            ActionDictionary newRow = CreateRow();
            newRow.RegisterFile(a);
            rows.Add(newRow);
            ReloadData();
            return newRow;
		}

		/// <summary>
		/// Removes the first row matching both collector ID and host ID, then reloads; if no row
		/// matches, it throws, with a message that includes the item's name.
		/// </summary>
		public void UncheckView (TemplateTree itemToBeRemoved)
		{
            for (int rowIndex = 0; rowIndex < rows.Count; rowIndex++)
            {
                ActionDictionary currentRow = rows[rowIndex];

                // CURRENT matches REMOVED entry
                if (DeviceSerializer.UncheckView(currentRow.Backing.Collector.CollectorId, itemToBeRemoved.Collector.CollectorId) && currentRow.Backing.Host.HostID == itemToBeRemoved.Host.HostID)
                {
                    rows.RemoveAt(rowIndex);
                    ReloadData();
                    return;
                }
            }

            throw new Exception(TextFileTable.UncheckView(NetworkEventArgs.UncheckView(2710), itemToBeRemoved.Name));
		}

		public override NSMenu MenuForEvent (NSEvent theEvent)
		{
			CGPoint a = ConvertPointFromView (theEvent.LocationInWindow, null);
			nint b = GetRow (a);
			
			// Clicks outside any row, or on the summary row, get the column customization menu.
			if (b < 0 || b == rows.Count)
			{
				return CustomizeColumnsMenu;
			}

			// versionLength mode always selects only the clicked row, while wrapperCount keeps an
			// existing multi-selection when the clicked row is already part of it.
			if (mode == SymbolSettings.versionLength) {
				SelectRow (b, false);
			} else if (mode == SymbolSettings.wrapperCount) {
				if (!IsRowSelected (b)) {
					SelectRow (b, false);
				}
			}

			return GetRowMenu ((int)b);
		}

		private ActionDictionary SelectedEntry
		{
			get {
				// Returns null when nothing is selected, since SelectedRow is then negative.
				return SelectedRow < 0 ? null : rows[(int)SelectedRow];
			}
		}

		private NSMenu GetRowMenu (int a)
		{
			ActionDictionary row = rows [a];
			// Every row gets the same root menu from the resolver set through
			// UncheckView(SelectionResolver).
			return selectionResolver.RootMenu;
		}

		private bool IsKnownHost (IHost a)
		{
			// A host is known when the network service's eku list contains an entry with the same
			// HostID.
			return networkService.eku ().FirstOrDefault (b => b.HostID == a.HostID) != null;
		}

		private int IndexOfRow (ActionDictionary a)
		{
			// Returns -1 for the summary row, because it is not in rows.
			return rows.IndexOf (a);
		}

		private void OnRestoreColumns (object a, EventArgs b)
		{
			ApplySavedColumns ();
		}

		#region Nested type: ColumnMenuItem

		/// <summary>
		/// Links a menu entry to its definition and column, so OrderMenu can find each entry by
		/// column.
		/// </summary>
		private sealed class ColumnMenuItem : NSMenuItem
		{
			private BuilderSerializer columnDef;
            private NSTableColumn tableColumn;

			public BuilderSerializer ColumnDef {
				get { return columnDef; }
				set { columnDef = value; }
			}

			public NSTableColumn TableColumn {
				get { return tableColumn; }
				set { tableColumn = value; }
			}
		}

		#endregion

        public delegate void OptionsStream (TemplateTree row);
		public delegate void QueueContext (IEnumerable<TemplateTree> selectedRows);
		public delegate void BitmapCollection ();
	}
}
