/*
 * Adapts an NSTableView's data source and delegate callbacks to caller-supplied delegates. The
 * constructor stores eight callbacks, and each override forwards its arguments to the matching one
 * and returns its result unchanged. No other state is kept, so row count, views, heights,
 * selection and sorting all come from the caller. Each callback must be non-null before the table
 * invokes its override, since the forwarding does no null check.
 */
using System;

using AppKit;
using Foundation;

namespace IxdaRex
{
    public sealed class ConditionResolver : NSTableViewSource
    {
        /// <summary>
        /// These signatures mirror the NSTableViewSource overrides below, so callers can pass
        /// matching methods directly.
        /// </summary>
        public delegate NSView BookmarkManager(NSTableView tableView, NSTableColumn tableColumn, nint row);
        public delegate nint VectorStream(NSTableView tableView);
        public delegate nfloat ServerHelper (NSTableView tableView, nint row);
        public delegate NSTableRowView BuilderResolver(NSTableView tableView, nint row);
        public delegate bool TextFileAttribute(NSTableView tableView, nint row);
        public delegate void RegistrySettings(NSTableView tableView, NSSortDescriptor[] oldDescriptors);

        #region Objects and Members

        private BookmarkManager viewForItem;
        private VectorStream rowCount;
        private ServerHelper rowHeight;
        private TextFileAttribute selectRow;
        private BuilderResolver rowView;
        private RegistrySettings sortChanged;
        private Action selectionChanged;
        private Action selectionChanging;


        #endregion

        /// <summary>
        /// Arguments are stored by name, not position: getRowView is the fifth argument but feeds
        /// GetRowView, and nothing is validated here.
        /// </summary>
        public ConditionResolver(BookmarkManager getViewForItem, 
            VectorStream numberOfRows, ServerHelper getRowHeight, TextFileAttribute shouldSelectRow,
            BuilderResolver getRowView, RegistrySettings sortDescriptorChange, 
            Action selectionDidChange, Action selectionIsChanging) : base()
        {
            viewForItem = getViewForItem;
            rowCount = numberOfRows;
            rowHeight = getRowHeight;
            selectRow = shouldSelectRow;

            selectionChanged = selectionDidChange;

            selectionChanging = selectionIsChanging;
            rowView = getRowView;

            sortChanged = sortDescriptorChange;
        }


        #region Overrides

        /// <summary>
        /// Only the old descriptors are passed on; the callback reads the new ones from
        /// tableView.SortDescriptors.
        /// </summary>
        public override void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)   
        {
            sortChanged(tableView, oldDescriptors);
        }

        /// <summary>
        /// AppKit uses this count to bound the row indices it passes to the other callbacks.
        /// </summary>
        public override nint GetRowCount(NSTableView tableView)
        {
            return rowCount(tableView);
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            return viewForItem(tableView, tableColumn, row);
        }

        public override NSTableRowView GetRowView(NSTableView tableView, nint row)
        {
            return rowView(tableView, row);
        }

        public override nfloat GetRowHeight(NSTableView tableView, nint row)
        {
            return rowHeight(tableView, row);
        }

        /// <summary>
        /// Returning false lets AppKit refuse the click or keyboard move onto that row.
        /// </summary>
        public override bool ShouldSelectRow(NSTableView tableView, nint row)
        {
            return selectRow(tableView, row);
        }

        /// <summary>
        /// The notification is dropped, so the callback must query the table itself for the new
        /// selection.
        /// </summary>
        public override void SelectionDidChange(NSNotification notification)
        {
            selectionChanged();
        }

        public override void SelectionIsChanging(NSNotification notification)
        {
            selectionChanging();
        }
        #endregion

    }
}
