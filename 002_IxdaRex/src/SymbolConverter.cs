/*
 * Serves a read-only table from rows of string arrays. Each column's position in the list passed
 * to the constructor selects the array element for that column. Views are reused by column
 * identifier or created as plain text fields, and cell text comes from GetObjectValue. Exceptions
 * go to ProcessSite.Instance.IncreaseConfig and yield null or zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;

namespace IxdaRex
{
    public sealed class SymbolConverter : NSTableViewSource
    {
        private Dictionary<NSTableColumn, int> columnIndexes;

        private IEnumerable<string[]> rows;

        public SymbolConverter(List<NSTableColumn> columns, IEnumerable<string[]> data)
        {
            rows = data;
            columnIndexes = new Dictionary<NSTableColumn, int>();
            // Index follows list order; a column listed twice makes Dictionary.Add throw here.
            for (int j = 0; j < columns.Count; j++)
            {
                columnIndexes.Add(columns[j], j);
            }
        }

        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
			try
			{
				var columnIdentifier = tableColumn.Identifier;

				// MakeView returns a reused view with this identifier when AppKit has one, and
				// null otherwise, which leads to a new field being created.
				var text = (NSTextField)tableView.MakeView(columnIdentifier, this);
				if (text == null)
				{
					text = new NSTextField();
					text.Identifier = columnIdentifier;
					text.Bordered = false;
					text.Editable = false;
					text.Selectable = false;
					text.LineBreakMode = NSLineBreakMode.TruncatingTail;
					text.BackgroundColor = NSColor.Clear;
				}

				return text;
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
				// Count() on a plain enumerable walks the whole sequence on each call.
				return ((int)rows.Count());
			}
			catch (Exception e)
			{
				ProcessSite.Instance.IncreaseConfig(e);
            }
            return 0;
        }

        public override NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
			try
			{
				// With columns [A, B], row 2 in column B returns element 1 of the third array. A
				// column missing from the map throws and yields null.
				return new NSString(rows.ElementAt((int)row)[columnIndexes[tableColumn]]);
            }
			catch (Exception e)
			{
				ProcessSite.Instance.IncreaseConfig(e);
            }
            return null;
        }
    }
}
