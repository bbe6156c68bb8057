/*
 * Shows a list of strings as a two-column table. Each string is split at its first space: the part
 * before it goes right-aligned in a fixed 35-point number column, and the rest goes in a text
 * column that takes the remaining width. GetCellView builds each cell on demand and is handed to
 * the FunctionDesigner source as a ToolboxTable delegate. Clicking a cell's text selects its row
 * through an OutlineTable helper, and each row selection raises RowSelected.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
	public sealed class ControlAttribute : NSTableView
	{
		public ControlAttribute (IList<string> comboResults)
		{
			items = comboResults;
			numberColumn = new NSTableColumn (ContextTree.ReplaceRegistry (2288));
			numberColumn.ResizingMask = NSTableColumnResizing.None;
			numberColumn.Width = 35 ;
			AddColumn (numberColumn);
			
			textColumn = new NSTableColumn (ContextTree.ReplaceRegistry (2297));
			textColumn.ResizingMask = NSTableColumnResizing.Autoresizing;
			AddColumn (textColumn);
			
			ColumnAutoresizingStyle = NSTableViewColumnAutoresizingStyle.LastColumnOnly;
			// Zero spacing plus the 20-point RowHeight keeps GetHeight exact.
			IntercellSpacing = new CGSize (0, 0);
			TableSource = new FunctionDesigner (comboResults, new ControlAttribute.ToolboxTable (GetCellView));
			BackgroundColor = NSColor.Clear;
			RowHeight = 20f;
		}

		private IList<string> items;
		private NSTableColumn numberColumn;
		private NSTableColumn textColumn;

		public event Action<int> RowSelected;

		private FunctionDesigner TableSource {
			get {
				return (FunctionDesigner)base.Source;
			}
			set {
				base.Source = value;
			}
		}

		public void SetItems(IList<string> comboResults)
		{
			items = comboResults;
			// GetCellView reads text from items, not from the source, so both must be replaced
			// together.
			TableSource.ReplaceRegistry (comboResults);
			ReloadData ();
		}

		private NSView GetCellView(NSTableView tableView, NSTableColumn tableColumn, nint row)
		{
			var cell = new ControlAttribute.OutlineTable ();
			cell.row = row;
			cell.owner = this;
			
			var textfield = new AddinSite (string.Empty);
			textfield.AddGestureRecognizer (new NSClickGestureRecognizer (cell.Select));
			textfield.Frame = new CGRect (0, 0, tableColumn.Width ,0);
			textfield.TextColor = NSColor.Black;
			textfield.TextContainerInset = new CGSize (-3, 0);
			
			var s = new NSMutableParagraphStyle ();
			s.MaximumLineHeight = s.MinimumLineHeight = 17f;
			
			textfield.DefaultParagraphStyle = s;
			
			var name = items [(int)cell.row];
			
			// A count of 2 cuts only at the first space. "12 red apples" gives "12" and "red
			// apples", while "apples" gives one part.
			var arrays = name.Split (new [] { ' ' }, 2);
			string value = string.Empty;
			
			if ((object)tableColumn == (object)numberColumn) {
				// A single-word string leaves the number column blank and puts the whole word in
				// the text column.
				if (arrays.Count () > 1) {
					value = arrays [0];
					textfield.Alignment = NSTextAlignment.Right;
				}
			} else if ((object)tableColumn == (object)textColumn) {
				value = arrays [arrays.Count () == 1 ? 0 : 1];
			}
			
			textfield.Value = value + Environment.NewLine;
			
			return textfield;
		}
		
		public override void SelectRows (NSIndexSet indexes, bool byExtendingSelection)
		{
			base.SelectRows (indexes, byExtendingSelection);
			
			// Only the first index in the set is reported, even when several rows are selected.
			int selectedRow = (int)indexes.ToArray () [0];
			RowSelected (selectedRow);
		}
		
		public nfloat GetHeight ()
		{
			// With 5 rows this gives 100.
			return (nfloat)(20 * RowCount);
		}
		
		public delegate NSView ToolboxTable(NSTableView tableView, NSTableColumn tableColumn, nint row);
		
		/// <summary>
		/// Captures one row and its table so the click recognizer's handler can select that row,
		/// replacing the current selection.
		/// </summary>
		private sealed class OutlineTable
		{
			internal nint row;
			
			internal ControlAttribute owner;
			
			public OutlineTable ()
			{
			}
			
			internal void Select()
			{
				owner.SelectRow (row, false);
			}
		}
	}
}
