/*
 * Supplies an NSOutlineView with a tree of PartitionStack nodes, showing each node's Name as the
 * cell value and writing edited text back through Rename. Every callback treats a null or
 * non-PartitionStack item as the root ItemTree, so the outline's top level lists the root's
 * children. Each callback catches any exception, passes it to ProcessSite.Instance.IncreaseConfig
 * and returns its default of false, 0 or null. Expandability, child count and child lookup all
 * read the same Children list, so they agree only while that list is left unchanged between calls.
 */
using System;
using System.Numerics;

using AppKit;

using Foundation;

namespace IxdaRex
{
    #region MenuItemTree

    public sealed class MenuItemTree : NSOutlineViewDataSource
    {
        #region Properties

        private PartitionStack itemTree;

        public PartitionStack ItemTree
        {
            get { return itemTree; }
            private set { itemTree = value; }
        }

        #endregion Properties

        public MenuItemTree(PartitionStack itemTree)
        {
            this.ItemTree = itemTree;
        }

        public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            var result = false;

            try
            {
                // AppKit passes null for the hidden top level, and this fallback maps it to the
                // root node.
                var realItem = (item as PartitionStack) ?? this.ItemTree;

                // A node whose Children list is empty but not null still counts as expandable, so
                // it shows a disclosure triangle with nothing beneath it.
                result = realItem?.Children != null;
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return result;
        }

        public override nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            nint result = 0;

            try
            {
                var realItem = (item as PartitionStack) ?? this.ItemTree;
                var children = realItem?.Children?.Count;

                // A missing list or missing root gives 0 children, so the node shows as a leaf.
                result = (nint)(children ?? 0);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return result;
        }

        public override NSObject GetChild(NSOutlineView outlineView, nint childIndex, NSObject item)
        {
            NSObject result = null;

            try
            {
                var realItem = (item as PartitionStack) ?? this.ItemTree;
                var children = realItem?.Children?.Count;

                // An index outside 0 to Count-1 returns null instead of indexing; for example,
                // with 3 children only 0, 1 and 2 reach the list.
                if (childIndex >= children || childIndex < 0)
                {
                    result = null;
                }
                else
                {
                    // The cast to int is made only after the index has been checked against Count.
                    result = realItem.Children[(int)childIndex];
                }
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return result;
        }

        public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            NSObject result = null;

            try
            {
                var realItem = (item as PartitionStack) ?? this.ItemTree;
                // A node with no name shows as an empty cell rather than failing.
                var name = realItem?.Name ?? string.Empty;

                result = new NSString(name);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return result;
        }

        public override void SetObjectValue(NSOutlineView outlineView, NSObject theObject, NSTableColumn tableColumn, NSObject item)
        {
            try
            {
                var realItem = (item as PartitionStack) ?? this.ItemTree;

                // The edited cell value becomes the new name, and Rename also raises Renamed so
                // listeners see the edit.
                realItem?.Rename(theObject.ToString());
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
    }

    #endregion MenuItemTree
}
