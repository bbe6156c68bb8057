/*
 * Serves string rows to a view-based table, mapping each column to the index of the row array it
 * shows, taken from its position in the list given at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;

namespace IxdaRex
{
    public sealed class QueueTable : NSTableViewSource
    {
        private Dictionary<NSTableColumn, int> columnIndexes;
        private IEnumerable<string[]> rows;

        public QueueTable(List<NSTableColumn> columns, IEnumerable<string[]> rows)
        {
            this.rows = rows;
            columnIndexes = new Dictionary<NSTableColumn, int>();

            for (int i = 0; i < columns.Count; ++i)
            {
                columnIndexes.Add(columns[i], i);
            }
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            string identifier = tableColumn.Identifier;
            // Reuses a recycled field for this column identifier when one exists and otherwise
            // creates and configures one. No text is set here.
            NSTextField view = (NSTextField)tableView.MakeView(identifier, this);

            if (view == null)
            {
                view = new NSTextField();
                view.Identifier = identifier;
                view.Bordered = false;
                view.Editable = false;
                view.Selectable = false;
                view.LineBreakMode = NSLineBreakMode.TruncatingTail;
                view.BackgroundColor = NSColor.Clear;
            }

            return view;
        }

        public override nint GetRowCount(NSTableView tableView)
        {
            return rows.Count();
        }

        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // For sources that are not lists, ElementAt walks the enumerable from the start, so
            // each cell costs time proportional to its row. The column at list position 2 reads
            // element [2] of the row array.
            return new NSString(rows.ElementAt((int)row)[columnIndexes[tableColumn]]);
        }
    }
}
