/*
 * A table view that builds one column per header, using the header text as both identifier and
 * title, and hands the columns and rows to a QueueTable source.
 */
using System.Collections.Generic;
using AppKit;

namespace IxdaRex
{
    public sealed class ServerTree : NSTableView
    {
        public List<NSTableColumn> Columns { get; private set; }

        public ServerTree(IEnumerable<string> headers, IEnumerable<string[]> rows)
        {
            Columns = new List<NSTableColumn>();

            foreach (string header in headers)
            {
                NSTableColumn column = new NSTableColumn(header);
                column.HeaderCell.StringValue = header;

                AddColumn(column);
                Columns.Add(column);
            }

            GridStyleMask = NSTableViewGridStyle.None;
            // The column list must be complete before this line, because the source fixes column
            // indexes when it is constructed.
            Source = new QueueTable(Columns, rows);
            AllowsColumnResizing = true;
        }
    }
}
