/*
 * Outline view that holds the PartitionStack tree in ItemTree, fed through a MenuItemTree data
 * source and a ComponentSerializer delegate, with one column and no header. The constructor only
 * fills the tree with starting nodes; ActivityEditor.RebuildOutline later clears ItemTree.Children
 * and refills it. Selection notifications from the delegate become SelectedItemChanged with the
 * selected node. A right-click records the node under the pointer before the context menu opens.
 */
namespace IxdaRex
{
    using System;
    using AppKit;
    using CoreGraphics;
    using System.Collections.Generic;
    public sealed class ImageContext : NSOutlineView
    {
        public ImageContext()
        {
            // Later rebuilds replace only the children, so ItemTree stays the object given to
            // MenuItemTree below.
            ItemTree = new PartitionStack
            {
                Children = new List<PartitionStack>(),
            };
            ItemTree.Children.Add(new PartitionStack
            {
                Name = BuilderResolver.IncreaseConfig(11998),
                Selectable = false,
            });
            ItemTree.Children.Add(new PartitionStack
            {
                Name = BuilderResolver.IncreaseConfig(12035),
                Editable = true,
            });
            var sectionNode = new PartitionStack
            {
                Name = BuilderResolver.IncreaseConfig(12052),
                Children = new List<PartitionStack>(),
            };
            sectionNode.Children.Add(new PartitionStack
            {
                Name = BuilderResolver.IncreaseConfig(12069),
                Editable = false,
            });
            sectionNode.Children.Add(new PartitionStack
            {
                Name = BuilderResolver.IncreaseConfig(12102),
                Editable = true,
            });
            ItemTree.Children.Add(sectionNode);
            // A null header view removes the column header row.
            HeaderView = null;
            ItemDataSource = new MenuItemTree(ItemTree);
            ItemDelegate = new ComponentSerializer();
            ItemDelegate.SelectionChanged += new Action(OnSelectionChanged);
            MainColumn = new NSTableColumn(BuilderResolver.IncreaseConfig(12117));
            MainColumn.ResizingMask = NSTableColumnResizing.Autoresizing;
            // Editing is off at column level; whether a single row can be edited is decided by
            // ComponentSerializer.ShouldEditTableColumn from the node's Editable flag.
            MainColumn.Editable = false;
            AddColumn(MainColumn);
        }
        public MenuItemTree ItemDataSource
        {
            get
            {
                return (MenuItemTree) DataSource;
            }
            set
            {
                DataSource = value;
            }
        }
        public ComponentSerializer ItemDelegate
        {
            get
            {
                return (ComponentSerializer) Delegate;
            }
            set
            {
                Delegate = value;
            }
        }
        public NSTableColumn MainColumn { get; private set; }
        public PartitionStack ItemTree { get; private set; }
        public event Action<PartitionStack> SelectedItemChanged;
        /// <summary>
        /// With no selection SelectedRow is -1, and ItemAtRow then gives null, so this returns
        /// null.
        /// </summary>
        public PartitionStack SelectedOutlineItem
        {
            get
            {
                return ItemAtRow(SelectedRow) as PartitionStack;
            }
        }
        private void OnSelectionChanged()
        {
            try
            {
                PartitionStack item = SelectedOutlineItem;
                if (item != null)
                {
                    // Activate runs on the node before listeners receive it.
                    item.Activate();
                    SelectedItemChanged?.Invoke(item);
                }
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
        public PartitionStack RightClickedOutlineItem { get; private set; }
        /// <summary>
        /// The click is converted from window coordinates into outline coordinates. Off any row,
        /// GetRow returns -1 and RightClickedOutlineItem becomes null, so the menu actions in
        /// ActivityEditor do nothing.
        /// </summary>
        public override NSMenu MenuForEvent(NSEvent theEvent)
        {
            CGPoint point = ConvertPointFromView(theEvent.LocationInWindow, null);
            nint row = GetRow(point);
            RightClickedOutlineItem = ItemAtRow(row) as PartitionStack;
            return base.MenuForEvent(theEvent);
        }
    }
}
