/*
 * Builds and refreshes a context menu over the rows returned by a supplied delegate, which is
 * called again for every refresh and click to get the current selection. CopyResource() must run
 * first: it creates RootMenu and every item, then hooks IncreaseConfig and RebuildControl to
 * RootMenu's IncreaseConfig event so titles and enabled states follow the selection. The
 * activation handlers act on the first row or on a filtered set of rows. They pass names and IPs
 * to ConfigScope, rename or re-resolve hosts through the row's collector, or add and remove view
 * models on the PluginStack.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;

namespace IxdaRex
{
    public abstract class BitmapTree
    {
        /// <summary>
        /// Invoked on every refresh and every click; its first element is treated as the primary
        /// selection.
        /// </summary>
        protected TemplateInvoker _handle;
        /// <summary>
        /// Receives the view-model create and remove calls made when the timegraph item is
        /// activated.
        /// </summary>
        protected PluginStack _console;

        public BitmapTree(TemplateInvoker handle, PluginStack console)
        {
            _handle = handle;
            _console = console;
        }

        public SymbolDesigner RootMenu { get; protected set; }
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
        public NetworkQueue ShowOnSummaryMenuSubMenu { get; protected set; }

        /// <summary>
        /// Null when the delegate yields no rows; it is re-evaluated on each read, so two reads can
        /// see different selections.
        /// </summary>
        public BitmapInfo SelectedRow => _handle().FirstOrDefault();

        /// <summary>
        /// Not idempotent: each call replaces RootMenu and every item and attaches handlers to the
        /// new menu. Both subclasses call it once in their constructors before appending their own
        /// items, because RootMenu is null until it runs.
        /// </summary>
        public void CopyResource()
        {
            // https://developer.apple.com/library/content/documentation/Cocoa/Conceptual/BindingsDeep/BindingsDeep.html

            RootMenu = new SymbolDesigner(null, TextFileOptions.managerMap);

            // The name and IP items start untitled; IncreaseConfig fills their titles from the
            // selected row on each refresh.
            NameMenuItem = new NSMenuItem();
            NameMenuItem.Submenu = NameMenuSubMenu = new NSMenu();
            RootMenu.AddItem(NameMenuItem);

            CopyNameMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(14961));
            CopyNameMenuItem.Activated += CheckPlugin;
            NameMenuSubMenu.AddItem(CopyNameMenuItem);

            EditNameMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(14980));
            EditNameMenuItem.Activated += DeployCommand;
            NameMenuSubMenu.AddItem(EditNameMenuItem);

            ReResolveNameMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(15005));
            ReResolveNameMenuItem.Activated += PublishReference;
            NameMenuSubMenu.AddItem(ReResolveNameMenuItem);


            IPMenuItem = new NSMenuItem();
            IPMenuItem.Submenu = IPMenuSubMenu = new NSMenu();
            RootMenu.AddItem(IPMenuItem);

            CopyIPMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(15058));
            CopyIPMenuItem.Activated += EnableFunction;
            IPMenuSubMenu.AddItem(CopyIPMenuItem);

            RootMenu.AddItem(NSMenuItem.SeparatorItem);

            ShowTimegraphMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(15073));
            // Resolves to the (object, EventArgs) overload of CopyResource, not to the
            // parameterless builder or the static row predicate.
            ShowTimegraphMenuItem.Activated += CopyResource;
            RootMenu.AddItem(ShowTimegraphMenuItem);


            RootMenu.AddItem(NSMenuItem.SeparatorItem);


            ShowOnSummaryMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(15108));
            // The summary submenu gets the same row delegate, so it sees the same selection as
            // this menu.
            ShowOnSummaryMenuItem.Submenu = ShowOnSummaryMenuSubMenu = new NetworkQueue(_handle);
            RootMenu.AddItem(ShowOnSummaryMenuItem);


            // Both handlers set ShowTimegraphMenuItem.Enabled, and RebuildControl is attached
            // second, so if handlers run in subscription order its value is the one left.
            // IncreaseConfig is virtual, so the delegate runs a subclass override.
            RootMenu.IncreaseConfig += IncreaseConfig;
            RootMenu.IncreaseConfig += RebuildControl;
        }

        /// <summary>
        /// Titles the name and IP items from the first row and enables the timegraph item only when
        /// a row exists. With no rows the titles become empty instead of keeping the previous row's
        /// text.
        /// </summary>
        public virtual void IncreaseConfig()
        {
            var row = SelectedRow;

            if (row != null)
            {
                NameMenuItem.Title = row.Backing.Host.PreferredName;
                IPMenuItem.Title = row.Backing.IPString;
                ShowTimegraphMenuItem.Enabled = true;
            }
            else
            {
                NameMenuItem.Title = string.Empty;
                IPMenuItem.Title = string.Empty;
                ShowTimegraphMenuItem.Enabled = false;
            }
        }

        public virtual void RebuildControl()
        {
            // Counts only rows that have a collector and a non-empty host, using the static
            // one-argument CopyResource predicate.
            var selectedRows = _handle().Where(a => CopyResource(a)).ToList();

            // With no qualifying rows the item is disabled and its title keeps whatever it had
            // before.
            if (selectedRows.Count == 0)
            {
                ShowTimegraphMenuItem.Enabled = false;
                return;
            }

            ShowTimegraphMenuItem.Enabled = true;

            // Only the first qualifying row chooses between the two wording pairs. For example, if
            // three rows are selected and the first has a timegraph, the multi-row title for that
            // case is used even when the other two have none.
            var hasAnyTimegraphs = selectedRows.FirstOrDefault()?.Backing?.HasTimegraph ?? false;

            if (hasAnyTimegraphs)
            {
                if (selectedRows.Count == 1)
                {
                    ShowTimegraphMenuItem.Title = BuilderResolver.IncreaseConfig(15153);
                }
                else
                {
                    ShowTimegraphMenuItem.Title = BuilderResolver.IncreaseConfig(15182);
                }
            }
            else
            {
                if (selectedRows.Count == 1)
                {
                    ShowTimegraphMenuItem.Title = BuilderResolver.IncreaseConfig(15213);
                }
                else
                {
                    ShowTimegraphMenuItem.Title = BuilderResolver.IncreaseConfig(15242);
                }
            }
        }

        /// <summary>
        /// Toggles timegraphs for the rows that pass the static EnableFunction predicate. If the
        /// first such row already has a timegraph, every one of them is removed from the
        /// PluginStack by host ID and collector ID; otherwise a view model is fetched or created
        /// for each.
        /// </summary>
        void CopyResource(object sender, EventArgs e)
        {
            try
            {
                var selectedRows = _handle().Where(a => EnableFunction(a));
                if (!selectedRows.Any())
                {
                    return;
                }

                var isShowing = true;
                var prop = selectedRows.FirstOrDefault();

                var hasAnyTimegraphs = prop?.Backing?.HasTimegraph ?? false;

                if (hasAnyTimegraphs)
                {
                    isShowing = false;
                }

                foreach (var row in selectedRows)
                {
                    if (isShowing)
                    {
                        _console.GetOrCreateViewModel(row.Backing.Host, row.Backing.Collector.CollectorId);
                    }
                    else
                    {
                        _console.RemoveHost(row.Backing.Host.HostID, row.Backing.Collector.CollectorId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are handed to ProcessSite.Instance and do not leave the event
                // handler; the other synchronous handlers do the same.
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        void EnableFunction(object sender, EventArgs e)
        {
            try
            {
                // Uses the first row without filtering; when there are no rows it does nothing.
                var ip = _handle().FirstOrDefault();

                if (ip != null)
                {
                    ConfigScope.IncreaseConfig(ip.Backing.IPString);
                }
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        void CheckPlugin(object sender, EventArgs e)
        {
            try
            {
                var ip = _handle().FirstOrDefault();

                if (ip != null)
                {
                    ConfigScope.IncreaseConfig(ip.Backing.Host.PreferredName);
                }
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        void PublishReference(object sender, EventArgs e)
        {
            try
            {
                var row = _handle().FirstOrDefault();

                // A collector is required, since the re-resolve request goes through the row's own
                // collector, keyed by host ID.
                if (row?.Backing?.Collector != null)
                {
                    row.Backing.Collector.ReResolveDnsName(row.Backing.Host.HostID);
                }
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        /// <summary>
        /// This is async void because it is an event handler. The row is read before the await, so
        /// the rename applies to the row selected at click time even if the selection changes while
        /// the prompt is open.
        /// </summary>
        async void DeployCommand(object sender, EventArgs e)
        {
            var row = _handle().FirstOrDefault();

            if (row?.Backing?.Collector == null)
            {
                return;
            }

            var type = await DirectoryEditor.IncreaseConfig(BuilderResolver.IncreaseConfig(15273), BuilderResolver.IncreaseConfig(6541), BuilderResolver.IncreaseConfig(4138), null, row.Backing.Host.PreferredName);

            // Declining the prompt leaves the host name unchanged; on acceptance the entered text
            // is passed straight to RenameHost.
            if (type.PromptAccepted)
            {
                row.Backing.Collector.RenameHost(row.Backing.Host.HostID, type.TextValue);
            }
        }

        /// <summary>
        /// A null row or backing gives false through the null-conditional chain before Host is
        /// touched.
        /// </summary>
        static bool CopyResource(BitmapInfo row)
        {
            return row?.Backing?.Collector != null && !row.Backing.Host.IsEmpty();
        }

        static bool EnableFunction(BitmapInfo row)
        {
            // Unlike the other predicate, this one does not require a non-empty host; it only
            // compares the collector with MenuItemResolver.managerMap.
            return row?.Backing?.Collector != MenuItemResolver.managerMap;
        }
    }
}
