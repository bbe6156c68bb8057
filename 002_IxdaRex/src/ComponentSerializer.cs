/*
 * Tells the outline view how to draw and handle each PartitionStack node. A text cell is built
 * from the node's Name, Selectable, Editable and Menu, and the same flags answer the selection and
 * editing questions. Selection changes are passed on through SelectionChanged. Failures go to
 * ProcessSite.Instance and a default is returned, either a null cell or false.
 */
namespace IxdaRex
{
    using System;
    using AppKit;
    using Foundation;
    public sealed class ComponentSerializer : NSOutlineViewDelegate
    {
        public event Action SelectionChanged;
        public override NSCell GetCell(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            try
            {
                // An item that is not a PartitionStack becomes null here; node.Name then throws
                // and the catch returns a null cell.
                var node = item as PartitionStack;
                var cell = new NSTextFieldCell(node.Name);
                cell.Selectable = node.Selectable;
                cell.Editable = node.Editable;
                if (node.Menu != null)
                {
                    // The node's menu is assigned only when it has one, so cells of other nodes
                    // keep their default menu.
                    cell.Menu = node.Menu;
                }
                return cell;
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
                return default(NSCell);
            }
        }
        public override bool ShouldSelectItem(NSOutlineView outlineView, NSObject item)
        {
            try
            {
                PartitionStack node = item as PartitionStack;
                return node.Selectable;
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
                return default(bool);
            }
        }
        public override void SelectionDidChange(NSNotification notification)
        {
            try
            {
                SelectionChanged?.Invoke();
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
        public override bool ShouldEditTableColumn(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            try
            {
                PartitionStack node = item as PartitionStack;
                // Here a non-PartitionStack item is simply treated as not editable, with no
                // exception.
                bool? editable = node == null ? (bool?) null : node.Editable;
                return editable.HasValue && editable.Value;
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
                return default(bool);
            }
        }
    }
}
