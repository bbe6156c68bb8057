/*
 * Drives a summary window that lists hosts and their collectors in a multi-select table, backed by
 * a PartitionInvoker view model built from the summary passed to the constructor. The view model
 * holds the items: rows are created from them, each item keeps its row in Tag, and
 * Handle(TargetItemChange) uses that Tag to update, add or remove rows. Context-menu commands and
 * row activation map the selected table entries back to view-model items by collector and host ID
 * before acting on them. Reorder requests are coalesced into one main-queue ReorderRows call.
 * Window layout, focus period, trace interval and visible time graphs are saved into and restored
 * from a WindowState.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreFoundation;
using Foundation;
using LocalizationResources;
using IxdaRex.Mac;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Settings;
using Seldevel.ViewModel;

namespace IxdaRex
{
    public sealed class BitmapTable : PackageFactory
    {
        /// <summary>
        /// Summary handed to the view model in CreateViewModel; it is assigned before that call
        /// because CreateViewModel reads it.
        /// </summary>
        private ISummary summary;
        /// <summary>
        /// Reorder guard: 0 when no reorder is pending, 1 while a ReorderRows call is queued or
        /// running. Handle(object) sets it by compare-exchange and ReorderRows clears it at the
        /// end.
        /// </summary>
        private int reorderQueued;
        private DirectoryToken contextMenu;

        public BitmapTable (ISummary summary)
        {
            this.summary = summary;
            CreateViewModel();
            base.DisablePlugin (MemoryCollection.timerPosition);
            AddRows();
            TableView.AllowsMultipleSelection = true;
            TableView.ClickOnStateChange += new MethodCollection.DatabaseScope (this.Handle);
            TableView.ClickOnColumnSortingChanged += new MethodCollection.DriveHelper (this.Handle);
            TableView.RowDataConsumed += new Action<ActionInfo> (this.Handle);
            contextMenu = new DirectoryToken (new TemplateInvoker (TableView.GetSelectedControls), TgvmCollection);
            contextMenu.ShowTargetWindowMenuItem.Activated += new EventHandler (OnShowTargetWindow);
            contextMenu.StopCloseMenuItem.Activated += new EventHandler (OnStopClose);
            // Pause shares the generic Handle(object, EventArgs) overload, which acts only on
            // running collectors.
            contextMenu.PauseMenuItem.Activated += new EventHandler (this.Handle);
            contextMenu.ResumeMenuItem.Activated += new EventHandler (OnResume);
            contextMenu.RemoveFromSummaryItem.Activated += new EventHandler (OnRemoveFromSummary);
            contextMenu.IsAllTargets = get_DisablePlugin().IsAllTargets;
            TableView.UpdateRightClickSubmenu ((BitmapTree)contextMenu);
            TimeGraphHolder.LiveSortTimeGraphs = false;
            UpdateTitle();
        }

        /// <summary>
        /// Every access goes through ResourceLayout.IncreaseConfig on the stored ViewModel, so
        /// callers get the PartitionInvoker view of it.
        /// </summary>
        public PartitionInvoker get_DisablePlugin()
        {
            return ResourceLayout.IncreaseConfig (ViewModel);
        }

        public void set_DisablePlugin (PartitionInvoker value)
        {
            ViewModel = value;
        }

        private void CreateViewModel()
        {
            set_DisablePlugin (new PartitionInvoker (ComponentEditor.PingServer, new Action<Action> (this.InvokeOnMainThread), summary, ano, ComponentEditor.GeneralSettings, ComponentEditor.SummaryColumnDefs, ComponentEditor.CurrentLicense.EffectiveMode));
            // Registers the main-queue dispatcher, a Handle overload as change callback and
            // RefreshSort as the sort callback; these later drive row updates and resorting.
            get_DisablePlugin().DeployCommand (new PartitionInvoker.PageInvoker (DispatchQueue.MainQueue.DispatchAsync), new PartitionInvoker.MethodSerializer (this.Handle), new Action (RefreshSort));
            get_DisablePlugin().dhi.AutoScroll = true;
            // The graph range starts in Custom mode with the focus and custom periods from ano;
            // DisablePlugin(WindowState) may switch the mode later.
            get_DisablePlugin().dhi.Mode = AddinFactory.RangeMode.Custom;
            get_DisablePlugin().dhi.DefaultFocusPeriod = ano.FocusPeriod;
            get_DisablePlugin().dhi.CustomPeriod = ano.GraphPeriod;
            get_DisablePlugin().SummaryRenamed += new DiskList (OnNameChanged);
            get_DisablePlugin().SortApplied += new PageSite (this.Handle);
            get_DisablePlugin().ConfigurationChanged += new Action<IConfigurationChangedArgs> (this.Handle);
            get_DisablePlugin().ebj();
        }

        private void AddRows()
        {
            IReadOnlyCollection<DeviceLayout> items = get_DisablePlugin().DeployCommand();

            foreach (DeviceLayout item in items) {
                // HasTimegraph is set before AddRow so the new row shows whether this host and
                // session already has a time graph.
                item.Info.HasTimegraph = TgvmCollection.ContainsHost (item.Host.HostID, item.IncreaseConfig);
                BitmapInfo row = TableView.AddRow (item.Info, get_DisablePlugin().dhv);
                // Tag keeps the row so Handle(TargetItemChange) can find it later without
                // searching the table.
                item.Tag = row;
            }
        }

        /// <summary>
        /// Copies the default client configuration's display settings into ano and applies them
        /// with FormatStub. When no configuration matches the default ID, an error built from a
        /// resource lookup and that ID is reported instead and nothing is applied.
        /// </summary>
        public override void IncreaseConfig()
        {
            int? windowId = null;
            string configId = ComponentEditor.PingServer.GetDefaultConfigID();
            IList<ClientConfiguration> configurations = ComponentEditor.SettingStorage.GetClientSettings().Configurations;
            ClientConfiguration configuration = ComponentEditor.SettingStorage.GetClientConfiguration (configId);
            if (configuration != null) {
                ano.CopyFrom (configuration.DisplaySettings);
                FormatStub();
            }
            else {
                ProcessSite.Instance.IncreaseConfig (new Exception (ConfigSet.IncreaseConfig (BuilderResolver.IncreaseConfig (12735), configId)), false, (NSWindow)null, (TaskCompletionSource<bool>)null, windowId);
            }
        }

        /// <summary>
        /// Pause handler: only collectors that are currently Running are passed on, so a mixed
        /// selection of running and paused rows pauses only the running ones. An exception stops
        /// the loop, leaving later selected rows untouched, and is reported rather than rethrown.
        /// </summary>
        private void Handle (object sender, EventArgs e)
        {
            try {
                IReadOnlyCollection<ActionInfo> selected = TableView.GetSelectedInfos();

                foreach (ActionInfo action in selected)
                    if (action.Collector.GetStatus() == CollectorStatus.Running) {
                        // Selected entries are resolved back to view-model items by collector and
                        // host ID; entries with no matching item are skipped.
                        DeviceLayout item = get_DisablePlugin().BatchBuildMenuItem (action.Collector.CollectorId, action.Host.HostID);

                        if (item != null)
                            get_DisablePlugin().BatchBuildMenuItem (item);
                    }
            }
            catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }

        /// <summary>
        /// Unlike pause and resume, every selected entry that resolves to an item is acted on,
        /// whatever its collector status.
        /// </summary>
        private void OnRemoveFromSummary (object sender, EventArgs e)
        {
            try {
                IReadOnlyCollection<ActionInfo> selected = TableView.GetSelectedInfos();

                foreach (ActionInfo action in selected) {
                    DeviceLayout item = get_DisablePlugin().BatchBuildMenuItem (action.Collector.CollectorId, action.Host.HostID);

                    if (item != null)
                        get_DisablePlugin().DeployCommand (item);
                }
            }
            catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }

        /// <summary>
        /// Mirror of the pause handler: only Paused collectors are passed to CloseTextFile.
        /// </summary>
        private void OnResume (object sender, EventArgs e)
        {
            try {
                IReadOnlyCollection<ActionInfo> selected = TableView.GetSelectedInfos();

                foreach (ActionInfo action in selected)
                    if (action.Collector.GetStatus() == CollectorStatus.Paused) {
                        DeviceLayout item = get_DisablePlugin().BatchBuildMenuItem (action.Collector.CollectorId, action.Host.HostID);

                        if (item != null)
                            get_DisablePlugin().CloseTextFile (item);
                    }
            }
            catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }

        /// <summary>
        /// Acts on every resolved selected item with no status check; errors are reported the same
        /// way as in the other menu handlers.
        /// </summary>
        private void OnStopClose (object sender, EventArgs e)
        {
            try {
                IReadOnlyCollection<ActionInfo> selected = TableView.GetSelectedInfos();

                foreach (ActionInfo action in selected) {
                    DeviceLayout item = get_DisablePlugin().BatchBuildMenuItem (action.Collector.CollectorId, action.Host.HostID);

                    if (item != null)
                        get_DisablePlugin().LoadToolbox (item);
                }
            }
            catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }

        /// <summary>
        /// Opens the target window for each resolved selected item through ComponentEditor, keyed
        /// by its RebuildControl value, the same value EnableFunction saves as the session ID.
        /// </summary>
        private void OnShowTargetWindow (object sender, EventArgs e)
        {
            try {
                IReadOnlyCollection<ActionInfo> selected = TableView.GetSelectedInfos();

                foreach (ActionInfo action in selected) {
                    DeviceLayout item = get_DisablePlugin().BatchBuildMenuItem (action.Collector.CollectorId, action.Host.HostID);

                    if (item == null)
                        continue;

                    ComponentEditor.IncreaseConfig (item.RebuildControl, true);
                }
            }
            catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }

        /// <summary>
        /// Called from the constructor and on every SummaryRenamed notification, so the window
        /// title follows the summary name.
        /// </summary>
        private void UpdateTitle()
        {
            Window.Title = get_DisablePlugin().Name;
        }

        private void Handle (DomainTable table, bool value)
        {
            get_DisablePlugin().DeployCommand (table, value);
        }

        /// <summary>
        /// Coalesces bursts of reorder requests: only the call that flips reorderQueued from 0 to 1
        /// queues ReorderRows, and later calls are dropped until ReorderRows clears the flag. Three
        /// requests in a row therefore produce one reorder.
        /// </summary>
        private void Handle (object sender)
        {
            if (Interlocked.CompareExchange (ref reorderQueued, 1, 0) == 0)
                DispatchQueue.MainQueue.DispatchAsync (new Action (ReorderRows));
        }

        /// <summary>
        /// The refresh touches TableView and the control panel, so it is posted to the main thread
        /// instead of running on the caller's thread.
        /// </summary>
        private void Handle (IConfigurationChangedArgs args)
        {
            base.BeginInvokeOnMainThread (new Action (RefreshSelection));
        }

        /// <summary>
        /// Snapshots the window for persistence: frame, splitter height, column layout, summary
        /// identity, trace interval, graph periods and the hosts worth restoring.
        /// </summary>
        public override WindowState EnableFunction()
        {
            WindowState state = new WindowState();
            SummaryWindowDetails details = new SummaryWindowDetails();
            state.WindowDetails = details;
            state.SplitterBarLocation = ContentViewController.View.TimeGraphHeight;
            state.WindowPosition = ContextSite.IncreaseConfig (Window.Frame);
            details.ColumnDisplayStates = TableView.SaveUserLayout();
            details.IsAllTargets = get_DisablePlugin().IsAllTargets;
            details.SummaryUniqueID = get_DisablePlugin().UniqueID;
            details.TraceInterval = ControlPanelController.TraceInterval.TotalMilliseconds;
            details.TimeGraphViewPeriod = GraphTemporals.CustomPeriod;

            // FocusPeriod also encodes the range mode: -1 means Custom, -2 means AllData, and any
            // other mode stores the focus period in milliseconds, so a 5 minute focus period is
            // saved as 300000. DisablePlugin(WindowState) decodes the same values.
            if (GraphTemporals.Mode == AddinFactory.RangeMode.Custom)
                details.FocusPeriod = -1.0;
            else if (GraphTemporals.Mode == AddinFactory.RangeMode.AllData)
                details.FocusPeriod = -2.0;
            else
                details.FocusPeriod = GraphTemporals.FocusPeriod.TotalMilliseconds;

            foreach (DeviceLayout item in get_DisablePlugin().DeployCommand()) {
                // Closed collectors and AdHoc-persisted sessions are not saved, so they are not
                // brought back on restore.
                if (item.Collector.GetStatus() == CollectorStatus.Closed || item.Collector.GetPersistenceMode() == SessionPersistenceMode.AdHoc)
                    continue;

                SummaryHostDetails hostDetails = new SummaryHostDetails();
                hostDetails.HostID = item.Host.HostID;
                hostDetails.SessionID = item.RebuildControl;
                hostDetails.ShowTimeGraph = TgvmCollection.ContainsHost (item.Host.HostID, item.IncreaseConfig);
                details.Items.Add (hostDetails);
            }

            return state;
        }

        /// <summary>
        /// Restores what EnableFunction saved. The frame and splitter are applied first, then the
        /// column layout, graph settings, trace interval and time graphs.
        /// </summary>
        public void DisablePlugin (WindowState state)
        {
            Window.SetFrame (ContextSite.RebuildControl (state.WindowPosition), true);
            ContentViewController.View.StoredTimeGraphHeight = state.SplitterBarLocation;
            // The stored height is set first and then copied into the live height, so both agree
            // after the restore.
            ContentViewController.View.TimeGraphHeight = ContentViewController.View.StoredTimeGraphHeight;
            TableView.RestoreUserLayout (state.WindowDetails.ColumnDisplayStates);
            SummaryWindowDetails details = ReferenceType.IncreaseConfig (state.WindowDetails);
            // A positive value restores Live mode with that many milliseconds, and -1 and -2
            // restore Custom and AllData. Zero or any other negative value leaves the current mode
            // unchanged.
            if (details.FocusPeriod > 0.0) {
                TimeSpan focusPeriod = TimeSpan.FromMilliseconds (details.FocusPeriod);
                GraphTemporals.Mode = AddinFactory.RangeMode.Live;
                GraphTemporals.FocusPeriod = focusPeriod;
            }
            else if (details.FocusPeriod == -1.0)
                GraphTemporals.Mode = AddinFactory.RangeMode.Custom;
            else if (details.FocusPeriod == -2.0)
                GraphTemporals.Mode = AddinFactory.RangeMode.AllData;

            // A zero TimeSpan means no period was saved, so the current custom period is kept.
            if (details.TimeGraphViewPeriod != default (TimeSpan))
                GraphTemporals.CustomPeriod = details.TimeGraphViewPeriod;

            ControlPanelController.IncreaseConfig (TimeSpan.FromMilliseconds (details.TraceInterval));
            IReadOnlyCollection<DeviceLayout> items = get_DisablePlugin().DeployCommand();

            // Only hosts saved with a visible time graph are considered. Each must match a current
            // item on both host ID and session; unmatched entries are ignored.
            foreach (SummaryHostDetails hostDetails in details.Items) {
                if (!hostDetails.ShowTimeGraph)
                    continue;

                DeviceLayout item = items.FirstOrDefault (x => x.Host.HostID == hostDetails.HostID && RegistrySerializer.IncreaseConfig (x.RebuildControl, hostDetails.SessionID));
                // The ContainsHost check keeps a graph that is already shown from being added a
                // second time.
                if (item != null && !TgvmCollection.ContainsHost (item.Host.HostID, item.IncreaseConfig)) {
                    get_DisablePlugin().DeployCommand (item.Host.HostID, item.IncreaseConfig);
                    item.Info.HasTimegraph = true;
                }
            }
        }

        /// <summary>
        /// After the base work, the control panel is refreshed from the current selection.
        /// </summary>
        public override void LoadToolbox()
        {
            base.LoadToolbox();
            Handle ((IEnumerable<ActionInfo>)TableView.GetSelectedInfos());
        }

        /// <summary>
        /// Toggles the time graph for a host and session: removes it if it is shown, otherwise asks
        /// the view model to add it.
        /// </summary>
        protected override void ExtractBitmap (IHost host, string sessionKey)
        {
            if (TgvmCollection.ContainsHost (host.HostID, sessionKey))
                TgvmCollection.RemoveHost (host.HostID, sessionKey);
            else
                get_DisablePlugin().DeployCommand (host.HostID, sessionKey);
        }

        protected override void CloseTextFile()
        {
            string target = ControlPanelController.TargetTextBoxController.Target;

            // Blank or whitespace-only targets are ignored.
            if (!string.IsNullOrWhiteSpace (target))
                Handle (target);
        }

        protected override void BatchBuildMenuItem (string target)
        {
            Handle (target);
        }

        /// <summary>
        /// Adds a trace target. Returns silently when the license is not entitled and shows a
        /// warning if the target cannot be parsed. Otherwise it resolves the address while a
        /// cancellable lookup dialog is offered, then adds the item through the view model.
        /// </summary>
        private async void Handle (string target)
        {
            if (!ComponentEditor.CurrentLicense.Entitled)
                return;

            ControlService service;

            try {
                service = ControlService.IncreaseConfig (target);
            }
            catch (NetworkConverter ex) {
                NSWindow window = Window;
                await ViewService.IncreaseConfig (window, LocalizationResources.Strings.InvalidTraceTarget, ex.Message, NSAlertStyle.Warning);
                return;
            }

            CancellationTokenSource cancellation = new CancellationTokenSource();
            Task<IPAddress> lookup = TextFile.ecv (service);
            // The lookup and the dialog race, and whichever task finishes first decides the path.
            // The dialog receives a 500 ms TimeSpan and the cancellation source.
            Task<bool> dialog = ViewService.IncreaseConfig (TimeSpan.FromMilliseconds (500.0), Window, cancellation, NSAlertStyle.Informational, LocalizationResources.Strings.DnsLookingUpTitle, ConfigSet.IncreaseConfig (LocalizationResources.Strings.DnsLookingUpMessage, service.RebuildControl), new FormEditor<bool>[] { FormEditor<bool>.IncreaseConfig (LocalizationResources.Strings.DnsCancelLookup, true) });
            // This initial address is kept when the dialog finishes before the lookup; the item is
            // then added with this value rather than a resolved one.
            IPAddress address = MemoryTree.managerMap;
            Task finished = await Task.WhenAny (lookup, dialog);

            // When the lookup wins, the dialog is cancelled. Awaiting the lookup then either
            // yields the address or throws PaneSettings, which is shown as a warning and stops the
            // add.
            if (finished == lookup) {
                cancellation.Cancel();

                try {
                    address = await lookup;
                }
                catch (PaneSettings ex) {
                    NSWindow window = Window;
                    await ViewService.IncreaseConfig (window, LocalizationResources.Strings.InvalidTraceTarget, ex.Message, NSAlertStyle.Warning);
                    return;
                }
            }

            PartitionInvoker viewModel = get_DisablePlugin();
            string name = service.RebuildControl;
            string hostname = service.Hostname;
            // Falls back to the server's default configuration ID when the view model has none.
            string configId = get_DisablePlugin().IncreaseConfig() ?? ComponentEditor.PingServer.GetDefaultConfigID();
            viewModel.DeployCommand (name, hostname, address, configId, get_DisablePlugin().CopyResource(), true);
            ControlPanelController.CopyResource();
            base.DisablePlugin (service);
        }

        /// <summary>
        /// Works out the control panel settings for the selection. The interval is kept only if
        /// every entry with a configuration ID has the same trace interval: intervals 1 s, 1 s and
        /// 2 s stay 1 s after two steps and become null at the third, and once null the interval
        /// stays null. Entries whose configuration ID is null are left out of both checks.
        /// </summary>
        private void Handle (IEnumerable<ActionInfo> actions)
        {
            if (!actions.Any())
                return;

            ActionInfo first = actions.First();
            string configId = first.Collector.GetConfigurationID();
            TimeSpan? interval = first.Collector.GetTraceInterval();
            foreach (ActionInfo action in actions) {
                string actionConfigId = action.Collector.GetConfigurationID();
                if (actionConfigId != null) {
                    // The first entry is compared against itself as well, so a single selection
                    // keeps its own interval unless that interval is null.
                    if (!interval.HasValue || interval.Value != action.Collector.GetTraceInterval())
                        interval = new TimeSpan?();
                    if (ToolbarDictionary.IncreaseConfig (configId, actionConfigId))
                        configId = MethodEditor.managerMap;
                }
            }
            // A mixed or missing interval is shown as TimeSpan.Zero. CheckPlugin skips the
            // write-back when it sees zero, so mixed intervals are never pushed to the collectors.
            if (!interval.HasValue)
                ControlPanelController.IncreaseConfig (TimeSpan.Zero);
            else
                ControlPanelController.IncreaseConfig (interval.Value);
            get_DisablePlugin().RebuildControl (configId);
            base.ConnectBookmark();
        }

        /// <summary>
        /// Row activation handler: opens the session of the activated entry, the same way Show
        /// Target Window does for a selection.
        /// </summary>
        private void Handle (ActionInfo action)
        {
            DeviceLayout item = get_DisablePlugin().BatchBuildMenuItem (action.Collector.CollectorId, action.Host.HostID);
            if (item != null)
                ComponentEditor.IncreaseConfig (item.RebuildControl, true);
        }

        /// <summary>
        /// Pushes the view model's trace interval to every selected collector, unless the control
        /// panel shows TimeSpan.Zero, the value Handle(IEnumerable&lt;ActionInfo&gt;) uses for
        /// mixed or missing intervals.
        /// </summary>
        protected override void CheckPlugin()
        {
            base.CheckPlugin();
            if (ControlPanelController.TraceInterval == TimeSpan.Zero)
                return;
            foreach (ActionInfo action in TableView.GetSelectedInfos())
                action.Collector.SetTraceInterval (get_DisablePlugin().CopyResource());
        }

        /// <summary>
        /// Applies the view model's configuration to every selected collector, but only when
        /// list.ConfigID matches a configuration known to the server; an unknown ID changes
        /// nothing.
        /// </summary>
        protected override void PublishReference (TextFileList list)
        {
            base.PublishReference (list);
            IBaseConfiguration configuration = ComponentEditor.PingServer.GetConfigurations().FirstOrDefault (x => RegistrySerializer.IncreaseConfig (x.ID, list.ConfigID));

            if (configuration != null)
                foreach (ActionInfo action in TableView.GetSelectedInfos())
                    action.Collector.SetConfiguration (get_DisablePlugin().IncreaseConfig());
        }

        /// <summary>
        /// Applies one view-model change to the table using the row cached in item.Tag. Updates,
        /// pauses and starts refresh HasTimegraph and redraw the existing row, and are skipped when
        /// the item has no row. Removals delete the row and the host's time graphs, and additions
        /// create a row and cache it; any other change type is ignored.
        /// </summary>
        private void Handle (TargetItemChange change)
        {
            DeviceLayout item = change.TargetItem;
            SummaryChangeType changeType = change.Change;
            BitmapInfo row = PageEditor.IncreaseConfig (item.Tag);

            if (changeType == SummaryChangeType.HostUpdated) {
                if (row != null) {
                    item.Info.HasTimegraph = TgvmCollection.ContainsHost (item.Host.HostID, item.IncreaseConfig);
                    row.RebuildControl (item.Info);
                }
            }
            else if (changeType == SummaryChangeType.HostRemoved) {
                TableView.Delete (item.Info);
                TgvmCollection.RemoveHost (change.TargetItem.Host);
            }
            else if (changeType == SummaryChangeType.HostAdded) {
                item.Info.HasTimegraph = TgvmCollection.ContainsHost (item.Host.HostID, item.IncreaseConfig);
                BitmapInfo newRow = TableView.AddRow (item.Info, get_DisablePlugin().dhv);
                item.Tag = newRow;
            }
            else if (changeType == SummaryChangeType.CollectorPaused) {
                if (row != null) {
                    item.Info.HasTimegraph = TgvmCollection.ContainsHost (item.Host.HostID, item.IncreaseConfig);
                    row.RebuildControl (item.Info);
                }
            }
            else if (changeType == SummaryChangeType.CollectorStarted && row != null) {
                item.Info.HasTimegraph = TgvmCollection.ContainsHost (item.Host.HostID, item.IncreaseConfig);
                row.RebuildControl (item.Info);
            }
        }

        /// <summary>
        /// Passes dhv to TableView.Pitch and then calls SortWindow on the view model. It is
        /// registered as the sort callback in CreateViewModel.
        /// </summary>
        private void RefreshSort()
        {
            TableView.Pitch (get_DisablePlugin().dhv);
            get_DisablePlugin().SortWindow();
        }

        /// <summary>
        /// base.DisablePlugin() runs before base.Close(). A failure in either is reported and not
        /// rethrown, so Close itself does not throw.
        /// </summary>
        public override void Close()
        {
            try {
                base.DisablePlugin();
                base.Close();
            }
            catch (Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }

        private void OnNameChanged (string oldName, string newName)
        {
            UpdateTitle();
        }

        /// <summary>
        /// Brings the table rows into the view model's item order by swapping, then restores each
        /// row's selection. Example: with rows [B, A, C] and items [A, B, C], at i = 0 A is found
        /// at index 1 and swapped, giving [A, B, C], and later positions already match. Positions
        /// before i are already final, so each found index is i or later.
        /// </summary>
        private void ReorderRows()
        {
            List<BitmapInfo> rows = TableView.Rows;
            // ToDictionary throws on duplicate Backing values, and the lookup below throws if an
            // item has no row, so rows and items must correspond one to one.
            Dictionary<ActionInfo, BitmapInfo> rowsByAction = rows.ToDictionary (row => row.Backing, row => row);
            ReadOnlyCollection<DeviceLayout> items = get_DisablePlugin().DeployCommand();
            // Selection is captured per row object before the swaps, because selection is checked
            // by index and would otherwise stay on the old positions.
            Dictionary<BitmapInfo, bool> selection = TableView.GetRowSelection();

            for (int i = 0; i < items.Count; ++i) {
                int index = TableView.Rows.IndexOf (rowsByAction[items[i].Info]);

                if (index >= 0 && index != i) {
                    BitmapInfo swapped = TableView.Rows[index];
                    TableView.Rows[index] = TableView.Rows[i];
                    TableView.Rows[i] = swapped;
                }
            }

            TableView.ReloadData();

            // After ReloadData, each index is compared with the selection its row had before and
            // is selected or deselected to match; selecting passes true so the existing selection
            // is extended.
            for (int i = 0; i < TableView.Rows.Count; ++i) {
                BitmapInfo row = TableView.Rows[i];
                bool isSelected = TableView.IsRowSelected (Database.IncreaseConfig (i));
                bool wasSelected = selection[row];

                if (isSelected != wasSelected) {
                    if (wasSelected)
                        TableView.SelectRow (Database.IncreaseConfig (i), true);
                    else
                        TableView.DeselectRow (Database.IncreaseConfig (i));
                }
            }

            // Clears the flag set in Handle(object), so the next reorder request can queue another
            // ReorderRows.
            Interlocked.Decrement (ref reorderQueued);
        }

        /// <summary>
        /// Posted from the configuration-changed handler; recomputes the control panel values from
        /// the current selection.
        /// </summary>
        private void RefreshSelection()
        {
            Handle ((IEnumerable<ActionInfo>)TableView.GetSelectedInfos());
        }
    }
}
