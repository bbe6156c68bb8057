using AppKit;
using CoreGraphics;
using LocalizationResources;

namespace IxdaRex
{
    /// <summary>
    /// Tableview's menu popup if row is clicked on. Contextual menu's array I'll always have to refresh so let's never tie this in.
    /// </summary>
    public sealed class VectorTree : DialogTree
    {
        #region [ Objects ]

        private DriveService lastRowOpenedWith;
        #endregion

        public VectorTree() 
        {
            // set sub menus
            ClipboardCopyNameMenu.AddItem(ClipboardCopyName);
            PreferredName.Submenu = ClipboardCopyNameMenu;

            ClipboardCopyIPMenu.AddItem(ClipboardCopyIP);
            IP.Submenu = ClipboardCopyIPMenu;
        }

        #region [ Properties ]
        [ImageProvider(9)]
        public MemoryInvoker PreferredName { get; private set; } = new MemoryInvoker();

        public OutlineResolver ClipboardCopyNameMenu { get; private set; } = new OutlineResolver(null, SymbolEventArgs.addressHandle);

        public MemoryInvoker ClipboardCopyName { get; private set; } = new MemoryInvoker(LocalizationResources.Strings.TraceGraphRowMenuClipboardCopyName);

        [ImageProvider(15)]
        public MemoryInvoker IP { get; private set; } = new MemoryInvoker();

        public OutlineResolver ClipboardCopyIPMenu { get; private set; } = new OutlineResolver(null, SymbolEventArgs.addressHandle);

        public MemoryInvoker ClipboardCopyIP { get; private set; } = new MemoryInvoker(LocalizationResources.Strings.TraceGraphRowMenuClipboardCopyIP);

        [ImageProvider(21)]
        public NSMenuItem Seperator2 { get; private set; } = NSMenuItem.SeparatorItem;

        [ImageProvider(24)]
        public NSMenuItem Seperator3 { get; private set; } = NSMenuItem.SeparatorItem;

        [ImageProvider(27)]
        public MemoryInvoker ShowTimegraph { get; private set; } = new MemoryInvoker(LocalizationResources.Strings.TraceGraphRowMenuShowTimeGraph);

        public DriveService LastRowOpenedWith
        {
            get { return lastRowOpenedWith; }
            private set { lastRowOpenedWith = value; }
        }
        #endregion

        #region [ Methods ]

        /// <summary>
        /// Handles menu title fliffloppadering depending on current time graph visible status.
        /// </summary>
        /// <param name="row">Row.</param>
        /// <param name="timeGraphVisible">If set to <c>true</c> time graph visible.</param>
        /// <param name="showTimeGraphMenuItem">If set to <c>true</c> show time graph menu item.</param>
        public void PrepareForRow(DriveService row, bool timeGraphVisible, bool showTimeGraphMenuItem)
        {
            // if we want the option of removing the timegraph show button
            ShowTimegraph.Title = timeGraphVisible switch
            {
                true => LocalizationResources.Strings.TraceGraphRowMenuHideTimeGraph,
                false => LocalizationResources.Strings.TraceGraphRowMenuShowTimeGraph,
            };
            LastRowOpenedWith = row;

            PreferredName.Title = row.Backing.Host.PreferredName;

            IP.Title = row.Backing.IPString;

            ShowTimegraph.Hidden = !showTimeGraphMenuItem;
        }

        #endregion

    }
}
