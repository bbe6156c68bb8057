/*
 * Builds a two-column, headerless table that lists strings, each shown in a DatabaseProvider row
 * with a delete button beside it. The table keeps its own row list and serves it to AppKit through
 * a ConfigStream built from its private methods, so ReloadData must follow any change to that
 * list. A tracking area covering the bounds feeds mouse movement into HoveredRow, which marks
 * exactly one row as hovered; only the hovered row shows its delete button. Selecting a row raises
 * RowSelected with that row's text, and clicking a delete button removes the row and raises
 * RowRemoved.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    public sealed class ConfigTable : NSTableView
    {
        public event Action<string> RowSelected;

        public event Action<string> RowRemoved;

        public static float DefaultRowHeight;

        public static float RemoveColumnWidth;

        private NSTableColumn inputColumn;
        private NSTableColumn removeColumn;
        private NSTrackingArea trackingArea;
        private List<DatabaseProvider> rows;
        /// <summary>
        /// -1 means no row is hovered; it matches what GetRow returns for a point outside every
        /// row.
        /// </summary>
        private int hoveredRow = -1;
        public ConfigTable() : base()
        {
            rows = new List<DatabaseProvider>();

            IntercellSpacing = new CGSize(0, 0);
            RowHeight = 20f;

            inputColumn = new NSTableColumn(nameof(inputColumn));
            AddColumn(inputColumn);

            removeColumn = new NSTableColumn(nameof(removeColumn));
            AddColumn(removeColumn);

            HeaderView = null;

            trackingArea = CreateTrackingArea();
            AddTrackingArea(trackingArea);

            // The data source is given method references, so it always reads the current rows list
            // rather than a copy.
            Source = new ConfigStream(CreateRowView, CountRows, CreateCellView);
            Source.SelectionChanged += OnSelectionChanged;
        }

        private void OnSelectionChanged()
        {
			try
			{
				// SelectedRow is -1 when the selection becomes empty, and no event is raised then.
				if (SelectedRow >= 0)
				{
					RowSelected?.Invoke(rows[(int)SelectedRow].Input);
                }
            }
			catch (Exception e)
			{
				ProcessSite.Instance.IncreaseConfig(e);
            }
        }

        /// <summary>
        /// Hides the base property so the constructor can subscribe to ConfigStream's event without
        /// casting each time.
        /// </summary>
        private new ConfigStream Source
        {
            get => (ConfigStream)base.Source;
            set => base.Source = value;
        }

        public IReadOnlyList<DatabaseProvider> Rows => rows.AsReadOnly();

        /// <summary>
        /// Reuses existing row objects and only adds or trims at the end. For example, with 3 rows
        /// and 5 new strings, 2 providers are added and then all 5 receive new text. With 5 rows
        /// and 2 strings, the last 3 are dropped.
        /// </summary>
        public void SetRows(IList<string> newRows)
        {
            while (rows.Count > newRows.Count)
                rows.RemoveAt(rows.Count - 1);
            while (rows.Count < newRows.Count)
            {
                var provider = new DatabaseProvider();
                provider.DeleteButton.Activated += delegate
                {
					try
					{
						// The hovered index is saved before removal and reassigned afterwards, so
						// that the row that moves up into this position gets the hover styling.
						var current = HoveredRow;
						rows.Remove(provider);
						ReloadData();
						// Input is read after removal from the list; it is the removed provider's
						// own text.
						RowRemoved?.Invoke(provider.Input);
						HoveredRow = current;
					}
					catch (Exception e)
					{
						ProcessSite.Instance.IncreaseConfig(e);
                    }
                };
                rows.Add(provider);
            }

            for (int i = 0; i < newRows.Count; i++)
                rows[i].Input = newRows[i];
            ReloadData();
        }

        /// <summary>
        /// Fixes the delete column at 35 points and gives the rest to the text column. A
        /// 300-point-wide table gives a 265-point input column.
        /// </summary>
        public override void Layout()
        {
            removeColumn.Width = 35f;
            inputColumn.Width = this.Bounds.Width - 35f;
            base.Layout();
        }

        private NSView CreateCellView(NSTableColumn column, nint row)
        {
            var cell = rows[(int)row];
            // Only the two columns exist, so any column other than the input column gets the
            // delete button.
            if (column == inputColumn)
                return cell.TargetTextView;
            return cell.DeleteButton;
        }

        private NSTrackingArea CreateTrackingArea() => new NSTrackingArea(Bounds, NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited | NSTrackingAreaOptions.ActiveAlways, this, null);

        /// <summary>
        /// The tracking rectangle is fixed to Bounds when it is created, so it is rebuilt whenever
        /// AppKit asks, which keeps hover tracking in step with resizes.
        /// </summary>
        public override void UpdateTrackingAreas()
        {
            RemoveTrackingArea(trackingArea);
            trackingArea = CreateTrackingArea();
            AddTrackingArea(trackingArea);
        }

        public int HoveredRow
        {
            get => hoveredRow;
            // Sets Hover on every row, true only at the matching index. Assigning -1 clears hover
            // from all rows.
            set
            {
                hoveredRow = value;

                for (int i = 0; i < rows.Count; i++)
                    rows[i].Hover = (i == value);
            }
        }

        public override void MouseMoved(NSEvent theEvent)
        {
            var point = ConvertPointFromView(theEvent.LocationInWindow, null);
            var row = GetRow(point);
            HoveredRow = (int)row;
            base.MouseMoved(theEvent);
        }

        public override void MouseEntered(NSEvent theEvent)
        {
            var point = ConvertPointFromView(theEvent.LocationInWindow, null);
            var row = GetRow(point);
            HoveredRow = (int)row;
            base.MouseEntered(theEvent);
        }

        /// <summary>
        /// Hover is cleared only when the pointer is at or beyond an edge of the bounds, so exit
        /// events raised while still inside leave the hovered row as it is.
        /// </summary>
        public override void MouseExited(NSEvent theEvent)
        {
            var point = ConvertPointFromView(theEvent.LocationInWindow, null);
            if (point.X <= 0 || point.Y <= 0 || point.X >= this.Bounds.Width || point.Y >= this.Bounds.Height)
                HoveredRow = -1;
            base.MouseExited(theEvent);
        }

        private NSTableRowView CreateRowView(nint row)
        {
            return rows[(int)row];
        }

        private nint CountRows()
        {
            return rows.Count;
        }
    }
}
