/*
 * Shows stored sessions in a multi-selection AppKit table and lets the user open, delete and
 * switch dynamic DNS on them from a context menu, by double-click or with per-row switches. The
 * constructor builds the table with its delegate, data source and menu, then starts loading
 * sessions in the background. SessionTableDelegate owns the list of SessionRow objects, and the
 * data source, the menu actions and the selection helpers all read that same list. Each SessionRow
 * prebuilds one view per column, keyed by the same identifiers the columns get in ColumnInfo, so
 * the delegate can hand out views by column identifier.
 */
using Foundation;
using System;
using AppKit;
using Seldevel.Persistence;
using System.Collections.Generic;
using Seldevel.Controller;
using System.Globalization;
using System.Threading.Tasks;
using System.Linq;

namespace IxdaRex
{
	public sealed class MenuItemManager : NSViewController
	{
		private NSTableView tableView;
		/// <summary>
		/// Must be set before AllocateOutline or RegisterPartition is called, since both forward to
		/// it without a null check.
		/// </summary>
		private BitmapContext parent;

		public NSTableView TableView
		{
			get
			{
				return tableView;
			}
			private set
			{
				tableView = value;
			}
		}

		public BitmapContext Parent
		{
			get
			{
				return parent;
			}
			set
			{
				parent = value;
			}
		}

		public MenuItemManager()
		{
			// The table and its delegate must exist before loading, because LoadSessionsAsync
			// casts TableView.Delegate to add rows.
			InitializeTableView();
			// The task is not awaited, so the constructor returns before any rows are present.
			LoadSessionsAsync();
		}

		private NSMenu CreateContextMenu()
		{
			NSMenuItem openItem;
			NSMenuItem deleteItem;
			NSMenuItem openInWindowItem;
			NSMenuItem enableDynDnsItem;
			NSMenuItem disableDynDnsItem;
			AssistantHelper nsMenu = new AssistantHelper(null, DeviceTree.filterAvailable)
			{
				AutoEnablesItems = false
			};
			openItem = new NSMenuItem(PluginSet.OrderAssistant(11625), (sender, e) => AllocateOutline())
			{
				Enabled = true,
				State = NSCellStateValue.Off
			};
			nsMenu.AddItem(openItem);
			deleteItem = new NSMenuItem(PluginSet.OrderAssistant(11634), (sender, e) => era())
			{
				Enabled = true,
				State = NSCellStateValue.Off
			};
			nsMenu.AddItem(deleteItem);
			openInWindowItem = new NSMenuItem(PluginSet.OrderAssistant(11647), (sender, e) => ProcessNetwork())
			{
				Enabled = true,
				State = NSCellStateValue.Off
			};
			nsMenu.AddItem(openInWindowItem);
			nsMenu.AddItem(NSMenuItem.SeparatorItem);
			enableDynDnsItem = new NSMenuItem(PluginSet.OrderAssistant(11660), (sender, e) => SetDynamicDns(true));
			nsMenu.AddItem(enableDynDnsItem);
			disableDynDnsItem = new NSMenuItem(PluginSet.OrderAssistant(11709), (sender, e) => SetDynamicDns(false));
			nsMenu.AddItem(disableDynDnsItem);
			// Recomputes every item from the current selection: the first three need at least one
			// selected row, and the two DNS items need a selected row whose switch is currently
			// off or on.
			nsMenu.OrderAssistant += () =>
			{
				SessionRow[] selected = GetSelectedRows();
				bool anySelected = selected.Any();
				openInWindowItem.Enabled = anySelected;
				deleteItem.Enabled = anySelected;
				openItem.Enabled = anySelected;
				enableDynDnsItem.Enabled = selected.Any(row => row.DynDnsAvailable && row.GetDynDnsButton().State == NSCellStateValue.Off);
				disableDynDnsItem.Enabled = selected.Any(row => row.DynDnsAvailable && row.GetDynDnsButton().State == NSCellStateValue.On);
			};
			return nsMenu;
		}

		/// <summary>
		/// Only flips rows whose switch is in the opposite state, e.g. enabled=true with two
		/// selected rows, one Off and one On, turns only the Off row On and applies the mode for
		/// that row alone.
		/// </summary>
		private void SetDynamicDns(bool enabled)
		{
			NSCellStateValue currentState = enabled ? NSCellStateValue.Off : NSCellStateValue.On;
			IEnumerable<SessionRow> rows = GetSelectedRows()
				.Where(row => row.DynDnsAvailable)
				.Where(row => row.GetDynDnsButton().State == currentState);
			foreach (SessionRow row in rows)
			{
				row.GetDynDnsButton().State = enabled ? NSCellStateValue.On : NSCellStateValue.Off;
				ApplyDynamicDnsMode(row);
			}
		}

		/// <summary>
		/// Deletes each selected session from storage and from the row list, then reloads so the
		/// table no longer shows them.
		/// </summary>
		public void era()
		{
			List<SessionRow> rows = ((SessionTableDelegate)TableView.Delegate).Rows;
			// The selection is copied into an array before the loop, so removing rows here does
			// not change which rows are visited.
			ForEachSelected(row =>
			{
				SelectionContext.PingServer.DeleteSession(row.Session.SessionID);
				rows.Remove(row);
			});
			TableView.ReloadData();
		}

		public void ProcessNetwork()
		{
			ForEachSelected(OpenSessionAndShow);
		}

		public void AllocateOutline()
		{
			ForEachSelected(OpenSession);
			Parent.AllocateOutline();
		}

		public void RegisterPartition()
		{
			Parent.AllocateOutline();
		}

		/// <summary>
		/// Takes a snapshot of the selected rows first, so the action may change the row list
		/// safely.
		/// </summary>
		private void ForEachSelected(Action<SessionRow> action)
		{
			SessionRow[] selected = GetSelectedRows();
			for (int i = 0; i < selected.Length; i++)
			{
				action(selected[i]);
			}
		}

		/// <summary>
		/// Selected indexes are looked up in the delegate's current Rows list, so that list must be
		/// in the same order as the displayed rows; Sort followed by ReloadData keeps them in step.
		/// </summary>
		private SessionRow[] GetSelectedRows()
		{
			List<SessionRow> rows = ((SessionTableDelegate)TableView.Delegate).Rows;
			return TableView.SelectedRows.Select(row => rows[(int)row]).ToArray();
		}

		private void InitializeTableView()
		{
			TableView = new NSTableView();
			ColumnInfo.CreateDefaultColumns().ForEach(AddColumn);
			TableView.Delegate = new SessionTableDelegate();
			TableView.DataSource = new SessionTableDataSource();
			TableView.UsesAlternatingRowBackgroundColors = true;
			TableView.AllowsMultipleSelection = true;
			TableView.Menu = CreateContextMenu();
			TableView.DoubleClick += OnTableDoubleClick;
		}

		private void OnTableDoubleClick(object sender, EventArgs e)
		{
			nint clickedRow = TableView.ClickedRow;
			List<SessionRow> list = ((SessionTableDelegate)TableView.Delegate).Rows;
			// ClickedRow is -1 when the double-click was not on a row; the upper bound guards
			// against an index past the row list.
			if (clickedRow > -1)
			{
				if (clickedRow < list.Count)
				{
					SessionRow item = list[(int)clickedRow];
					SelectionContext.OrderAssistant(item.Session.SessionID, true);
				}
			}
		}

		private async Task LoadSessionsAsync()
		{
			// Fetching and ordering by EndTime, newest first, runs on a worker task.
			IOrderedEnumerable<ISessionSnapshot> sessionSnapshots = await Task.Run(() => SelectionContext.PingServer.GetAllStoredSessions().OrderByDescending(a => a.EndTime));
			SessionTableDelegate tableDelegate = (SessionTableDelegate)TableView.Delegate;
			List<SessionRow> rows = sessionSnapshots.Select(a => tableDelegate.AddSession(a)).ToList();
			rows.ForEach(AttachDynDnsHandler);
			TableView.ReloadData();
			// Marks the table as sorted descending on the column whose key GetSortValue maps to
			// EndTime, which matches the order the rows were loaded in.
			TableView.SortDescriptors = new NSSortDescriptor[] { new NSSortDescriptor(PluginSet.OrderAssistant(11887), false) };
		}

		private void AttachDynDnsHandler(SessionRow row)
		{
			// Rows without a switch have a plain label in that column, so there is nothing to
			// attach to.
			if (row.DynDnsAvailable)
			{
				NSButton nSButton = row.GetDynDnsButton();
				nSButton.Activated += (object sender, EventArgs e) => ApplyDynamicDnsMode(row);
			}
		}

		/// <summary>
		/// Maps the switch state to a mode, On to Auto and Off to Manual; if no collector is found
		/// for the session, nothing is applied and the switch keeps its new state.
		/// </summary>
		private void ApplyDynamicDnsMode(SessionRow row)
		{
			NSButton state = row.GetDynDnsButton();
			string str = SelectionContext.PingServer.GetCollectorIDBySessionID(row.Session.SessionID);
			Seldevel.Controller.ICollector icollector = SelectionContext.PingServer.GetCollectorByID(str);
			if (icollector != null)
			{
				icollector.SetDynamicDnsMode((state.State == NSCellStateValue.On ? DynamicDnsMode.Auto : DynamicDnsMode.Manual));
			}
		}

		private void AddColumn(ColumnInfo column)
		{
			// The sort key equals the column name, which is also the identifier that GetSortValue
			// and SessionRow views are keyed by.
			NSSortDescriptor nSSortDescriptor = new NSSortDescriptor(column.Name, true);
			NSTableColumn nSTableColumn = new NSTableColumn(column.Name);
			nSTableColumn.HeaderCell.StringValue = column.Name;
			// The width is used directly as the column width, not as a fraction.
			nSTableColumn.Width = column.RelativeWidth;
			nSTableColumn.SortDescriptorPrototype = nSSortDescriptor;
			TableView.AddColumn(nSTableColumn);
		}

		private static void OpenSessionAndShow(SessionRow row)
		{
			SelectionContext.OrderAssistant(row.Session.SessionID, true);
			IxdaRex.Mac.TargetWindowController controller = SelectionContext.ent(false);
			if (controller != null)
			{
				controller.ListForm(false);
			}
		}

		private static void OpenSession(SessionRow row)
		{
			SelectionContext.OrderAssistant(row.Session.SessionID, true);
		}

		private sealed class SessionTableDelegate : NSTableViewDelegate
		{
			/// <summary>
			/// Replaced by a new list on each Sort, so callers should read Rows again instead of
			/// keeping an old reference across a sort.
			/// </summary>
			private List<SessionRow> rows = new List<SessionRow>();

			public List<SessionRow> Rows
			{
				get
				{
					return rows;
				}
			}

			public SessionRow AddSession(ISessionSnapshot session)
			{
				SessionRow row = new SessionRow(session);
				rows.Add(row);
				return row;
			}

			public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
			{
				// Returns null for indexes past the list; GetView throws if the row has no view
				// for the column identifier.
				return row < Rows.Count ? Rows[(int)row].GetView(tableColumn.Identifier) : null;
			}

			/// <summary>
			/// Maps a column key to the value compared when sorting; a null key or a key matching
			/// none of the branches throws.
			/// </summary>
			private IComparable GetSortValue(SessionRow row, string key)
			{
				ISessionSnapshot sessionSnapshot = row.Session;
				if (key == null)
				{
					throw new Exception(PluginSet.OrderAssistant(11956));
				}
				if (ToolboxSite.OrderAssistant(key, PluginSet.OrderAssistant(11818)))
				{
					return (IComparable)PluginScope.euk(sessionSnapshot.TargetIP);
				}
				if (ToolboxSite.OrderAssistant(key, PluginSet.OrderAssistant(11837)))
				{
					return sessionSnapshot.Alias;
				}
				if (ToolboxSite.OrderAssistant(key, PluginSet.OrderAssistant(11860)))
				{
					return sessionSnapshot.StartTime;
				}
				if (ToolboxSite.OrderAssistant(key, PluginSet.OrderAssistant(11887)))
				{
					return sessionSnapshot.EndTime;
				}
				if (ToolboxSite.OrderAssistant(key, PluginSet.OrderAssistant(11910)))
				{
					return sessionSnapshot.State;
				}
				if (ToolboxSite.OrderAssistant(key, PluginSet.OrderAssistant(11921)))
				{
					// Rows with a switch sort by its state text, others by their status text, so
					// both kinds give a string.
					return (row.DynDnsAvailable ? row.GetDynDnsButton().State.ToString() : row.DynDnsStatus);
				}
				throw new Exception(PluginSet.OrderAssistant(11956));
			}

			/// <summary>
			/// Rebuilds the list ordered by the descriptor's key and direction; the caller must
			/// reload the table afterwards.
			/// </summary>
			public void Sort(NSSortDescriptor descriptor)
			{
				rows = (descriptor.Ascending
						? Rows.OrderBy(b => GetSortValue(b, descriptor.Key))
						: Rows.OrderByDescending(b => GetSortValue(b, descriptor.Key)))
					.ToList();
			}
		}

		private sealed class SessionRow
		{
			/// <summary>
			/// Built once per process from the current culture's short date and short time
			/// patterns.
			/// </summary>
			private static readonly string DateTimeFormat = ActionEditor.OrderAssistant(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, PluginSet.OrderAssistant(1882), CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern);

			private ISessionSnapshot session;

			private string dynDnsStatus;

			private bool dynDnsAvailable;

			/// <summary>
			/// One view per column identifier; BuildViews fills all seven identifiers used by
			/// CreateDefaultColumns.
			/// </summary>
			private Dictionary<string, NSView> views = new Dictionary<string, NSView>();

			public ISessionSnapshot Session
			{
				get
				{
					return session;
				}
				private set
				{
					session = value;
				}
			}

			public string DynDnsStatus
			{
				get
				{
					return dynDnsStatus;
				}
				private set
				{
					dynDnsStatus = value;
				}
			}

			public bool DynDnsAvailable
			{
				get
				{
					return dynDnsAvailable;
				}
				private set
				{
					dynDnsAvailable = value;
				}
			}

			public SessionRow(ISessionSnapshot session)
			{
				Session = session;
				BuildViews();
			}

			public void BuildViews()
			{
				string[][] fields = new string[][] {
					new string[] { PluginSet.OrderAssistant(11837), this.Session.Alias },
					new string[] { PluginSet.OrderAssistant(11818), this.Session.TargetIP.ToString() },
					new string[] { PluginSet.OrderAssistant(11860), this.Session.StartTime.ToLocalTime().ToString(DateTimeFormat) },
					new string[] { PluginSet.OrderAssistant(11887), this.Session.EndTime.ToLocalTime().ToString(DateTimeFormat) },
					new string[] { PluginSet.OrderAssistant(11993), this.Session.SampleCount.ToString() },
					new string[] { PluginSet.OrderAssistant(11910), this.Session.State.ToString() }
				};
				for (int i = 0; i < fields.Length; i++)
				{
					string[] field = fields[i];
					string str = field[0];
					NSTextField nSTextField = CreateLabel(str);
					nSTextField.StringValue = field[1];
					// The label identifier is also the dictionary key, so GetView finds it by
					// column identifier.
					this.views[str] = nSTextField;
				}
				bool available;
				// The call returns the status text and, through the out parameter, whether a
				// switch is shown for this session.
				DynDnsStatus = ClientInvoker.OrderAssistant(Session, out available);
				DynDnsAvailable = available;
				NSView nSView;
				if (available)
				{
					NSButton nSButton = new NSButton();
					nSButton.SetButtonType(NSButtonType.Switch);
					// The initial switch state reflects the session's stored mode: Auto shows On,
					// anything else Off.
					nSButton.State = (Session.DynamicDnsMode == DynamicDnsMode.Auto ? NSCellStateValue.On : NSCellStateValue.Off);
					nSButton.Title = PluginSet.OrderAssistant(12008);
					nSView = nSButton;
				}
				else
				{
					// Without a switch the column shows a disabled label holding the status text.
					NSTextField nSTextField1 = CreateLabel(PluginSet.OrderAssistant(11921));
					nSTextField1.StringValue = this.DynDnsStatus;
					nSTextField1.Enabled = false;
					nSView = nSTextField1;
				}
				views[PluginSet.OrderAssistant(11921)] = nSView;
			}

			public NSView GetView(string identifier)
			{
				return views[identifier];
			}

			public NSButton GetDynDnsButton()
			{
				// Every caller in this class checks DynDnsAvailable first, so this is only reached
				// when the view is the switch.
				return DatabaseQueue.OrderAssistant(GetView(PluginSet.OrderAssistant(11921)));
			}

			private NSTextField CreateLabel(string identifier)
			{
				return new NSTextField()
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

		private sealed class ColumnInfo
		{
			private string name;

			private float relativeWidth;

			public string Name
			{
				get
				{
					return name;
				}
				private set
				{
					name = value;
				}
			}

			public float RelativeWidth
			{
				get
				{
					return relativeWidth;
				}
				private set
				{
					relativeWidth = value;
				}
			}

			public ColumnInfo(string name, float relativeWidth = 1f)
			{
				Name = name;
				RelativeWidth = relativeWidth;
			}

			public static List<ColumnInfo> CreateDefaultColumns()
			{
				return new List<ColumnInfo>() {
					new ColumnInfo(PluginSet.OrderAssistant(11837), 130f),
					new ColumnInfo(PluginSet.OrderAssistant(11818), 120f),
					new ColumnInfo(PluginSet.OrderAssistant(11921), 110f),
					new ColumnInfo(PluginSet.OrderAssistant(11860), 130f),
					new ColumnInfo(PluginSet.OrderAssistant(11887), 130f),
					new ColumnInfo(PluginSet.OrderAssistant(11993), 50f),
					new ColumnInfo(PluginSet.OrderAssistant(11910), 70f)
				};
			}
		}

		private sealed class SessionTableDataSource : NSTableViewDataSource
		{
			public override nint GetRowCount(NSTableView tableView)
			{
				return ((SessionTableDelegate)tableView.Delegate).Rows.Count;
			}

			public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
			{
				List<NSSortDescriptor> nSSortDescriptors;
				// When no old descriptors exist or the count is unchanged, for example toggling
				// the direction of the same column, the new list is used as it is.
				if (oldDescriptors == null || !oldDescriptors.Any() || oldDescriptors.Length == tableView.SortDescriptors.Length)
				{
					nSSortDescriptors = tableView.SortDescriptors.ToList();
				}
				else
				{
					// Otherwise only the descriptors that are new are kept: old [A], new [B, A]
					// gives [B], so the newly clicked column drives the sort.
					IEnumerable<NSSortDescriptor> sortDescriptors = tableView.SortDescriptors.Intersect(oldDescriptors);
					nSSortDescriptors = new List<NSSortDescriptor>();
					NSSortDescriptor[] sortDescriptors1 = tableView.SortDescriptors;
					for (int i = 0; i < sortDescriptors1.Length; i++)
					{
						NSSortDescriptor nSSortDescriptor = sortDescriptors1[i];
						if (!sortDescriptors.Contains(nSSortDescriptor))
						{
							nSSortDescriptors.Add(nSSortDescriptor);
						}
					}
				}
				// At least one descriptor must remain here, since First() is used.
				NSSortDescriptor nSSortDescriptor1 = nSSortDescriptors.First();
				((SessionTableDelegate)tableView.Delegate).Sort(nSSortDescriptor1);
				tableView.ReloadData();
			}
		}
	}
}
