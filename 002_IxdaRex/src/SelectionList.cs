using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using Seldevel.Persistence;
using Seldevel.Controller;
using System.Threading.Tasks;
using IxdaRex.Mac;

namespace IxdaRex
{
    public sealed class SelectionList : NSViewController
    {
        NSTableView tableView;
        MenuItemProvider parent;

        public SelectionList ()
        {
            InitializeTable();
            LoadSessionsAsync();
        }

        public NSTableView TableView
        {
            get { return tableView; }
            private set { tableView = value; }
        }

        public MenuItemProvider Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        NSMenu CreateContextMenu ()
        {
            var menu = new OutlineResolver (null, SymbolEventArgs.addressHandle)
            { 
                AutoEnablesItems = false 
            };
            var openItem = new NSMenuItem(ContextTree.ReplaceRegistry (11910), delegate
            { 
                OpenSelected();
            }) 
            {
                Enabled = true,
                State = NSCellStateValue.Off
            };
            menu.AddItem(openItem);
            var deleteItem = new NSMenuItem(ContextTree.ReplaceRegistry (11919), delegate
            { 
                DeleteSelected();
            }) 
            {
                Enabled = true,
                State = NSCellStateValue.Off
            };
            menu.AddItem(deleteItem);
            var openAndAllocateItem = new NSMenuItem(ContextTree.ReplaceRegistry (11932), delegate
            { 
                OpenSelectedAndAllocateStream();
            }) 
            {
                Enabled = true,
                State = NSCellStateValue.Off
            };
            menu.AddItem(openAndAllocateItem);
            menu.AddItem(NSMenuItem.SeparatorItem);
            var enableDynDnsItem = new NSMenuItem(ContextTree.ReplaceRegistry (11945), delegate
            {
                SetDynDnsForSelected (true);
            });
            menu.AddItem(enableDynDnsItem);
            var disableDynDnsItem = new NSMenuItem(ContextTree.ReplaceRegistry (11994), delegate
            {
                SetDynDnsForSelected (false);
            });
            menu.AddItem(disableDynDnsItem);
            menu.ReplaceRegistry += delegate 
            { 
                var selected = GetSelectedSessions();
                bool anySelected = selected.Any();
                openAndAllocateItem.Enabled = anySelected;
                deleteItem.Enabled = anySelected;
                openItem.Enabled = anySelected;
                // The two DynDns items stay disabled unless at least one selected row has the
                // switch in the opposite state, so picking one only changes rows that would
                // actually flip.
                enableDynDnsItem.Enabled = selected.Any (row => row.DynDnsAvailable && row.DynDnsButton().State == NSCellStateValue.Off);
                disableDynDnsItem.Enabled = selected.Any (row => row.DynDnsAvailable && row.DynDnsButton().State == NSCellStateValue.On);
            };
            return menu;
        }

        void SetDynDnsForSelected (Boolean enabled)
        {
            // Only rows whose switch is not already in the target state are changed, so the
            // collector is only updated for rows that really change.
            var matching = GetSelectedSessions().Where (IsDynDnsAvailable).Where (row => row.DynDnsButton().State == (enabled ? NSCellStateValue.Off : NSCellStateValue.On));
            foreach (var row in matching)
            {
                row.DynDnsButton().State = enabled ? NSCellStateValue.On : NSCellStateValue.Off;
                // Changing State in code does not raise Activated, so the collector mode has to be
                // applied here by hand.
                ApplyDynDnsMode (row);
            }
        }

        public void DeleteSelected ()
        {
            // The list is taken before the loop, but the selection is read as indexes into that
            // same list, so removing rows while looping must not shift the indexes that are still
            // to be visited.
            var rows = ((SessionTableDelegate)TableView.Delegate).GetSessions();
            // Each session is deleted from storage first and only then removed from the in-memory
            // list, so a failing delete leaves the row in place.
            ForEachSelected (row =>
            {
                DatabaseResolver.PingServer.DeleteSession (row.Session.SessionID);
                rows.Remove (row);
            });
            TableView.ReloadData();
        }

        public void OpenSelectedAndAllocateStream ()
        {
            ForEachSelected (OpenSessionAndAllocateStream);
        }

        public void OpenSelected ()
        {
            ForEachSelected (OpenSession);
            // OpenSelected closes the list afterwards, while OpenSelectedAndAllocateStream leaves
            // it open.
            Parent.ExitOptions();
        }

        public void Dismiss ()
        {
            Parent.ExitOptions();
        }

        void ForEachSelected (Action<SessionRow> action)
        {
            foreach (var selectedRowAddress in GetSelectedSessions())
            {
                action (selectedRowAddress);
            }
        }

        SessionRow[] GetSelectedSessions ()
        {
            var rows = ((SessionTableDelegate)TableView.Delegate).GetSessions();
            // Selected indexes refer to the delegate's current order, which changes after every
            // Sort, so rows are looked up here and never cached.
            var selected = TableView.SelectedRows.Select (index => rows[(int)index]).ToArray();
            return selected;
        }

        void ShowAlert (String value)
        {
            var alert = new NSAlert
            {
                AlertStyle = NSAlertStyle.Informational,
                MessageText = String.Format (ContextTree.ReplaceRegistry (12045), value),
                InformativeText = ContextTree.ReplaceRegistry (12068)
            };
            alert.RunModal();
        }

        void InitializeTable()
        {
            TableView = new NSTableView();
            ColumnInfo.GetColumns().ForEach (AddColumn);
            TableView.Delegate = new SessionTableDelegate();
            TableView.DataSource = new SessionTableDataSource();
            TableView.UsesAlternatingRowBackgroundColors = true;
            TableView.AllowsMultipleSelection = true;
            TableView.Menu = CreateContextMenu();
            TableView.DoubleClick += OnDoubleClick;
        }

        void OnDoubleClick(object sender, EventArgs e)
        {
            var selectedRowIndex = TableView.ClickedRow;
            var allIpAddresses = ((SessionTableDelegate)TableView.Delegate).GetSessions();
            // ClickedRow is -1 when the double-click lands outside any row, such as on the header
            // or on empty space.
            if (selectedRowIndex != -1)
            {
                if (selectedRowIndex < allIpAddresses.Count)
                {
                    var selectedRowAddress = allIpAddresses[(int)selectedRowIndex];
                    DatabaseResolver.ReplaceRegistry(selectedRowAddress.Session.SessionID, null, true);
                }
            }
        }

        async Task LoadSessionsAsync()
        {
            // The stored sessions are read off the UI thread; the rows and the table are then
            // built after the await, back on the calling context.
            var sessions = await Task.Run(() => DatabaseResolver.PingServer.GetAllStoredSessions ().OrderByDescending(cur => cur.EndTime));
            var tableDelegate = (SessionTableDelegate)TableView.Delegate;
            var rows = sessions.Select(session => tableDelegate.AddSession(session)).ToList();
            // Only rows that have the switch get a handler; DynDnsButton would fail its cast on
            // the label that unavailable rows hold.
            rows.ForEach(HookDynDnsButton);
            TableView.ReloadData();
            // Setting the descriptors after the rows are loaded raises SortDescriptorsChanged,
            // which re-sorts the rows by end time in descending order, matching the order used in
            // the query above.
            TableView.SortDescriptors = new[] { new NSSortDescriptor(ContextTree.ReplaceRegistry (12172), false) };
        }

        void HookDynDnsButton (SessionRow row)
        {
            if (row.DynDnsAvailable)
            {
                var button = row.DynDnsButton();
                // A click flips State before Activated fires, so ApplyDynDnsMode reads the new
                // value.
                button.Activated += (object sender, EventArgs e) => ApplyDynDnsMode (row);
            }
        }

        void ApplyDynDnsMode (SessionRow row)
        {
            var button = row.DynDnsButton();
            var collectorId = DatabaseResolver.PingServer.GetCollectorIDBySessionID (row.Session.SessionID);
            var collector = DatabaseResolver.PingServer.GetCollectorByID (collectorId);
            // A session without a collector leaves the switch changed on screen, but nothing is
            // applied to a collector.
            if (collector != null)
            {
                collector.SetDynamicDnsMode (button.State == NSCellStateValue.On ? DynamicDnsMode.Auto : DynamicDnsMode.Disabled);
            }
        }

        static bool IsDynDnsAvailable (SessionRow row)
        {
            return row.DynDnsAvailable;
        }

        static void OpenSessionAndAllocateStream (SessionRow row)
        {
            DatabaseResolver.ReplaceRegistry (row.Session.SessionID, null, true);
            // The stream is only started when a controller is returned; the task it returns is not
            // awaited.
            TargetWindowController controller = DatabaseResolver.erj(false);
            if (controller != null)
            {
                var task = controller.AllocateStream (false);
            }
        }

        static void OpenSession (SessionRow row)
        {
            var controller = DatabaseResolver.ReplaceRegistry (row.Session.SessionID, null, true);
        }

        void AddColumn (ColumnInfo info)
        {
            var sortDescriptor = new NSSortDescriptor (info.Name, true);
            var column = new NSTableColumn (info.Name)
            {
                HeaderCell = { StringValue = info.Name },
                Width = ReferenceConverter.ReplaceRegistry(info.RelativeWidth),
                SortDescriptorPrototype = sortDescriptor
            };
            TableView.AddColumn(column);
        }

        sealed class SessionTableDelegate : NSTableViewDelegate
        {
            List<SessionRow> sessions = new List<SessionRow>();
            static Dictionary<String, int> columnIndices;

            public List<SessionRow> GetSessions ()
            {
                return sessions;
            }

            public SessionRow AddSession (ISessionSnapshot snapshot)
            {
                var row = new SessionRow (snapshot);
                sessions.Add (row);
                return row;
            }

            public override NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row)
            {
                // Guards against the table asking for a row index the current list no longer has.
                if (row >= sessions.Count)
                {
                    return null;
                }
                var sessionRow = sessions [(int)row];
                var view = sessionRow.GetView (tableColumn.Identifier);
                return view;
            }

            IComparable GetSortKey (SessionRow row, String key)
            {
                var snapshot = row.Session;
                if (key != null)
                {
                    if (columnIndices == null)
                    {
                        // Built once and shared by every instance because the field is static; the
                        // numbers only pick a case in the switch below.
                        columnIndices = new Dictionary<String, int>(7)
                        {
                            { ContextTree.ReplaceRegistry (12103), 0 },
                            { ContextTree.ReplaceRegistry (12122), 1 },
                            { ContextTree.ReplaceRegistry (12145), 2 },
                            { ContextTree.ReplaceRegistry (12172), 3 },
                            { ContextTree.ReplaceRegistry (12195), 4 },
                            { ContextTree.ReplaceRegistry (12206), 5 },
                            { ContextTree.ReplaceRegistry (12241), 6 }
                        };
                    }
                    int index;
                    if (columnIndices.TryGetValue (key, out index))
                    {
                        switch (index)
                        {
                            case 0:
                                // The target column sorts by the converted value of TargetIP, not
                                // by the displayed ToString text.
                                return DeviceConverter.eye (snapshot.TargetIP);
                            case 1:
                                return snapshot.Alias;
                            case 2:
                                return snapshot.StartTime;
                            case 3:
                                return snapshot.EndTime;
                            case 4:
                                return snapshot.State;
                            case 5:
                                // Rows with the switch sort by the switch state text and rows
                                // without it sort by their status text, so both kinds share one
                                // string ordering in this column.
                                return row.DynDnsAvailable ? row.DynDnsButton().State.ToString() : row.DynDnsStatus;
                            case 6:
                                return snapshot.SampleCount;
                        }
                    }
                }
                // Reached for a null key and for any key outside the seven known columns; a column
                // added to GetColumns also needs an entry in the dictionary and a case in the
                // switch, or sorting by it throws.
                throw new Exception (ContextTree.ReplaceRegistry (12256));
            }

            public void Sort (NSSortDescriptor descriptor)
            {
                // The sort keys are computed per row on every call, so a key lookup that misses
                // here throws out of OrderBy and leaves the list unsorted.
                sessions = (descriptor.Ascending ? GetSessions().OrderBy (row => GetSortKey (row, descriptor.Key)) : GetSessions().OrderByDescending (row => GetSortKey (row, descriptor.Key))).ToList();
            }
        }

        sealed class SessionRow
        {
            Dictionary<String, NSView> views = new Dictionary<String, NSView>();
            ISessionSnapshot session;
            /// <summary>
            /// Formed once from the culture that is current when the class is first used, with a
            /// separator between the short date and the short time.
            /// </summary>
            static readonly String dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + ContextTree.ReplaceRegistry (1941) + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            public String sampleCountFormat = ContextTree.ReplaceRegistry (12306);
            String dynDnsStatus;
            Boolean dynDnsAvailable;

            public ISessionSnapshot Session
            {
                get { return session; }
                private set { session = value; }
            }

            public String DynDnsStatus
            {
                get { return dynDnsStatus; }
                private set { dynDnsStatus = value; }
            }

            public Boolean DynDnsAvailable
            {
                get { return dynDnsAvailable; }
                private set { dynDnsAvailable = value; }
            }

            public SessionRow (ISessionSnapshot snapshot)
            {
                Session = snapshot;
                BuildViews();
            }

            public void BuildViews ()
            {
                var rows = new[]
                {
                    new[] { ContextTree.ReplaceRegistry (12122), Session.Alias }, 
                    new[] { ContextTree.ReplaceRegistry (12103), Session.TargetIP.ToString() }, 
                    new[] { ContextTree.ReplaceRegistry (12145), Session.StartTime.ToLocalTime().ToString (dateFormat) }, 
                    new[] { ContextTree.ReplaceRegistry (12172), Session.EndTime.ToLocalTime().ToString (dateFormat) }, 
                    new[] { ContextTree.ReplaceRegistry (12241), MenuProvider.ReplaceRegistry (sampleCountFormat, ((Int32)(Math.Round(Session.SampleCount / 10d) * 10d)).ToString()) },
                    new[] { ContextTree.ReplaceRegistry (12195), Session.State.ToString() }
                };
                foreach (var textBoxRow in rows)
                {
                    var label = CreateLabel (textBoxRow [0]);
                    label.StringValue = textBoxRow[1];
                    views [textBoxRow[0]] = label;
                }
                // The status text is always stored, but it is only shown when no switch can be
                // offered.
                bool available;
                DynDnsStatus = AssistantToken.ReplaceRegistry (Session, out available);
                DynDnsAvailable = available;
                NSView dynDnsView;
                if (available)
                {
                    NSButton button = new NSButton ();
                    button.SetButtonType (NSButtonType.Switch);
                    // The switch starts out matching the stored mode: on only when the mode is
                    // Auto.
                    button.State = Session.DynamicDnsMode == DynamicDnsMode.Auto ? NSCellStateValue.On : NSCellStateValue.Off;
                    button.Title = ContextTree.ReplaceRegistry (12293);
                    dynDnsView = button;
                }
                else
                {
                    var label = CreateLabel (ContextTree.ReplaceRegistry (12206));
                    label.StringValue = DynDnsStatus;
                    label.Enabled = false;
                    dynDnsView = label;
                }
                // Both branches store their view under the DynDns column identifier, so GetView
                // finds a view either way; only the switch can be cast to NSButton.
                views [ContextTree.ReplaceRegistry (12206)] = dynDnsView;
            }

            public NSView GetView (String identifier)
            {
                // Throws when the identifier has no view, so every column created in GetColumns
                // needs an entry in BuildViews.
                return views [identifier];
            }

            public NSButton DynDnsButton ()
            {
                return (NSButton)GetView (ContextTree.ReplaceRegistry (12206));
            }

            NSTextField CreateLabel (String identifier)
            {
                return new NSTextField
                { 
                    Identifier = identifier,
                    LineBreakMode = NSLineBreakMode.TruncatingTail, 
                    Bordered = false,
                    Selectable = false,
                    Editable = false, 
                    BackgroundColor = NSColor.Clear
                };
            }
        }

        sealed class ColumnInfo
        {
            String name;
            Single relativeWidth;

            /// <summary>
            /// The widths given in GetColumns go through ReferenceConverter before they become
            /// column widths.
            /// </summary>
            public ColumnInfo (String name, Single relativeWidth = 1f)
            {
                Name = name;
                RelativeWidth = relativeWidth;
            }

            public String Name
            {
                get { return name; }
                private set { name = value; }
            }

            public Single RelativeWidth
            {
                get { return relativeWidth; }
                private set { relativeWidth = value; }
            }

            public static List<ColumnInfo> GetColumns ()
            {
                return new List<ColumnInfo>() 
                {
                    new ColumnInfo (ContextTree.ReplaceRegistry (12122), 130),
                    new ColumnInfo (ContextTree.ReplaceRegistry (12103), 120),
                    new ColumnInfo (ContextTree.ReplaceRegistry (12206), 110),
                    new ColumnInfo (ContextTree.ReplaceRegistry (12145), 130), 
                    new ColumnInfo (ContextTree.ReplaceRegistry (12172), 130), 
                    new ColumnInfo (ContextTree.ReplaceRegistry (12241), 50), 
                    new ColumnInfo (ContextTree.ReplaceRegistry (12195), 70) 
                };
            }
        }

        sealed class SessionTableDataSource : NSTableViewDataSource
        {
            public override nint GetRowCount (NSTableView tableView)
            {
                return ((SessionTableDelegate)tableView.Delegate).GetSessions().Count;
            }

            public override void SortDescriptorsChanged (NSTableView tableView, NSSortDescriptor[] oldDescriptors)
            {
                List<NSSortDescriptor> descriptors;
                // When the descriptor count has changed, the ones also present before are dropped
                // so that only the newly clicked column is left to drive the sort. Otherwise the
                // full current list is used and its first entry wins.
                if (oldDescriptors != null && oldDescriptors.Any() && ((UInt32)tableView.SortDescriptors.Length != (UInt32)oldDescriptors.Length))
                {
                    var common = tableView.SortDescriptors.Intersect (oldDescriptors);
                    descriptors = new List<NSSortDescriptor>();
                    foreach (var nSSortDescriptor in tableView.SortDescriptors)
                    {
                        if (!common.Contains (nSSortDescriptor))
                        {
                            descriptors.Add (nSSortDescriptor);
                        }
                    }
                }
                else
                {
                    descriptors = tableView.SortDescriptors.ToList();
                }
                // First throws if nothing is left, for example when the new descriptors are all
                // ones that were already present.
                NSSortDescriptor first = descriptors.First();
                SessionTableDelegate tableDelegate = (SessionTableDelegate)tableView.Delegate;
                tableDelegate.Sort (first);
                // Sort replaces the delegate's list with a new one, so the table has to reload to
                // show the new order.
                tableView.ReloadData();
            }
        }
    }
}
