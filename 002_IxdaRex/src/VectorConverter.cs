/*
 * Shows stored sessions in a multi-selection NSTableView and acts on the selected rows.
 * InitComponents wires six columns from ComponentSite, a DatabaseStack data source that reports
 * the row count from ComponentEditor.PingServer, and a PathSettings delegate that caches one
 * ConditionResolver dictionary per stored session. It also adds a context menu whose items call
 * the open, delete and open-and-extract methods, which map selected indices to rows through the
 * delegate's cached list. On a header click, DatabaseStack picks a sort descriptor, PathSettings
 * reorders its list and the table reloads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using LocalizationResources;
using Seldevel.Persistence;


namespace IxdaRex
{
	public sealed class VectorConverter : NSViewController
    {

		#region Properties

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private NSTableView _tableView;

		public NSTableView TableView
		{
			get { return _tableView; }
			private set { _tableView = value; }
		}

		/// <summary>
		/// Must be assigned before OpenSelectedSessions or NotifyOpen run, as both call
		/// Parent.CopyResource.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private MemoryOptions _parent;

		public MemoryOptions Parent
		{
			get { return _parent; }
			set { _parent = value; }
		}

		#endregion

		#region Constructors

		public VectorConverter()
		{
			InitComponents();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds the context menu, which appears if the user right clicks on the sessions table.
		/// </summary>
		/// <returns>An NSMenu object with the context menu.</returns>
		private NSMenu CreateContextMenu()
		{
			var m = new NSMenu() { AutoEnablesItems = true };

			m.AddItem(new NSMenuItem(Strings.SessionListContextMenuOpen, OpenSelectedSession_Callback) { Enabled = true, State = NSCellStateValue.Off });
			m.AddItem(new NSMenuItem(Strings.SessionListContextMenuDelete, DeleteSelectedSession_Callback) { Enabled = true, State = NSCellStateValue.Off });
			m.AddItem(new NSMenuItem(Strings.SessionListContextMenuDeleteAll, OpenAndExtractSelectedSessions_Callback) { Enabled = true, State = NSCellStateValue.Off });
			
			return m;
		}

        public void DeleteSelectedSessions()
        {
            // This is the delegate's own list instance, so Remove below changes the rows
            // GetViewForItem reads.
            List<ConditionResolver> entries = ((PathSettings)TableView.Delegate).ConvertedSessions;

            IterateAndApplyOperationToSelectedItems(delegate(ConditionResolver row)
            {
                // Deletes on the server by the stored session-ID value, which no table column
                // displays.
                ComponentEditor.PingServer.DeleteSession(row[Strings.SessionListColumnSessionID].ToString());
                entries.Remove(row);
            });
            TableView.ReloadData();
        }

        public void OpenAndExtractSelectedSessions()
        {
            IterateAndApplyOperationToSelectedItems(delegate(ConditionResolver row)
            {
                ComponentEditor.IncreaseConfig(row[Strings.SessionListColumnSessionID].ToString(), true);
                // Each selected row is opened first, then ExtractDatabase runs on the result of
                // dsk(false), skipped when that result is null.
                ComponentEditor.dsk(false)?.ExtractDatabase();
            });
        }

        public void OpenSelectedSessions()
        {
            IterateAndApplyOperationToSelectedItems(delegate(ConditionResolver row)
            {
                ComponentEditor.IncreaseConfig(row[Strings.SessionListColumnSessionID].ToString(), true);
            });
            // CopyResource is called once after all selected rows are opened, even when no row was
            // selected.
            Parent.CopyResource();
        }

        public void NotifyOpen()
        {
            Parent.CopyResource();
        }

        /// <summary>
        /// Iterates through the selected table rows and applies the operation to them, specified by the
        /// given handler method.
        /// </summary>
        /// <param name="act">Calback to apply the operation to the given row.</param>
        private void IterateAndApplyOperationToSelectedItems(Action<ConditionResolver> act)
        {
            // Selected indices are table positions and map directly into the delegate's list,
            // which holds rows in display order after any Sort.
            List<ConditionResolver> entries = ((PathSettings)TableView.Delegate).ConvertedSessions;
            NSTableView tblView = TableView;
            IEnumerable<nuint> selIndices = tblView.SelectedRows;
            IEnumerable<ConditionResolver> selItems = selIndices.Select((arg) => 
            {
                return entries[(int)arg];
            });
            // ToArray resolves every index before any callback runs; because Select is lazy, a
            // callback that removes rows, as the delete does, would otherwise shift later lookups.
            // Example: with rows 2 and 5 selected and row 2 removed first, index 5 would then
            // point at the old row 6.
            ConditionResolver[] selItemsArray = selItems.ToArray();

            foreach (ConditionResolver childElement in selItemsArray)
            {
                act(childElement);
            }
        }

		private void ShowMessageBox(string cap)
		{
			var alert = new NSAlert()
			{
				AlertStyle = NSAlertStyle.Informational,
				MessageText = String.Format(Strings.SessionsListRenameFailedText, cap),
				InformativeText = Strings.SessionsListRenameFailedInfo
			};
			alert.RunModal();
		}

		/// <summary>
		/// Creates the sessions table with its columns, data source, delegate and context menu.
		/// </summary>
		private void InitComponents()
		{
			TableView = new NSTableView();

			ComponentSite.GetSessionTableColumns().ForEach(new Action<ComponentSite>(CreateTableViewColumns));
			// The delegate loads all stored sessions in its constructor, so the table's rows are
			// fixed from here on except for later deletes and sorts.
			TableView.DataSource = new DatabaseStack();
			TableView.Delegate = new PathSettings();
			TableView.UsesAlternatingRowBackgroundColors = true;
			TableView.AllowsMultipleSelection = true;
			TableView.Menu = CreateContextMenu();
		}

        private void CreateTableViewColumns(ComponentSite col)
        {
            // The column's identifier, header text and sort key are all the column name, which is
            // also the key ConvertPingSession uses in each row, so header clicks sort by the
            // matching dictionary entry and cells read it.
            var descriptor = new NSSortDescriptor(col.Name, true);
            NSTableColumn tableCol = new NSTableColumn(col.Name);
            tableCol.HeaderCell.StringValue = col.Name;
            // Widens the column's default width by a value derived from its relative width, for
            // example 1.5 for the original-name column.
            tableCol.Width += ComponentProvider.IncreaseConfig(col.RelativeWidth);
            tableCol.SortDescriptorPrototype = descriptor;
            TableView.AddColumn(tableCol);
        }

        #endregion

        #region Callbacks

        void OpenSelectedSession_Callback(object sender, EventArgs e)
        {
            this.OpenSelectedSessions();
        }

        private void DeleteSelectedSession_Callback(object sender, EventArgs e)
        {
            DeleteSelectedSessions();
        }

        private void OpenAndExtractSelectedSessions_Callback(object sender, EventArgs e)
        {
            this.OpenAndExtractSelectedSessions();
        }

        #endregion

        #region Subclassed Datasources 

        /// <summary>
        /// Owns the cached row list; DatabaseStack reaches it through the table's Delegate property
        /// to sort it.
        /// </summary>
        private sealed class PathSettings : NSTableViewDelegate
        {
            private static string _lastColumnIdentifier;

            /// <summary>
            /// Read each time it is needed, because Sort replaces the underlying list with a new
            /// instance.
            /// </summary>
            public List<ConditionResolver> ConvertedSessions => _tableEntries;
            private List<ConditionResolver> _tableEntries;

            public PathSettings()
            {
                InitComponents();
            }

            private void InitComponents()
            {
                _tableEntries = new List<ConditionResolver>();

                ISessionSnapshot[] sessions = ComponentEditor.PingServer.GetAllStoredSessions();
                sessions.ToList().ForEach(new Action<ISessionSnapshot>(ConvertPingSession));
            }

            private void ConvertPingSession(ISessionSnapshot session)
            {
                ConditionResolver row = new ConditionResolver();

                row.Add(Strings.SessionListColumnOriginalName, session.Alias);
                row.Add(Strings.SessionListColumnTargetName, session.TargetIP);
                row.Add(Strings.SessionListColumnLocalStartTime, session.StartTime.ToLocalTime());
                row.Add(Strings.SessionListColumnLocalEndTime, session.EndTime.ToLocalTime());
                row.Add(Strings.SessionListColumnValidSamples, session.SampleCount);
                row.Add(Strings.SessionListColumnState, session.State);
                // The session ID is stored so the open and delete actions can find the session,
                // though ComponentSite defines no column for it.
                row.Add(Strings.SessionListColumnSessionID, session.SessionID);

                _tableEntries.Add(row);
            }

            public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn,
                                                  nint row)
            {
                // One reuse identifier serves every column, so any recycled text field is rebound
                // to the requested column's value.
                NSTextField view = tableView.MakeView(Strings.SessionListColumnMemberName, this) as NSTextField;
                if (view == null)
                {
                    view = new NSTextField();
                    view.Identifier = Strings.SessionListColumnMemberName;

                    view.Bordered = false;
                    view.Selectable = false;
                    view.Editable = false;
                    view.BackgroundColor = NSColor.Clear;
                }

                // The row index goes directly into the cached list, so the count GetRowCount
                // reports must not exceed this list's length.
                ConditionResolver sessionData = _tableEntries[(int)row];
                view.StringValue = sessionData.GetFormatted(tableColumn.Identifier);
                return view;
            }

            /// <summary>
            /// Orders the cached rows by the value under the descriptor's key, ascending or
            /// descending; the caller must reload the table afterwards.
            /// </summary>
            public void Sort(NSSortDescriptor selector)
            {
                if (selector.Ascending)
                {
                    try
                    {
                        _tableEntries = ConvertedSessions.OrderBy(row => row[selector.Key]).ToList();
                    }
                    catch (ArgumentException)
                    {
                        // If ordering by the raw values throws ArgumentException, the rows are
                        // ordered again by PackageResolver.dyh of the value cast to IPAddress. Any
                        // value that is not an IPAddress is passed as null.
                        _tableEntries = ConvertedSessions.OrderBy(row => PackageResolver.dyh(row[selector.Key] as System.Net.IPAddress)).ToList();
                    }
                }
                else
                {
                    try
                    {
                        _tableEntries = ConvertedSessions.OrderByDescending(row => row[selector.Key]).ToList();
                    }
                    catch (ArgumentException)
                    {
                        _tableEntries = ConvertedSessions.OrderByDescending(row => PackageResolver.dyh(row[selector.Key] as System.Net.IPAddress)).ToList();
                    }
                }
            }
        }
        
        /// <summary>
        /// Maps column names to raw session values; GetFormatted turns one value into cell text.
        /// </summary>
        internal sealed class ConditionResolver : Dictionary<string, object>
        {
            private static string _customEntryDeleteClause;

            public string GetFormatted(string key)
            {
                object sessState;
                if (TryGetValue(key, out sessState) == false)
                {
                    // A key not present in the row yields an empty cell rather than an exception.
                    return String.Empty;
                }

                if (sessState.GetType().Equals(typeof(DateTime)))
                {
                    // yyy prints the year with at least three digits, and each / becomes the
                    // current culture's date separator.
                    return String.Format("{0:dd/MM/yyy HH:mm:ss}", sessState);
                }

                return sessState.ToString();
            }
        }

        private sealed class ComponentSite
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private string _name;
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            private float _relativeWidth;

            private ComponentSite() {}

            public ComponentSite(string identifier, float relWidth = 1.0f)
            {
                Name = identifier;
                RelativeWidth = relWidth;
            }

            public string Name
            {
                get { return _name; }
                private set { _name = value; }
            }

            public float RelativeWidth
            {
                get { return _relativeWidth; }
                private set { _relativeWidth = value; }
            }

            /// <summary>
            /// Returns a new list of six columns on each call; the session ID has no column.
            /// </summary>
            public static List<ComponentSite> GetSessionTableColumns()
            {
                return new List<ComponentSite>()
                {
                    new ComponentSite(Strings.SessionListColumnOriginalName, 1.5f),
                    new ComponentSite(Strings.SessionListColumnTargetName, 1.2f),
                    new ComponentSite(Strings.SessionListColumnLocalStartTime, 1.4f),
                    new ComponentSite(Strings.SessionListColumnLocalEndTime, 1.4f),
                    new ComponentSite(Strings.SessionListColumnValidSamples, 0.5f),
                    new ComponentSite(Strings.SessionListColumnState, 0.75f)
                };
            }
        }

        private sealed class DatabaseStack : NSTableViewDataSource
        {
            /// <summary>
            /// Counts sessions freshly from the server on every call rather than using the
            /// delegate's cached list.
            /// </summary>
            public override nint GetRowCount(NSTableView tableView)
            {
                var srvr = ComponentEditor.PingServer;
                var list = srvr.GetAllStoredSessionsSlim();
                int sessions = list.Length;
                nint retval = sessions;
                return retval;
            }

            public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
            {
                List<NSSortDescriptor> sortElements;
                // The descriptors shared with the old set are dropped only when a previous sort
                // existed and the number of descriptors changed. Example: old {A}, new {B, A}: the
                // counts 1 and 2 differ and A is common, so only B remains.
                if (oldDescriptors != null && oldDescriptors.Any() && oldDescriptors.Count() != tableView.SortDescriptors.Count())
                {
                    IEnumerable<NSSortDescriptor> discardedElements = tableView.SortDescriptors.Intersect(oldDescriptors);

                    sortElements = new List<NSSortDescriptor>();
                    foreach (NSSortDescriptor sortDescriptor in tableView.SortDescriptors)
                    {
                        if (!discardedElements.Contains(sortDescriptor))
                        {
                            sortElements.Add(sortDescriptor);
                        }
                    }
                }
                else
                {
                    sortElements = tableView.SortDescriptors.ToList();
                }

                // Sorting uses just the first remaining descriptor; First throws
                // InvalidOperationException when none remain.
                var selector = sortElements.First();

                var del = tableView.Delegate as PathSettings;
                del.Sort(selector);

                tableView.ReloadData();
            }
        }

        #endregion
    }
}
