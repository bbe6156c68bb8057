/*
 * A node of the menu tree that derives from NSObject, so AppKit outline views can take it as an
 * item. It holds display and configuration data plus an optional Children list. A null list marks
 * a leaf, while any list, even an empty one, marks an expandable node. Rename and Activate raise
 * the Renamed and Activated events with the node itself and do nothing when no handler is
 * attached.
 */
using System;
using System.Collections.Generic;

using AppKit;

using Foundation;

using MetaUI;

namespace IxdaRex
{
    #region PartitionStack

    public sealed class PartitionStack : NSObject
    {
        #region Properties

        /// <summary>
        /// This default name stays until Rename or the setter replaces it.
        /// </summary>
        private string name = "\u5B9E\u4F8B";

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// The list starts as null, so a new node is a leaf until a list is assigned.
        /// </summary>
        private List<PartitionStack> children = null;

        public List<PartitionStack> Children
        {
            get { return children; }
            set { children = value; }
        }

        private bool editable = false;

        public bool Editable
        {
            get { return editable; }
            set { editable = value; }
        }

        private bool selectable = true;

        public bool Selectable
        {
            get { return selectable; }
            set { selectable = value; }
        }

        private NSMenu menu = null;

        public NSMenu Menu
        {
            get { return menu; }
            set { menu = value; }
        }

        private string templateName = null;

        public string TemplateName
        {
            get { return templateName; }
            set { templateName = value; }
        }

        private MetaSetting namedConfigServerRoot = null;

        public MetaSetting NamedConfigServerRoot
        {
            get { return namedConfigServerRoot; }
            set { namedConfigServerRoot = value; }
        }

        private MetaSetting namedConfigClientRoot = null;

        public MetaSetting NamedConfigClientRoot
        {
            get { return namedConfigClientRoot; }
            set { namedConfigClientRoot = value; }
        }

        private bool mergePacketType = false;

        public bool MergePacketType
        {
            get { return mergePacketType; }
            set { mergePacketType = value; }
        }

        #endregion Properties

        #region Callback

        public event Action<PartitionStack> Activated;

        public event Action<PartitionStack> Renamed;

        #endregion Callback

        /// <summary>
        /// Name is set before the event fires, so handlers read the new value, while setting Name
        /// directly raises no event.
        /// </summary>
        public void Rename(string name)
        {
            this.Name = name;
            if (this.Renamed == null)
            {
                return;
            }
            this.Renamed(this);
        }

        /// <summary>
        /// The caller decides when a node counts as activated, since nothing in this class calls
        /// Activate.
        /// </summary>
        public void Activate()
        {
            if (this.Activated == null)
            {
                return;
            }
            this.Activated(this);
        }
    }

    #endregion PartitionStack
}
