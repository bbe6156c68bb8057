/*
 * An outline view that builds a fixed item tree of three top-level entries, the third with two
 * children. It hands that tree to an OutlineInfo data source and adds one non-editable column.
 * Selection changes from the ToolboxInvoker delegate are turned into a SelectionChanged event
 * carrying the selected item. A right click records the item under the pointer before the context
 * menu is built.
 */
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;
using AppKit;


namespace IxdaRex
{
    public sealed class NodeManager : NSOutlineView
    {
        public NodeManager()
        {
            //ItemTree need to be set before
            ItemTree = new CommandService();
            // Each Children list has to exist before items can be added to it. The first entry is
            // not selectable, the second is editable, and the third holds two nested entries.
            ItemTree.Children = new List<CommandService>();
            ItemTree.Children.Add(new CommandService() {Name = ContextTree.ReplaceRegistry(9026), Selectable = false});
            ItemTree.Children.Add(new CommandService() {Name = ContextTree.ReplaceRegistry(9063), Editable = true});
            var child3 = new CommandService() {Name = ContextTree.ReplaceRegistry(9080), Children = new List<CommandService>()};
            child3.Children.Add(new CommandService() {Name = ContextTree.ReplaceRegistry(9097), Editable = false});
            child3.Children.Add(new CommandService() {Name = ContextTree.ReplaceRegistry(9130), Editable = true});
            ItemTree.Children.Add(child3);

            HeaderView = VectorHelper.addressHandle;

            // OutlineInfo receives the ItemTree built above, which is why the tree must be
            // complete first.
            DataSource = new OutlineInfo(ItemTree);
            Delegate = new ToolboxInvoker();
            // The handler is attached through the Delegate property, whose getter passes the base
            // delegate through RegistryProvider.
            Delegate.SelectionChanged += outlineDelegate_SelectionChanged;
            MainColumn = new NSTableColumn(ContextTree.ReplaceRegistry(9145));
            MainColumn.ResizingMask = NSTableColumnResizing.Autoresizing;
            MainColumn.Editable = false;
            AddColumn(MainColumn);
        }

        public new OutlineInfo DataSource {
            // The getter hides the base property and returns the base data source passed through
            // IconDictionary.
            get { return IconDictionary.ReplaceRegistry(base.DataSource); }
            set { base.DataSource = value; }
        }

        public new ToolboxInvoker Delegate {
            get { return RegistryProvider.ReplaceRegistry(base.Delegate); }
            set { base.Delegate = value; }
        }

        public NSTableColumn MainColumn { get; private set; }

        public CommandService ItemTree { get; private set; }

        public event Action<CommandService> SelectionChanged;

        public CommandService SelectedOutlineItem {
            // With no selection SelectedRow is -1 and ItemAtRow returns null, so callers must
            // handle a null item.
            get { return XmlFileType.ReplaceRegistry(ItemAtRow(SelectedRow)); }
        }

        void outlineDelegate_SelectionChanged()
        {
            var resolvedOutlineItem = SelectedOutlineItem;
            if (resolvedOutlineItem != null)
            {
                // The item's ReplaceRegistry runs before any subscriber is told about the
                // selection.
                resolvedOutlineItem.ReplaceRegistry();
                if (SelectionChanged != null)
                {
                    SelectionChanged(resolvedOutlineItem);
                }
            }
        }

        public CommandService RightClickedOutlineItem { get; private set; }

        public override NSMenu MenuForEvent(NSEvent theEvent)
        {
            // The event's window location is converted with DriveFactory.addressHandle as the
            // source view. GetRow returns -1 when no row is under the point.
            var point = ConvertPointFromView(theEvent.LocationInWindow, DriveFactory.addressHandle);
            var row = GetRow(point);

            // This is recorded before the base builds the menu, so the menu's actions can read the
            // item that was clicked.
            RightClickedOutlineItem = XmlFileType.ReplaceRegistry(ItemAtRow(row));
            return base.MenuForEvent(theEvent);
        }
    }
}
