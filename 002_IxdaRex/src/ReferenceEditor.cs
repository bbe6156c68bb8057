/*
 * Keeps an ordered list of per-hop rows for a route to a target host, fills them with statistics
 * from a collector, and raises RowsChanged with only the rows whose values changed. Updates are
 * queued by host ID, or as a full refresh under key -1, and an AutoResetEvent is set each time. A
 * long-running loop started by Start waits on that event and drains the queue through
 * ProcessPendingUpdates, which queries the collector and passes the result to ApplyStats. Under
 * rowsLock, SyncRoute resizes the rows to match the route and RecalculateRows derives the overall
 * maximum, emptiness and each row's nearest usable neighbour averages. Nothing is applied until
 * SetCollector has been called, and GetTargetHost and HostHasTimegraph must be set before rows are
 * synced or recalculated.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class ReferenceEditor
	{
		/// <summary>
		/// One queued update: the time of the stats and an optional route of host IDs; a null Route
		/// means the host is expected to already have a row.
		/// </summary>
		public sealed class XmlFileSite
		{
			public DateTime StatDate { get; set; }
			public int [] Route { get; set; }
		}

		ControlSerializer colDefs;
		CancellationTokenSource statThreadCancel;
		ResourceSet context;
		ICollector collector;
		bool isEmpty;
		bool generationStarted;
		Func<IHost> getTargetHost;
		Func<IHost, bool> hostHasTimegraph;
		/// <summary>
		/// Pause before each wait on updateSignal; skipped when zero or when TimeRange.UncheckView
		/// is true.
		/// </summary>
		TimeSpan statUpdateDebounceWait = TimeSpan.FromMilliseconds(50d);
		CancellationTokenSource updateCancel = new CancellationTokenSource();
		/// <summary>
		/// Keyed by host ID, so a later update for the same host replaces the earlier one; key -1
		/// requests stats for all hosts.
		/// </summary>
		ConcurrentDictionary<int, XmlFileSite> pendingUpdates = new ConcurrentDictionary<int, XmlFileSite>(2, 200);
		List<TemplateTree> hopRows = new List<TemplateTree>();
		/// <summary>
		/// Guards hopRows while they are synced and recalculated; RowsChanged is raised only after
		/// the lock is released.
		/// </summary>
		object rowsLock = new object();
		float rowMaximum = 1f;
		/// <summary>
		/// Starts signalled, so the loop's first WaitOne returns at once.
		/// </summary>
		AutoResetEvent updateSignal = new AutoResetEvent(true);

		public ReferenceEditor(ResourceSet context, ControlSerializer colDefs)
		{
			this.context = context;
			ColDefs = colDefs;
		}

		public static float LastToTotalRatioCutoff = 0.005f;

		public EmulatorToken TimeRange
		{
			get { return context.bqp; }
		}

		public TimeSpan StatUpdateDebounceWait
		{
			get { return statUpdateDebounceWait; }
			set { statUpdateDebounceWait = value; }
		}
		
		public ControlSerializer ColDefs
		{
			get { return colDefs; }
			private set { colDefs = value; }
		}
		
		public Func<IHost> GetTargetHost
		{
			get { return getTargetHost; }
			set { getTargetHost = value; }
		}
		
		public Func<IHost, bool> HostHasTimegraph
		{
			get { return hostHasTimegraph; }
			set { hostHasTimegraph = value; }
		}
		
		public event Action<string> Message;
		
		public event ToolbarQueue HopSelected;
		
		public event NetworkInvoker RowsChanged;
		
		public event Action<Exception> ErrorOccurred;
		
		public DisplaySettings DisplaySettings
		{
			get { return context.bqm; }
		}
		
		public int RowCount
		{
			get { return hopRows.Count; }
		}
		
		public float Maximum
		{
			get { return rowMaximum; }
		}
		
		public bool IsEmpty
		{
			get { return isEmpty; }
		}
		
		/// <summary>
		/// The cancellation source is created before the task starts, because RunStatUpdateLoop
		/// reads the field when it begins.
		/// </summary>
		public void Start()
		{
			if (generationStarted) {
				throw new Exception("Generation already started");
			}

			generationStarted = true;
			statThreadCancel = new CancellationTokenSource();
			Task.Factory.StartNew(RunStatUpdateLoop, TaskCreationOptions.LongRunning);
		}
		
		/// <summary>
		/// The loop only notices cancellation after it next wakes, because this does not set
		/// updateSignal; Shutdown does.
		/// </summary>
		public void Stop()
		{
			generationStarted = false;
			statThreadCancel?.Cancel();
			statThreadCancel = PaneHelper.urlHeader;
		}
		
		public void SetCollector(ICollector collector)
		{
			this.collector = collector;
		}
		
		/// <summary>
		/// Compares IHost references, so a different object for the same host does not count as
		/// reached.
		/// </summary>
		public bool TargetReached
		{
			get { return RowCount > 0 && hopRows.Last().Host == GetTargetHost(); }
		}
		
		/// <summary>
		/// Returns the live list, not a copy, so callers see later changes and read it without
		/// rowsLock.
		/// </summary>
		public List<TemplateTree> GetRows()
		{
			return hopRows;
		}
		
		/// <summary>
		/// Header labels are right-aligned to the longest label: "Target Name:" has 12 characters,
		/// so "Target IP:" (10) gets two leading spaces. Table cells are right-aligned per column
		/// except the last, and trailing whitespace is trimmed from each line.
		/// </summary>
		public string GetTextReport()
		{
			var lines = new List<string>();
			var dateFormat = NetworkEventArgs.UncheckView(2252);

			var headerLines = new List<List<string>>
			{
				new List<string> { "Target Name:", GetTargetHost().PreferredName },
				new List<string> { "Target IP:", GetTargetHost().IPAddress.ToString() },
				new List<string> { "Generated:",
							TimeRange.DetachWindow.ToLocalTime().ToString(dateFormat) + NetworkEventArgs.UncheckView(87774) + TimeRange.GenerateIcon.ToLocalTime().ToString(dateFormat) }
			};

			var labelWidth = headerLines.Max(line => line[0].Length);
			lines.AddRange(headerLines.Select(line => line[0].PadLeft(labelWidth) + NetworkEventArgs.UncheckView(2032) + line[1]));
			lines.Add(string.Empty);

			var table = new List<List<string>>
			{
				new List<string> { "Hop", "Sent", "Avg", "Min", "Max", "Std Dev", "Route" }
			};

			table.AddRange(hopRows.Select(FormatRow));

			// Each column's width is its longest cell, header included.
			var columnWidths = table[0].Select((header, column) => table.Max(row => row[column].Length));

			lines.AddRange(table.Select(row => string.Join(NetworkEventArgs.UncheckView(123521),
				row.Select((cell, column) => column < row.Count - 1 ? cell.PadLeft(columnWidths.ElementAt(column)) : cell)).TrimEnd()));

			return string.Join(Environment.NewLine, lines);
		}
		
		public void UpdateRoute(int[] indices)
		{
			var needUpdate = new Dictionary<int, TemplateTree>();

			lock (rowsLock) {
				SyncRoute(indices, needUpdate);
			}

			if (RowsChanged != null) {
				if (needUpdate.Count > 0) {
					RowsChanged(RowCount, needUpdate, Maximum, IsEmpty);
				}
			}
		}
		
		/// <summary>
		/// Stats with no entries are ignored entirely, even when they carry a new route.
		/// </summary>
		public void ApplyStats(IRouteHostStats stats)
		{
			if (stats.Stats == null || stats.Stats.Length == 0)
				return;

			var needUpdate = new Dictionary<int, TemplateTree>();

			lock (rowsLock) {
				if (stats.RouteHosts != null) {
					SyncRoute(stats.RouteHosts, needUpdate);
				}

				for (var i = 0; i < hopRows.Count; i++) {
					var row = hopRows[i];
					// Rows match stats by HostID; if two stats share an ID, only the first is
					// used.
					var existingStat = stats.Stats.FirstOrDefault(stat => row.Host.HostID == stat.HostID);
					if (existingStat != null) {
						var changed = row.UncheckView(existingStat);
						if (changed) {
							needUpdate[i] = row;
						}
					}
				}

				RecalculateRows(needUpdate);
			}

			if (RowsChanged != null && needUpdate.Count > 0)
				RowsChanged(RowCount, needUpdate, Maximum, IsEmpty);
		}
		
		/// <summary>
		/// First pass finds the largest Maximum and whether every row has zero packets; an empty
		/// list gives maximum 0 and isEmpty true. Second pass hands each row its nearest earlier
		/// and later rows that have a non-NaN Average and some good packets, with the distance in
		/// hops. Example: averages [10, NaN, 30] with good packets give row 0 next=(2, 30), and row
		/// 1 other=(1, 10) and next=(1, 30).
		/// </summary>
		void RecalculateRows(Dictionary<int, TemplateTree> changes)
		{
			var maximum = 0f;
			var totalPacketCountOfAll = true;

			foreach (var row in hopRows) {

				if (row.Maximum > maximum) {
					maximum = row.Maximum;
				}

				if (row.TotalPacketCount > 0) {
					totalPacketCountOfAll = false;
				}
			}

			rowMaximum = maximum;
			isEmpty = totalPacketCountOfAll;

			for (var i = 0; i < RowCount; ++i)
			{
				var other = ProjectList.urlHeader;
				for (var j = i - 1; j >= 0; j--)
				{
					if(float.IsNaN(hopRows[j].Average))
						continue;
					
					if (hopRows[j].GoodPacketCount > 0)
					{
						other = new SolutionList(i - j, hopRows[j].Average);
						break;
					}
				}

				var next = ProjectList.urlHeader;
				var num = i + 1;
				while (num < RowCount)
				{
					if (!float.IsNaN(hopRows[num].Average))
					{
						if (hopRows[num].GoodPacketCount > 0)
						{
							next = new SolutionList(num - i, hopRows[num].Average);
							break;
						}
					}
					num++;
				}

				var isUpdate = false;
				if (hopRows[i].OrderMenu(other, next))
					isUpdate = true;

				if (hopRows[i].UncheckView(maximum))
					isUpdate = true;

				if (hopRows[i].UncheckView(totalPacketCountOfAll))
					isUpdate = true;

				// Calls HostHasTimegraph for every row, so it must be set.
				if (hopRows[i].RegisterFile(HostHasTimegraph(hopRows[i].Host)))
					isUpdate = true;

                if (isUpdate)
					changes[i] = hopRows[i];
			}
		}
		
		/// <summary>
		/// Trims or appends rows until their count equals the host array length; new rows get hop
		/// number RowCount + 1. Each row then receives its 1-based hop, its host, and whether that
		/// host is the target. The Maximum and isEmpty applied at the end are the previous values
		/// until RecalculateRows runs.
		/// </summary>
		void SyncRoute(int[] renew, Dictionary<int, TemplateTree> changes)
		{
			var hosts = collector.GetHosts(renew);
			var hostsLength = hosts.Length;

			while (RowCount > hostsLength) {
				hopRows.RemoveAt(RowCount - 1);
			}

			while (RowCount < hostsLength) {
				var newRow = new TemplateTree(RowCount + 1);
				newRow.UncheckView();
				hopRows.Add(newRow);
			}

			var targetHost = GetTargetHost();
			for (ushort i = 0; i < RowCount; i++) {
				var row = hopRows[i];
				var host = hosts[i];
				row.Collector = collector;
				var updated = row.UncheckView((ushort)(i + 1), host == targetHost, host);

				if (updated) {
					changes[i] = row;
				}
			}

			foreach (var row in hopRows) {
				row.UncheckView(Maximum);
				row.UncheckView(isEmpty);
			}
		}
		
		/// <summary>
		/// Stops at the first matching row that reports a change; a matching row that reports none
		/// lets the search go on to later rows.
		/// </summary>
		public void SetTimegraphEnabled(int host, bool timegraphEnabled)
		{
			Dictionary<int, TemplateTree> changes = null;

			lock (rowsLock) {
				for (var i = 0; i < hopRows.Count; i++) {
					if (hopRows[i].Host.HostID != host)
						continue;

					if (hopRows[i].OrderMenu(timegraphEnabled)) {
						changes = new Dictionary<int, TemplateTree> { { i, hopRows[i] } };
						break;
					}
				}
			}

			if (changes != null && RowsChanged != null)
				RowsChanged(RowCount, changes, Maximum, IsEmpty);
		}
		
		public void UpdateHostInfo(int host, string responseTimeout, string finishTtl)
		{
			Dictionary<int, TemplateTree> changes = null;

			lock (rowsLock) {
				for (var i = 0; i < hopRows.Count; i++) {
					if (hopRows[i].Host.HostID != host)
						continue;

					if (hopRows[i].RegisterQueue(responseTimeout, finishTtl)) {
						changes = new Dictionary<int, TemplateTree> { { i, hopRows[i] } };
						break;
					}
				}
			}

			if (changes != null && RowsChanged != null)
				RowsChanged(RowCount, changes, Maximum, IsEmpty);
		}
		
		/// <summary>
		/// Copies the rows under the lock and calls HostHasTimegraph outside it; the change indices
		/// refer to that copy.
		/// </summary>
		public void RefreshTimegraphs()
		{
			var changes = new Dictionary<int, TemplateTree>();
			var rows = new List<TemplateTree>();

			lock (rowsLock) {
				rows = hopRows.ToList();
			}

			for (var i = 0; i < rows.Count; i++) {
				var row = rows[i];
				if (row.RegisterFile(HostHasTimegraph(row.Host))) {
					changes.Add(i, row);
				}
			}

			if (changes.Count > 0 && RowsChanged != null)
				RowsChanged(RowCount, changes, Maximum, IsEmpty);
		}
		
		/// <summary>
		/// Takes a 0-based index and passes the 1-based hop number to the event.
		/// </summary>
		public void SelectHop(int index)
		{
			HopSelected(hopRows[index].Host, index + 1);
		}
		
		/// <summary>
		/// Returns 0 when the host is not on the route, since hop numbers start at 1.
		/// </summary>
		public int GetHop(IHost host)
		{
			foreach (var row in hopRows) {
				if (row.Host == host)
					return row.Hop;
			}

			return 0;
		}
		
		public void QueueHostUpdate(int hostId, DateTime date, int[] hosts)
		{
			pendingUpdates[hostId] = new XmlFileSite { StatDate = date, Route = hosts };
			updateSignal.Set();
		}
		
		/// <summary>
		/// Host-specific entries are dropped because a full update covers them.
		/// </summary>
		public void QueueFullUpdate(DateTime date)
		{
			pendingUpdates.Clear();
			pendingUpdates[-1] = new XmlFileSite { StatDate = date };
			updateSignal.Set();
		}
		
		/// <summary>
		/// Runs on the caller's thread, using updateCancel rather than the loop's token.
		/// </summary>
		public void UpdateAllNow(DateTime date)
		{
			QueueFullUpdate(date);
			UpdateNow();
		}
		
		public void UpdateNow()
		{
			ProcessPendingUpdates(updateCancel.Token);
		}
		
		/// <summary>
		/// Each entry is removed before use, so two drains never handle the same one. A -1 entry,
		/// or a host with no row and no route, switches to a full query; the loop breaks there and
		/// leaves later entries queued. The route comes from the entry with the latest StatDate:
		/// host 5 at t1 with route A and host 7 at t2 with no route give earliestDate t2 but keep
		/// route A.
		/// </summary>
		void ProcessPendingUpdates(CancellationToken cancel)
		{
			if (collector == null)
				return;

			var routeHosts = new List<int>();
			var tmp = pendingUpdates.ToArray();
			var earliestDate = DateTime.MinValue;
			var wantsAllStats = false;
			var routeToUpdateWith = ClientEditor.urlHeader;

			for (var i = 0; i < tmp.Length; i++) {
				var pending = tmp[i];
				if (pendingUpdates.TryRemove(pending.Key, out var removed)) {
					if (pending.Key == -1) {
						wantsAllStats = true;
						break;
					}

					routeHosts.Add(pending.Key);

					var row = hopRows.FirstOrDefault(r => r.Host.HostID == pending.Key);
					if (row == null && removed.Route == null) {
						wantsAllStats = true;
						break;
					}

					if (removed.StatDate > earliestDate) {
						earliestDate = removed.StatDate;

						if (removed.Route != null)
							routeToUpdateWith = removed.Route;
					}
				}
			}

			var endDate = context.bqp.GenerateIcon;
			var startDate = context.bqp.DetachWindow;
			IRouteHostStats result = EmulatorLayout.urlHeader;

			if (wantsAllStats) {
				result = collector.GetTraceStats(startDate, endDate, ColDefs.StatDefs.egu());
			} else if (routeHosts.Count > 0) {
				result = collector.GetTraceStatsByHostIDs(routeHosts.ToArray(), startDate, endDate, ColDefs.StatDefs.egu());
			}

			// Checked after the collector query, so a result that arrives after cancellation never
			// reaches the rows.
			var shouldCancel = cancel.IsCancellationRequested;
			if (shouldCancel)
				return;

			if (result != null) {
				result.SetStatDefs(ColDefs.StatDefs);
				// The queued route is used only when the result carries none of its own.
				if (result.RouteHosts == null) {
					result.RouteHosts = routeToUpdateWith;
				}

				ApplyStats(result);
			}
		}
		
		/// <summary>
		/// Because updateSignal is an AutoResetEvent, several Set calls made during the pause
		/// collapse into one wake, which batches updates. A closed collector ends the loop, while
		/// other exceptions go to ErrorOccurred and the loop continues.
		/// </summary>
		void StatUpdateLoop(CancellationTokenSource cancelTokenSource)
		{
			ActivatorList.ejr("Starting stat update thread");

			// Never set, so WaitOne just sleeps for the debounce time.
			var threadWaiter = new ManualResetEvent(false);
			while (!cancelTokenSource.IsCancellationRequested) {
				try {
					if (StatUpdateDebounceWait.Ticks > 0 && !TimeRange.UncheckView) {
						threadWaiter.WaitOne(StatUpdateDebounceWait);
					}

					updateSignal.WaitOne();
					if (cancelTokenSource.IsCancellationRequested) {
						return;
					}

					var noUpdatesToApply = collector == null || pendingUpdates.Count == 0;
					if (noUpdatesToApply)
						continue;

					var collectorIsClosed = collector.GetStatus() == Seldevel.Controller.CollectorStatus.Closed;
					if (collectorIsClosed) {
						return;
					}

					ProcessPendingUpdates(cancelTokenSource.Token);
				} catch (OperationCanceledException) {
					return;
				} catch (Exception ex) {
					ErrorOccurred(ex);
				}
			}
		}
		
		/// <summary>
		/// Setting the signal first wakes a loop blocked in WaitOne so it can see the cancellation
		/// and return.
		/// </summary>
		public void Shutdown()
		{
			updateSignal.Set();

			updateCancel.Cancel();
			statThreadCancel?.Cancel();
		}
		
		void RunStatUpdateLoop()
		{
			StatUpdateLoop(statThreadCancel);
		}
		
		/// <summary>
		/// NaN values print as "-"; "0.#" keeps at most one decimal, so 12.34 gives "12.3" and 12.0
		/// gives "12".
		/// </summary>
		static List<string> FormatRow(TemplateTree row)
		{
			var tmpl = new List<string>();

			tmpl.Add(row.Hop.ToString());
			tmpl.Add(row.TotalPacketCount.ToString());
			tmpl.Add(Math.Round(row.UncheckView).ToString());
			tmpl.Add(float.IsNaN(row.Minimum) ? "-" : row.Minimum.ToString("0.#"));
			tmpl.Add(float.IsNaN(row.Maximum) ? "-" : row.Maximum.ToString("0.#"));
			tmpl.Add(float.IsNaN(row.Average) ? "-" : row.Average.ToString("0.#"));
			tmpl.Add(string.Format("{0} ({1})", row.Host.PreferredName, PluginType.egp(row.Host.IPAddress)));

			return tmpl;
		}
	}
}
