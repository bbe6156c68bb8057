/*
 * Declares the items of the persistence button's menu as properties of an AssistantService
 * subclass. Each property is tagged with a MenuItemStack number, and the numbers rise in
 * declaration order (7, 10, 16, 19, 22). PcitureSettings reads the Menu from the base class and
 * toggles the DiscardOnClose and Keep check states.
 */
using AppKit;
using LocalizationResources;

namespace IxdaRex
{
    public sealed class StoreSettings : AssistantService
    {
        /// <summary>
        /// Field initializers run before the base constructor, so all five items already exist
        /// while AssistantService's constructor runs.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SelectionTree _closeTarget = new SelectionTree(Strings.AdHocButtonMenuClose);
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SelectionTree _hideTarget = new SelectionTree(Strings.AdHocButtonMenuHideTarget);
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NSMenuItem _seperator1 = NSMenuItem.SeparatorItem;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SelectionTree _discardOnClose = new SelectionTree(Strings.AdHocButtonMenuDiscardOnClose);
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SelectionTree _keep = new SelectionTree(Strings.AdHocButtonMenuKeep);

        public StoreSettings() : base()
        {
            // With automatic enabling off, AppKit leaves each item's Enabled flag as set in code
            // instead of validating it against targets.
            this.Menu.AutoEnablesItems = false;
        }

        [MenuItemStack(7)]
        public SelectionTree CloseTarget
        {
            get { return _closeTarget; }
            private set { _closeTarget = value; }
        }

        [MenuItemStack(10)]
        public SelectionTree HideTarget
        {
            get { return _hideTarget; }
            private set { _hideTarget = value; }
        }

        [MenuItemStack(16)]
        public NSMenuItem Seperator1
        {
            get { return _seperator1; }
            private set { _seperator1 = value; }
        }

        [MenuItemStack(19)]
        public SelectionTree DiscardOnClose
        {
            get { return _discardOnClose; }
            private set { _discardOnClose = value; }
        }

        [MenuItemStack(22)]
        public SelectionTree Keep
        {
            get { return _keep; }
            private set { _keep = value; }
        }
    }
}
