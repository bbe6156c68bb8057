/*
 * Table view built from header strings and row arrays: one column per header, kept in Columns in
 * header order, with a ComponentDesigner source built from those columns and the rows.
 */
using AppKit;
using System.Collections.Generic;

namespace IxdaRex
{
	/// <summary>
	/// Custom cocoa table view
	/// </summary>
	public sealed class PluginStream : NSTableView
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private List<NSTableColumn> columns;

		public PluginStream(IEnumerable<string> headers, IEnumerable<string[]> rows)
		{
			Columns = new List<NSTableColumn>();
			foreach (string text in headers) {
				// Each header is both column identifier and title, so duplicate headers give
				// duplicate identifiers.
				var column = new NSTableColumn (text);
				column.HeaderCell.StringValue = text;
				AddColumn (column);
				Columns.Add (column);
			}

			GridStyleMask = NSTableViewGridStyle.None;
			Source = new ComponentDesigner ((IEnumerable<NSTableColumn>)Columns, rows);

			AllowsColumnResizing = true;
		}

		public List<NSTableColumn> Columns {
			get {
				return columns;
			}
			private set {
				columns = value;
			}
		}
	}
}
