/*
 * Shows a list of strings as a popover menu. ViewDesigner builds a MenuHelper holding a
 * ConditionScope table, sizes the view from the table's row count, and wraps itself in an
 * NSPopover whose closing is left to ClosePopover. ConditionScope splits each string at its first
 * space: the part before it goes right-aligned in the first column and the rest goes in the
 * second, while a string with no space fills only the second column. VectorList counts the list
 * and hands cell creation to ConditionScope.GetCellView. A click on a cell selects its row,
 * SelectRows raises RowSelected, and ViewDesigner maps the index back to its string, raises
 * ItemSelected and closes the popover.
 */
using System;
using AppKit;
using System.Collections.Generic;
using CoreGraphics;

namespace IxdaRex
{
    public sealed class ViewDesigner : NSViewController
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NSPopover popover;
        /// <summary>
        /// The list is stored before LoadView runs because LoadView hands it to the table. LoadView
        /// is called here, so Popover exists as soon as construction finishes.
        /// </summary>
        public ViewDesigner(IList<string> dataSource)
        {
            items = dataSource;
            LoadView();
        }

        public NSPopover Popover
        {
            get
            {
                return popover;
            }

            private set
            {
                popover = value;
            }
        }

        /// <summary>
        /// Raised with the string of the clicked row.
        /// </summary>
        public event Action<string> ItemSelected;

        /// <summary>
        /// Raised just before the popover opens, and only when it was not already shown.
        /// </summary>
        public event Action PopoverShowing;

        /// <summary>
        /// 主视图
        /// </summary>
        public new MenuHelper View
        {
            get
            {
                // Typed root view, obtained by passing base.View through
                // BookmarkDesigner.IncreaseConfig.
                return BookmarkDesigner.IncreaseConfig(base.View);
            }
            set
            {
                base.View = value;
            }
        }

        public ConditionScope TableView
        {
            get
            {
                return View.TableView;
            }
        }

        public override void LoadView()
        {
            try
            {
                View = new MenuHelper();
                // The view is layer-backed with a clear background, so only the rows are drawn
                // over the popover.
                View.WantsLayer = true;
                View.Layer.BackgroundColor = NSColor.Clear.CGColor;
                // The table gets the same list instance that OnRowSelected later indexes.
                View.TableView = new ConditionScope(items);
                View.TableView.RowSelected += this.OnRowSelected;
                View.AddSubview(View.TableView);
                // Measured after the table is added. The size is a fixed width by the row count
                // times 20.
                var panelSize = View.GetContentSize();
                // The frame height is derived from the content height and
                // WindowLayout.IncreaseConfig(10) via LineFactory.IncreaseConfig.
                View.Frame = new CGRect(WindowLayout.IncreaseConfig(0), WindowLayout.IncreaseConfig(0), panelSize.Width, LineFactory.IncreaseConfig(panelSize.Height, WindowLayout.IncreaseConfig(10)));
                // Layout is called directly so the table has its frame before the popover is first
                // shown.
                View.Layout();
                Popover = new NSPopover();
                // With ApplicationDefined, the popover does not close on outside clicks, so
                // closing happens through ClosePopover.
                Popover.Behavior = NSPopoverBehavior.ApplicationDefined;
                Popover.ContentViewController = this;
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        private void OnRowSelected(int row)
        {
            // The row index maps straight into items, and the popover closes after every pick.
            ItemSelected(items[row]);
            ClosePopover();
        }

        public void ShowPopover(CGRect positioningRect, NSView positioningView, NSRectEdge preferredEdge)
        {
            // Makes sure PopoverShowing fires and the popover is shown only once per opening.
            if (!Popover.Shown)
            {
                if (PopoverShowing != null)
                {
                    PopoverShowing();
                }
                // Clears the previous selection so the list opens with no row highlighted.
                View.TableView.DeselectAll(View.TableView);
                Popover.Show(positioningRect, positioningView, preferredEdge);
            }
        }

        public void ClosePopover()
        {
            if (Popover.Shown)
            {
                Popover.Close();
            }
        }

        private IList<string> items;
    }

    public sealed class MenuHelper : NSView
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private ConditionScope tableView;

        public MenuHelper()
        {
        }

        public CGSize GetContentSize()
        {
            // The width is fixed by WindowLayout.IncreaseConfig(100), and the height follows the
            // table's row count.
            return new CGSize(WindowLayout.IncreaseConfig(100), TableView.GetContentHeight());
        }

        /// <summary>
        /// Flipped, so the table's offset of 5 in Layout is measured from the top.
        /// </summary>
        public override bool IsFlipped
        {
            get
            {
                bool result = default(bool);
                try
                {
                    result = true;
                }
                catch (Exception ex)
                {
                    ProcessSite.Instance.IncreaseConfig(ex);
                }

                return result;
            }
        }

        public ConditionScope TableView
        {
            get
            {
                return tableView;
            }
            set
            {
                tableView = value;
            }
        }

        public override void Layout()
        {
            try
            {
                var size = GetContentSize();
                // Places the table at WindowLayout.IncreaseConfig(0) across and
                // WindowLayout.IncreaseConfig(5) down, at the full content size.
                TableView.Frame = new CGRect(WindowLayout.IncreaseConfig(0), WindowLayout.IncreaseConfig(5), size.Width, size.Height);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
    }

    public sealed class ConditionScope : NSTableView
    {
        public ConditionScope(IList<string> data)
        {
            items = data;
            // The first column's identifier comes from a resource lookup. Its resizing mask ~None
            // sets every flag, and its width comes from the value 35.
            resourceColumn = new NSTableColumn(BuilderResolver.IncreaseConfig(3858));
            resourceColumn.ResizingMask = ~NSTableColumnResizing.None;
            resourceColumn.Width = WindowLayout.IncreaseConfig(35);
            AddColumn(resourceColumn);
            hostColumn = new NSTableColumn(BuilderResolver.IncreaseConfig(3867));
            // Only the last column autoresizes, so the second column takes up the spare width and
            // the first keeps its set width.
            hostColumn.ResizingMask = NSTableColumnResizing.Autoresizing;
            AddColumn(hostColumn);
            ColumnAutoresizingStyle = NSTableViewColumnAutoresizingStyle.LastColumnOnly;
            IntercellSpacing = new CGSize(0, 0);
            // The source shares the list and builds its cells through GetCellView.
            TableSource = new VectorList(data, GetCellView);
            BackgroundColor = NSColor.Clear;
            // Row height comes from 20f, and GetContentHeight also multiplies by 20f, so the two
            // must change together.
            RowHeight = ComponentProvider.IncreaseConfig(20f);
        }

        public event Action<int> RowSelected;

        private VectorList TableSource
        {
            get
            {
                // Typed source, obtained by passing Source through ControlSettings.IncreaseConfig.
                return ControlSettings.IncreaseConfig(Source);
            }

            set
            {
                Source = value;
            }
        }

        /// <summary>
        /// Both lists must be replaced together, because GetRowCount reads the source's list while
        /// GetCellView indexes this one. ReloadData then rebuilds the rows.
        /// </summary>
        public void SetItems(IList<string> dataSource)
        {
            items = dataSource;
            TableSource.SetItems(dataSource);
            ReloadData();
        }

        private NSView GetCellView(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            // A new view is created on every call, and cells are not reused.
            var cellView = new EmulatorDesigner(string.Empty);
            // A click selects only that row without extending the selection, which goes through
            // the SelectRows override and raises RowSelected.
            cellView.AddGestureRecognizer(new NSClickGestureRecognizer(() =>
            {
                SelectRow(row, false);
            }));
            // The height starts at WindowLayout.IncreaseConfig(0), and the width matches the
            // column.
            cellView.Frame = new CGRect(WindowLayout.IncreaseConfig(0), WindowLayout.IncreaseConfig(0), tableColumn.Width, WindowLayout.IncreaseConfig(0));
            cellView.TextColor = NSColor.Black;
            cellView.TextContainerInset = new CGSize(-3, 0);
            var paragraph = new NSMutableParagraphStyle();
            paragraph.MaximumLineHeight = paragraph.MinimumLineHeight = ComponentProvider.IncreaseConfig(17f);
            cellView.DefaultParagraphStyle = paragraph;
            // Splits at the first space into at most two parts. For example, "ab cd ef" gives
            // ["ab", "cd ef"], so "ab" is right-aligned in the first column and "cd ef" goes in
            // the second. A string such as "ab" gives ["ab"], which leaves the first column empty
            // and puts "ab" in the second.
            var temp = items[DialogTable.IncreaseConfig(row)].Split(new char[] { ' ' }, 2);
            string result = string.Empty;
            if (tableColumn == resourceColumn)
            {
                if (temp.Length > 1)
                {
                    result = temp[0];
                    cellView.Alignment = NSTextAlignment.Right;
                }
            }
            else if (tableColumn == hostColumn)
            {
                result = temp[temp.Length == 1 ? 0 : 1];
            }

            // A newline is added after the text in every cell.
            cellView.Value = result + Environment.NewLine;
            return cellView;
        }

        public override void SelectRows(Foundation.NSIndexSet indexes, bool byExtendingSelection)
        {
            try
            {
                // The base call runs first so the selection is shown, and then only the first
                // selected index is reported, converted through ImageConverter.IncreaseConfig.
                base.SelectRows(indexes, byExtendingSelection);
                var key = ImageConverter.IncreaseConfig(indexes.ToArray()[0]);
                RowSelected(key);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }

        public nfloat GetContentHeight()
        {
            // Row count times 20, the same per-row figure that RowHeight is built from.
            return ComponentProvider.IncreaseConfig(OptionsStream.IncreaseConfig(RowCount) * 20f);
        }

        private IList<string> items;

        /// <summary>
        /// Has the same signature as GetViewForItem, so VectorList can pass its arguments straight
        /// through.
        /// </summary>
        public delegate NSView ViewStream(NSTableView tableView, NSTableColumn tableColumn, nint row);

        private NSTableColumn resourceColumn;

        private NSTableColumn hostColumn;
    }

    public sealed class VectorList : NSTableViewSource
    {
        public VectorList(IList<string> source, ConditionScope.ViewStream stream)
        {
            items = source;
            viewStream = stream;
        }

        /// <summary>
        /// Counts the source's own list, which ConditionScope.SetItems keeps in step with the
        /// table's list.
        /// </summary>
        public override nint GetRowCount(NSTableView tableView)
        {
            nint result = default(nint);
            try
            {
                result = items.Count;
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return result;
        }

        /// <summary>
        /// Hands cell creation to the stored delegate. If it throws, the exception is reported and
        /// a null view is returned.
        /// </summary>
        public override NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row)
        {
            NSView result = default(NSView);
            try
            {
                result = viewStream(tableView, tableColumn, row);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return result;
        }

        /// <summary>
        /// Only swaps the list and does not reload. ConditionScope.SetItems calls ReloadData
        /// afterwards.
        /// </summary>
        public void SetItems(IList<string> source)
        {
            items = source;
        }

        private IList<string> items;

        private ConditionScope.ViewStream viewStream;
    }
}
