/*
 * Holds the items of a time-graph context menu: a timestamp line, hide-graph and reset-focus
 * commands, three comment commands and a trace-window command, grouped by separator items. Each
 * item is created in a private field hidden from debugger views and exposed through a property
 * whose setter is private and never called here, so the objects stay fixed after construction. The
 * constructor sets the starting state of two items, and ReplaceRegistry later rewrites the
 * timestamp item's title from a DateTime.
 */
using System;
using AppKit;
using LocalizationResources;


namespace IxdaRex
{
	public sealed class SymbolStream : DialogTree
	{
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private MemoryInvoker timestamp = new MemoryInvoker();

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NSMenuItem seperator2 = NSMenuItem.SeparatorItem;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NSMenuItem seperator3 = NSMenuItem.SeparatorItem;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private MemoryInvoker hideGraph = new MemoryInvoker(Strings.TimeGraphContextMenuHideGraph);

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NSMenuItem seperator4 = NSMenuItem.SeparatorItem;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private MemoryInvoker resetFocus = new MemoryInvoker(Strings.TimeGraphContextMenuResetFocus);

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NSMenuItem seperator5 = NSMenuItem.SeparatorItem;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private MemoryInvoker createComment = new MemoryInvoker(ContextTree.ReplaceRegistry(2361));

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private MemoryInvoker editComment = new MemoryInvoker(ContextTree.ReplaceRegistry(2390));

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private MemoryInvoker deleteComment = new MemoryInvoker(ContextTree.ReplaceRegistry(2415));

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private NSMenuItem seperator6 = NSMenuItem.SeparatorItem;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private MemoryInvoker showTraceWindow = new MemoryInvoker(ContextTree.ReplaceRegistry(2444));

        public SymbolStream()
        {
            // The timestamp item starts disabled and EditComment starts hidden. No code in this
            // class changes either state again, so callers that need to change them must do so
            // through the public properties.
            Timestamp.Enabled = false;
            EditComment.Hidden = true;
        }

        [ImageProvider(13)]
        public MemoryInvoker Timestamp
        {
            get { return timestamp; }
            private set { timestamp = value; }
        }

        [ImageProvider(16)]
        public NSMenuItem Seperator2
        {
            get { return seperator2; }
            private set { seperator2 = value; }
        }

        [ImageProvider(19)]
        public NSMenuItem Seperator3
        {
            get { return seperator3; }
            private set { seperator3 = value; }
        }

        [ImageProvider(22)]
        public MemoryInvoker HideGraph
        {
            get { return hideGraph; }
            private set { hideGraph = value; }
        }

        [ImageProvider(25)]
        public NSMenuItem Seperator4
        {
            get { return seperator4; }
            private set { seperator4 = value; }
        }

        [ImageProvider(28)]
        public MemoryInvoker ResetFocus
        {
            get { return resetFocus; }
            private set { resetFocus = value; }
        }

        [ImageProvider(31)]
        public NSMenuItem Seperator5
        {
            get { return seperator5; }
            private set { seperator5 = value; }
        }

        [ImageProvider(34)]
        public MemoryInvoker CreateComment
        {
            get { return createComment; }
            private set { createComment = value; }
        }

        [ImageProvider(37)]
        public MemoryInvoker EditComment
        {
            get { return editComment; }
            private set { editComment = value; }
        }

        [ImageProvider(40)]
        public MemoryInvoker DeleteComment
        {
            get { return deleteComment; }
            private set { deleteComment = value; }
        }

        [ImageProvider(43)]
        public NSMenuItem Seperator6
        {
            get { return seperator6; }
            private set { seperator6 = value; }
        }

        [ImageProvider(46)]
        public MemoryInvoker ShowTraceWindow
        {
            get { return showTraceWindow; }
            private set { showTraceWindow = value; }
        }

        /// <summary>
        /// Each call overwrites the timestamp item's title. The date part of the value is
        /// discarded.
        /// </summary>
        public void ReplaceRegistry(DateTime message)
        {
            // "HH" gives a zero-padded 24-hour hour, so 2:05:09 PM becomes "14:05:09" and
            // fractions of a second are dropped. In a custom format string, ':' is replaced by the
            // current culture's time separator. The value is formatted as passed, with no
            // conversion to local time.
            Timestamp.Title = message.ToString("HH:mm:ss");
        }
    }
}
