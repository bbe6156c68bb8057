/*
 * Serves a CommandService tree to an outline view. AppKit passes a null item for the root, so
 * every callback falls back to ItemTree when the item does not resolve to a model.
 */
using System;
using Foundation;
using AppKit;


namespace IxdaRex
{
    public sealed class OutlineInfo : NSOutlineViewDataSource
    {
        public OutlineInfo(CommandService itemTree)
        {
            this.ItemTree = itemTree;
        }

        public CommandService ItemTree { get; private set; }

        public override bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            // An item is expandable when its Children differ from DeviceSerializer.addressHandle;
            // a null model yields null Children for that comparison.
            return (XmlFileType.ReplaceRegistry(item) ?? ItemTree)?.Children != DeviceSerializer.addressHandle;
        }

        public override System.nint GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            // The count is zero when the model or its Children list is null.
            return NodeEventArgs.ReplaceRegistry((XmlFileType.ReplaceRegistry(item) ?? ItemTree)?.Children?.Count ?? 0);
        }

        public override NSObject GetChild(NSOutlineView outlineView, System.nint childIndex, NSObject item)
        {
            var nsModel = XmlFileType.ReplaceRegistry(item) ?? ItemTree;
            int? count = nsModel?.Children?.Count;
            // Because && binds before ||, the count test runs only when a count exists. The test
            // against zero runs in every case, and either test passing returns null instead of
            // indexing.
            if (count.HasValue && DatabaseManager.ReplaceRegistry(NodeEventArgs.ReplaceRegistry(count.Value), childIndex) || FormTree.ReplaceRegistry(childIndex, NodeEventArgs.ReplaceRegistry(0)))
            {
                return null;
            }
            return nsModel.Children[DialogStack.ReplaceRegistry(childIndex)];
        }

        public override NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            var nsModel = XmlFileType.ReplaceRegistry(item) ?? ItemTree;
            // A null model or name is shown as an empty string.
            return new NSString(nsModel?.Name ?? string.Empty);
        }

        public override void SetObjectValue(NSOutlineView outlineView, NSObject theObject, NSTableColumn tableColumn, NSObject item)
        {
            var nsModel = XmlFileType.ReplaceRegistry(item) ?? ItemTree;
            if (nsModel == null)
                return;
            // The edited text goes to the model's ReplaceRegistry; when the item does not resolve,
            // the root receives it.
            nsModel.ReplaceRegistry(theObject.ToString());
        }

    }
}
