/*
 * Table view with one column per header, where each column's identifier and header title are that
 * header string. Its data comes from a SymbolConverter built from those columns and the rows.
 */
using AppKit;
using Foundation;
using System.Collections.Generic;
using System.Diagnostics;

namespace IxdaRex
{
	public sealed class WindowTree : NSTableView
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<NSTableColumn> columns;

		public WindowTree(IEnumerable<string> headers, IEnumerable<string[]> rows) : base()
		{
			// This list is kept in header order alongside the table's own columns and is passed to
			// the data source.
			Columns = new List<NSTableColumn>();

			foreach (string header in headers)
			{
				// Duplicate headers produce columns with the same identifier.
				NSTableColumn column = new NSTableColumn(header);
				column.HeaderCell.StringValue = header;
				AddColumn(column);
				Columns.Add(column);
			}

			GridStyleMask = NSTableViewGridStyle.None;
			Source = new SymbolConverter(Columns, rows);

			AllowsColumnResizing = true;
		}

		public List<NSTableColumn> Columns
		{
			get
			{
				return columns;
			}

			private set
			{
				columns = value;
			}
		}
	} /* WindowTree */
} /* IxdaRex */
