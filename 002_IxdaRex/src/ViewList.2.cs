/*
 * Scroll view that builds a WindowTree table from headers and rows, makes it the scrolled document
 * and shows a vertical scroller. IncreaseConfig exposes the table's column list.
 */
using AppKit;
using Foundation;
using System.Collections.Generic;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class ViewList : NSScrollView
	{
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private WindowTree table;

		public ViewList(CGRect frame, IEnumerable<string> headers, IEnumerable<string[]> rows) : base(frame)
		{
			Table = new WindowTree(headers, rows);
			DocumentView = Table;
			HasVerticalScroller = true;
		}

		/// <summary>
		/// Returns the table's own list object, so any change made through it also shows in
		/// Table.Columns.
		/// </summary>
		public List<NSTableColumn> IncreaseConfig
		{
			get
			{
				return Table.Columns;
			}
		}

		public WindowTree Table
		{
			get
			{
				return table;
			}

			private set
			{
				table = value;
			}
		}
	} /* ViewList */
} /* IxdaRex */
