// Stand-in for Apple's AppKit framework (the host; draws nothing): view-based tables, their
// columns, row views, header and the data source / delegate / source they ask. ReloadData asks the
// source for the row count, row views and cell views; selection is held and reported.
using System;
using System.Collections.Generic;
using System.Linq;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public enum NSTableColumnResizing
	{
		None = 0,
		Autoresizing = 1,
	}

	public enum NSTableViewColumnAutoresizingStyle
	{
		LastColumnOnly = 4,
	}

	[Flags]
	public enum NSTableViewGridStyle
	{
		None = 0,
	}

	public enum NSTableViewRowSizeStyle
	{
		Custom = 0,
	}

	public class NSTableView : NSControl
	{
		public static readonly NSString SelectionDidChangeNotification = new NSString ("NSTableViewSelectionDidChangeNotification");

		readonly List<NSTableColumn> columns = new List<NSTableColumn> ();
		// Selected rows, the most recently selected last.
		readonly List<nint> selection = new List<nint> ();
		readonly List<NSTableRowView> rowViews = new List<NSTableRowView> ();
		readonly List<NSView> reusableViews = new List<NSView> ();
		NSObject dataSource, tableDelegate;
		NSSortDescriptor [] sortDescriptors = new NSSortDescriptor [0];
		nint rowCount;
		internal bool loaded;

		public NSTableView () { }

		public NSTableView (IntPtr handle) : base (handle) { }

		// A source stands as both delegate and data source.
		public virtual NSTableViewSource Source {
			get => dataSource as NSTableViewSource ?? tableDelegate as NSTableViewSource;
			set { dataSource = tableDelegate = value; loaded = false; }
		}

		public virtual NSTableViewDelegate Delegate {
			get => tableDelegate as NSTableViewDelegate;
			set { tableDelegate = value; loaded = false; }
		}

		public virtual NSTableViewDataSource DataSource {
			get => dataSource as NSTableViewDataSource;
			set { dataSource = value; loaded = false; }
		}

		public virtual NSTableHeaderView HeaderView { get; set; } = new NSTableHeaderView ();

		public virtual nfloat RowHeight { get; set; } = 17;

		public virtual CGSize IntercellSpacing { get; set; } = new CGSize (3, 2);

		public virtual NSColor BackgroundColor { get; set; }

		public virtual bool AllowsColumnResizing { get; set; } = true;

		public virtual bool AllowsMultipleSelection { get; set; }

		public virtual bool UsesAlternatingRowBackgroundColors { get; set; }

		public virtual NSTableViewGridStyle GridStyleMask { get; set; }

		public virtual NSTableViewColumnAutoresizingStyle ColumnAutoresizingStyle { get; set; }

		public virtual NSTableViewRowSizeStyle RowSizeStyle { get; set; }

		// No mouse reaches the stand-in, so no row is ever clicked and DoubleClick never fires.
		public virtual nint ClickedRow => -1;

		public event EventHandler DoubleClick;

		public virtual NSTableColumn [] TableColumns () => columns.ToArray ();

		public virtual nint ColumnCount => columns.Count;

		public virtual void AddColumn (NSTableColumn tableColumn) => columns.Add (tableColumn);

		public virtual nint FindColumn (NSString identifier)
			=> columns.FindIndex (c => c.Identifier == identifier?.ToString ());

		public virtual void MoveColumn (nint oldIndex, nint newIndex)
		{
			var column = columns [(int) oldIndex];
			columns.RemoveAt ((int) oldIndex);
			columns.Insert ((int) newIndex, column);
		}

		public virtual void SizeLastColumnToFit ()
		{
			var visible = columns.Where (c => !c.Hidden).ToList ();
			if (visible.Count == 0)
				return;
			var others = visible.Take (visible.Count - 1).Sum (c => (double) c.Width + IntercellSpacing.Width);
			var width = Frame.Width - others - IntercellSpacing.Width;
			if (width > 0)
				visible [visible.Count - 1].Width = (nfloat) width;
		}

		public virtual nint RowCount {
			get {
				if (!loaded)
					ReloadData ();
				return rowCount;
			}
		}

		// Setting the descriptors tells the data source, with the ones they replaced.
		public virtual NSSortDescriptor [] SortDescriptors {
			get => sortDescriptors;
			set {
				var old = sortDescriptors;
				sortDescriptors = value ?? new NSSortDescriptor [0];
				if (dataSource is NSTableViewSource source)
					source.SortDescriptorsChanged (this, old);
				else
					(dataSource as NSTableViewDataSource)?.SortDescriptorsChanged (this, old);
			}
		}

		// Asks for the rows again and makes their row views and cell views, column by column.
		public virtual void ReloadData ()
		{
			loaded = true;
			reusableViews.Clear ();
			foreach (var rowView in rowViews) {
				reusableViews.AddRange (rowView.CellViews.Where (v => v?.Identifier != null));
				rowView.RemoveFromSuperview ();
			}
			rowViews.Clear ();
			rowCount = CountRows ();
			selection.RemoveAll (r => r >= rowCount);
			var width = Frame.Width > 0 ? Frame.Width : columns.Sum (c => (double) c.Width + IntercellSpacing.Width);
			nfloat y = 0;
			for (nint row = 0; row < rowCount; row++) {
				var height = HeightOfRow (row);
				var rowView = (tableDelegate as NSTableViewSource)?.GetRowView (this, row) ?? new NSTableRowView ();
				foreach (var old in rowView.CellViews)
					old?.RemoveFromSuperview ();
				rowView.CellViews.Clear ();
				rowView.Frame = new CGRect (0, y, (nfloat) width, height);
				nfloat x = 0;
				foreach (var column in columns) {
					var view = column.Hidden ? null : ViewForCell (column, row);
					rowView.CellViews.Add (view);
					if (view != null) {
						if (view is NSTextField field && (dataSource as NSTableViewSource)?.GetObjectValue (this, column, row) is NSObject value)
							field.ObjectValue = value;
						view.Frame = new CGRect (x, 0, column.Width, height);
						rowView.AddSubview (view);
					}
					if (!column.Hidden)
						x += column.Width + IntercellSpacing.Width;
				}
				rowView.Selected = selection.Contains (row);
				rowViews.Add (rowView);
				AddSubview (rowView);
				RowViewAdded (rowView, row);
				y += height + IntercellSpacing.Height;
			}
		}

		public virtual void NoteNumberOfRowsChanged () => ReloadData ();

		internal virtual nint CountRows ()
		{
			if (dataSource is NSTableViewSource source)
				return source.GetRowCount (this);
			return (dataSource as NSTableViewDataSource)?.GetRowCount (this) ?? 0;
		}

		internal virtual NSView ViewForCell (NSTableColumn column, nint row)
		{
			if (tableDelegate is NSTableViewSource source)
				return source.GetViewForItem (this, column, row);
			return (tableDelegate as NSTableViewDelegate)?.GetViewForItem (this, column, row);
		}

		nfloat HeightOfRow (nint row)
			=> (tableDelegate as NSTableViewSource)?.GetRowHeight (this, row) ?? RowHeight;

		public virtual void RowViewAdded (NSTableRowView rowView, nint row) { }

		// A cell view of the last load with this identifier, if one is left; otherwise null.
		public virtual NSView MakeView (string identifier, NSObject owner)
		{
			var view = reusableViews.FirstOrDefault (v => v.Identifier == identifier);
			if (view != null)
				reusableViews.Remove (view);
			return view;
		}

		public virtual nint GetRow (CGPoint point)
			=> rowViews.FindIndex (r => point.Y >= r.Frame.Y && point.Y < r.Frame.Bottom);

		public virtual nint SelectedRow => selection.Count == 0 ? -1 : selection [selection.Count - 1];

		public virtual NSIndexSet SelectedRows => NSIndexSet.FromArray (selection.OrderBy (r => (long) r).Select (r => (int) r).ToArray ());

		public virtual bool IsRowSelected (nint row) => selection.Contains (row);

		public virtual void SelectRow (nint row, bool byExtendingSelection)
			=> SelectRows (new NSIndexSet (row), byExtendingSelection);

		public virtual void SelectRows (NSIndexSet indexes, bool byExtendingSelection)
		{
			var rows = RowCount;
			var old = selection.ToList ();
			if (!byExtendingSelection)
				selection.Clear ();
			foreach (var index in indexes) {
				var row = (nint) (long) index;
				if (row < rows && !selection.Contains (row))
					selection.Add (row);
			}
			if (!old.SequenceEqual (selection))
				SelectionChanged ();
		}

		public virtual void DeselectRow (nint row)
		{
			if (selection.Remove (row))
				SelectionChanged ();
		}

		public virtual void DeselectAll (NSObject sender)
		{
			if (selection.Count == 0)
				return;
			selection.Clear ();
			SelectionChanged ();
		}

		void SelectionChanged ()
		{
			for (var row = 0; row < rowViews.Count; row++)
				rowViews [row].Selected = selection.Contains (row);
			OnSelectionDidChange (NSNotification.FromName (SelectionDidChangeNotification, this));
		}

		internal virtual void OnSelectionDidChange (NSNotification notification)
			=> (tableDelegate as NSTableViewSource)?.SelectionDidChange (notification);
	}

	public class NSTableColumn : NSObject
	{
		public NSTableColumn (string identifier) { Identifier = identifier; }

		public virtual string Identifier { get; set; }

		public virtual NSTableHeaderCell HeaderCell { get; set; } = new NSTableHeaderCell ();

		public virtual string HeaderToolTip { get; set; }

		public virtual nfloat Width { get; set; } = 100;

		public virtual bool Hidden { get; set; }

		public virtual bool Editable { get; set; } = true;

		public virtual NSTableColumnResizing ResizingMask { get; set; } = NSTableColumnResizing.Autoresizing;

		public virtual NSSortDescriptor SortDescriptorPrototype { get; set; }
	}

	public class NSTableRowView : NSView
	{
		public NSTableRowView () { }

		public NSTableRowView (IntPtr handle) : base (handle) { }

		// The cell views of this row by column (null where a column has none).
		internal readonly List<NSView> CellViews = new List<NSView> ();

		public virtual bool Selected { get; set; }

		public virtual NSView ViewAtColumn (nint column)
			=> column >= 0 && column < CellViews.Count ? CellViews [(int) column] : null;

		public virtual void DrawBackground (CGRect dirtyRect) { }

		public virtual void DrawSelection (CGRect dirtyRect) { }
	}

	public class NSTableHeaderView : NSView
	{
	}

	public class NSTableHeaderCell : NSTextFieldCell
	{
		public NSTableHeaderCell () { }

		public NSTableHeaderCell (string aString) : base (aString) { }

		public NSTableHeaderCell (IntPtr handle) : base (handle) { }
	}

	public class NSTableViewDataSource : NSObject
	{
		public virtual nint GetRowCount (NSTableView tableView) => 0;

		public virtual void SortDescriptorsChanged (NSTableView tableView, NSSortDescriptor [] oldDescriptors) { }
	}

	public class NSTableViewDelegate : NSObject
	{
		public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
	}

	// Delegate and data source in one.
	public class NSTableViewSource : NSObject
	{
		public virtual nint GetRowCount (NSTableView tableView) => 0;

		public virtual NSObject GetObjectValue (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;

		public virtual NSView GetViewForItem (NSTableView tableView, NSTableColumn tableColumn, nint row) => null;

		public virtual NSTableRowView GetRowView (NSTableView tableView, nint row) => null;

		public virtual nfloat GetRowHeight (NSTableView tableView, nint row) => tableView.RowHeight;

		public virtual bool ShouldSelectRow (NSTableView tableView, nint row) => true;

		public virtual void SelectionDidChange (NSNotification notification) { }

		public virtual void SelectionIsChanging (NSNotification notification) { }

		public virtual void SortDescriptorsChanged (NSTableView tableView, NSSortDescriptor [] oldDescriptors) { }
	}
}
