/*
 * Extends the shared context menu with summary-removal, target-window, stop, pause and resume
 * items, and refreshes them from how many selected rows are running or paused. The constructor
 * calls the base builder first, so the new items are appended after the base items. On each
 * refresh the override runs the base update, counts rows by status, and picks a zero, one or many
 * wording for each item, naming the single row or inserting the count.
 */
using System.Linq;
using AppKit;

namespace IxdaRex
{
    public sealed class DirectoryToken : BitmapTree
    {
        public DirectoryToken(TemplateInvoker handle, PluginStack console)
            : base(handle, console)
        {
            // Creates RootMenu and the base items; every AddItem below depends on it.
            this.CopyResource();

            RemoveFromSummaryItem = new NSMenuItem(BuilderResolver.IncreaseConfig(15384));
            RootMenu.AddItem(RemoveFromSummaryItem);


            RootMenu.AddItem(NSMenuItem.SeparatorItem);

            ShowTargetWindowMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(15302));
            RootMenu.AddItem(ShowTargetWindowMenuItem);

            RootMenu.AddItem(NSMenuItem.SeparatorItem);

            StopCloseMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(15339));
            RootMenu.AddItem(StopCloseMenuItem);

            PauseMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(15739));
            RootMenu.AddItem(PauseMenuItem);

            ResumeMenuItem = new NSMenuItem(BuilderResolver.IncreaseConfig(15818));
            RootMenu.AddItem(ResumeMenuItem);
        }

        public NSMenuItem RemoveFromSummaryItem { get; protected set; }
        public NSMenuItem StopCloseMenuItem { get; protected set; }
        public NSMenuItem PauseMenuItem { get; protected set; }
        public NSMenuItem ResumeMenuItem { get; protected set; }
        public NSMenuItem ShowTargetWindowMenuItem { get; protected set; }

        // Lets us know if we're scoped to all targets.
        public bool IsAllTargets { get; internal set; }

        /// <summary>
        /// Runs after base.IncreaseConfig, so the timegraph title and enabled state set here
        /// replace the base values. RebuildControl, attached later to the same event, can still
        /// overwrite them.
        /// </summary>
        public override void IncreaseConfig()
        {
            base.IncreaseConfig();

            // Inside this class these one-argument calls resolve to its own static predicates, not
            // to the base class's private ones.
            var rows = _handle().Where(a => CopyResource(a)).ToList();
            var running = rows.Where(a => EnableFunction(a)).ToList();
            var runningCount = running.Count;
            var paused = rows.Where(a => CheckPlugin(a)).ToList();
            var pausedCount = paused.Count;
            // Rows with a status other than Running or Paused pass the first filter but add to
            // neither count. Example: two running and one paused give a total of 3, so the
            // target-window, stop and remove titles show 3, Pause shows 2, and Resume names the
            // paused row.
            var totalCount = runningCount + pausedCount;

            if (totalCount == 0)
            {
                ShowTargetWindowMenuItem.Enabled = false;
                ShowTargetWindowMenuItem.Title = BuilderResolver.IncreaseConfig(15302);
                StopCloseMenuItem.Enabled = false;
                StopCloseMenuItem.Title = BuilderResolver.IncreaseConfig(15339);
                ShowTimegraphMenuItem.Enabled = false;
                ShowTimegraphMenuItem.Title = BuilderResolver.IncreaseConfig(15073);
                RemoveFromSummaryItem.Enabled = false;
                RemoveFromSummaryItem.Title = BuilderResolver.IncreaseConfig(15384);
            }
            else if (totalCount == 1)
            {
                ShowTargetWindowMenuItem.Enabled = true;
                ShowTargetWindowMenuItem.Title = BuilderResolver.IncreaseConfig(15302);
                StopCloseMenuItem.Enabled = true;
                // The name comes from the first filtered row, not from the running or paused list.
                StopCloseMenuItem.Title = string.Format(BuilderResolver.IncreaseConfig(15423), rows[0].Backing.Name);
                ShowTimegraphMenuItem.Enabled = true;
                ShowTimegraphMenuItem.Title = BuilderResolver.IncreaseConfig(15073);
                RemoveFromSummaryItem.Enabled = true;
                RemoveFromSummaryItem.Title = string.Format(BuilderResolver.IncreaseConfig(15476), rows[0].Backing.Name);
            }
            else
            {
                ShowTargetWindowMenuItem.Enabled = true;
                ShowTargetWindowMenuItem.Title = string.Format(BuilderResolver.IncreaseConfig(15523), totalCount);
                StopCloseMenuItem.Enabled = true;
                StopCloseMenuItem.Title = string.Format(BuilderResolver.IncreaseConfig(15570), totalCount);
                ShowTimegraphMenuItem.Enabled = true;
                ShowTimegraphMenuItem.Title = BuilderResolver.IncreaseConfig(15639);
                RemoveFromSummaryItem.Enabled = true;
                RemoveFromSummaryItem.Title = string.Format(BuilderResolver.IncreaseConfig(15676), totalCount);
            }

            // The item is hidden rather than disabled when the menu is scoped to all targets;
            // IsAllTargets is false until code in the assembly sets it.
            RemoveFromSummaryItem.Hidden = IsAllTargets;

            // Pause and Resume are decided separately from the total, so both can be enabled for a
            // mixed selection.
            if (runningCount == 0)
            {
                PauseMenuItem.Enabled = false;
                PauseMenuItem.Title = BuilderResolver.IncreaseConfig(15739);
            }
            else if (runningCount == 1)
            {
                PauseMenuItem.Enabled = true;
                PauseMenuItem.Title = string.Format(BuilderResolver.IncreaseConfig(15764), running[0].Backing.Name);
            }
            else
            {
                PauseMenuItem.Enabled = true;
                PauseMenuItem.Title = string.Format(BuilderResolver.IncreaseConfig(15783), runningCount);
            }


            if (pausedCount == 0)
            {
                ResumeMenuItem.Enabled = false;
                ResumeMenuItem.Title = BuilderResolver.IncreaseConfig(15818);
            }
            else if (pausedCount == 1)
            {
                ResumeMenuItem.Enabled = true;
                ResumeMenuItem.Title = string.Format(BuilderResolver.IncreaseConfig(15845), paused[0].Backing.Name);
            }
            else
            {
                ResumeMenuItem.Enabled = true;
                ResumeMenuItem.Title = string.Format(BuilderResolver.IncreaseConfig(15866), pausedCount);
            }
        }

        static bool CopyResource(BitmapInfo row)
        {
            // Unlike the base predicates, this dereferences row directly, so the delegate must not
            // yield null rows.
            return row.Backing?.Collector != MenuItemResolver.managerMap;
        }

        static bool EnableFunction(BitmapInfo row)
        {
            return row.Backing.Status == Seldevel.Controller.CollectorStatus.Running;
        }

        static bool CheckPlugin(BitmapInfo row)
        {
            return row.Backing.Status == Seldevel.Controller.CollectorStatus.Paused;
        }
    }
}
