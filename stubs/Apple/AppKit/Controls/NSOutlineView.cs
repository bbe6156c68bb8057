// Stand-in for Apple's AppKit framework (the host; draws nothing): outline views and their data
// source and delegate. The rows are the items the data source gives, with the children of expanded
// items under them; selection is held and reported to the delegate.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public class NSOutlineView : NSTableView
	{
		readonly List<NSObject> items = new List<NSObject> ();
		readonly HashSet<NSObject> expanded = new HashSet<NSObject> ();
		NSOutlineViewDataSource dataSource;

		public NSOutlineView () { }

		public NSOutlineView (IntPtr handle) : base (handle) { }

		public new virtual NSOutlineViewDataSource DataSource {
			get => dataSource;
			set { dataSource = value; loaded = false; }
		}

		public new virtual NSOutlineViewDelegate Delegate { get; set; }

		public virtual NSObject ItemAtRow (nint row) => row >= 0 && row < RowCount ? items [(int) row] : null;

		// A null item stands for the root: its children are expanded.
		public virtual void ExpandItem (NSObject item, bool expandChildren)
		{
			if (dataSource == null)
				return;
			if (item == null) {
				for (nint i = 0; i < dataSource.GetChildrenCount (this, null); i++)
					Expand (dataSource.GetChild (this, i, null), expandChildren);
			} else {
				Expand (item, expandChildren);
			}
			NoteNumberOfRowsChanged ();
		}

		void Expand (NSObject item, bool expandChildren)
		{
			if (item == null || !dataSource.ItemExpandable (this, item))
				return;
			expanded.Add (item);
			if (expandChildren)
				for (nint i = 0; i < dataSource.GetChildrenCount (this, item); i++)
					Expand (dataSource.GetChild (this, i, item), true);
		}

		public virtual void ReloadItem (NSObject item, bool reloadChildren) => NoteNumberOfRowsChanged ();

		internal override nint CountRows ()
		{
			items.Clear ();
			if (dataSource != null)
				AddChildren (null);
			return items.Count;
		}

		void AddChildren (NSObject parent)
		{
			for (nint i = 0; i < dataSource.GetChildrenCount (this, parent); i++) {
				var child = dataSource.GetChild (this, i, parent);
				items.Add (child);
				if (child != null && expanded.Contains (child))
					AddChildren (child);
			}
		}

		// Cells are the delegate's business here: rows have no cell views.
		internal override NSView ViewForCell (NSTableColumn column, nint row) => null;

		internal override void OnSelectionDidChange (NSNotification notification)
			=> Delegate?.SelectionDidChange (notification);
	}

	public class NSOutlineViewDataSource : NSObject
	{
		public virtual nint GetChildrenCount (NSOutlineView outlineView, NSObject item) => 0;

		public virtual NSObject GetChild (NSOutlineView outlineView, nint childIndex, NSObject item) => null;

		public virtual bool ItemExpandable (NSOutlineView outlineView, NSObject item) => false;

		public virtual NSObject GetObjectValue (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;

		public virtual void SetObjectValue (NSOutlineView outlineView, NSObject theObject, NSTableColumn tableColumn, NSObject item) { }
	}

	public class NSOutlineViewDelegate : NSObject
	{
		public virtual NSCell GetCell (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => null;

		public virtual bool ShouldSelectItem (NSOutlineView outlineView, NSObject item) => true;

		public virtual bool ShouldEditTableColumn (NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item) => false;

		public virtual void SelectionDidChange (NSNotification notification) { }
	}
}
