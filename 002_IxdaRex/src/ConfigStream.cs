/*
 * Adapts an NSTableView data source and delegate to three functions supplied by its owner: row
 * views, row count and cell views. Every override runs inside try/catch, passes any exception to
 * ProcessSite.Instance.IncreaseConfig, and then returns a fallback (null view or zero), so the
 * table keeps drawing. Row height is a fixed 20 points. Selection changes are forwarded through
 * SelectionChanged, which has no arguments, so listeners read the selected row from the table
 * itself.
 */
using System;
using AppKit;

namespace IxdaRex
{
    internal sealed class ConfigStream : NSTableViewSource
    {
        private Func<nint, NSTableRowView> getRowView;
        private Func<nint> getRowCount;
        private Func<NSTableColumn, nint, NSView> getViewForItem;

        /// <summary>
        /// Fired every time the row selection has changed.
        /// </summary>
        public event Action SelectionChanged;

        /// <summary>
        /// The three functions are stored as given and called on each table request; a null
        /// function would throw there and be caught, giving null or zero.
        /// </summary>
        public ConfigStream(Func<nint, NSTableRowView> getRowView, Func<nint> getRowCount, Func<NSTableColumn, nint, NSView> getViewForItem)
            : base()
        {
            this.getRowView = getRowView;
            this.getRowCount = getRowCount;
            this.getViewForItem = getViewForItem;
        }

        /// <summary>
        /// Whatever row view the function returns is used as is; here the owner can hand back a
        /// persistent row object instead of a fresh one.
        /// </summary>
        public override NSTableRowView GetRowView(NSTableView tableView, nint row)
        {
			try
			{
				return getRowView(row);
			}
			catch (Exception e)
			{
				ProcessSite.Instance.IncreaseConfig(e);
            }
            return null;
        }

        public override nint GetRowCount(NSTableView tableView)
        {
			try
			{
				return getRowCount();
			}
			catch (Exception e)
			{
				ProcessSite.Instance.IncreaseConfig(e);
            }
            return 0;
        }

        public override nfloat GetRowHeight(NSTableView tableView, nint row)
        {
			try
			{
				return 20f;
			}
			catch (Exception e)
			{
				ProcessSite.Instance.IncreaseConfig(e);
            }
            return 0;
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
			try
			{
				return getViewForItem(tableColumn, row);
			}
			catch (Exception e)
			{
				ProcessSite.Instance.IncreaseConfig(e);
            }
            return null;
        }

        public override void SelectionDidChange(Foundation.NSNotification notification)
        {
			try
			{
				// The null check means no handler is needed; with none attached, a selection
				// change does nothing.
				SelectionChanged?.Invoke();
			}
			catch (Exception e)
			{
				ProcessSite.Instance.IncreaseConfig(e);
            }
        }
    }
}
