/*
 * Holds a fixed set of context-menu entries for a time graph (a timestamp line, hide-graph,
 * reset-focus and three comment actions, split by separators) and exposes each through a property
 * tagged with a MenuItemStack number. The numbers rise by three in declaration order, from 13 to
 * 40. The constructor sets the starting state of two entries, and IncreaseConfig later rewrites
 * the timestamp entry's title.
 */
using AppKit;
using LocalizationResources;
using System;
using System.Diagnostics;
using NLog;


namespace IxdaRex {
	public sealed class SolutionManager : AssistantService {
		/// <summary>
		/// Each backing field is hidden from debugger variable windows, so only its property shows
		/// up there.
		/// </summary>
		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree timestamp = new SelectionTree ();

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		NSMenuItem seperator2 = NSMenuItem.SeparatorItem;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		NSMenuItem seperator3 = NSMenuItem.SeparatorItem;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree hideGraph = new SelectionTree (Strings.TimeGraphContextMenuHideGraph);

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		NSMenuItem seperator4 = NSMenuItem.SeparatorItem;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree resetFocus = new SelectionTree (Strings.TimeGraphContextMenuResetFocus);

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		NSMenuItem seperator5 = NSMenuItem.SeparatorItem;

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree createComment = new SelectionTree ("create comment");

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree editComment = new SelectionTree ("edit comment");

		[DebuggerBrowsable (DebuggerBrowsableState.Never)]
		SelectionTree deleteComment = new SelectionTree ("delete comment");

		public SolutionManager ()
		{
			// The timestamp entry starts disabled and EditComment starts hidden, while
			// CreateComment and DeleteComment keep their default state.
			Timestamp.Enabled = false;
			EditComment.Hidden = true;
		}

		/// <summary>
		/// The setters are private, and no shown code calls them, so each property keeps returning
		/// the instance created by its field initializer.
		/// </summary>
		[MenuItemStack (13)]
		public SelectionTree Timestamp {
			get {
				return this.timestamp;
			}
			private set {
				this.timestamp = value;
			}
		}

		[MenuItemStack (16)]
		public NSMenuItem Seperator2 {
			get {
				return this.seperator2;
			}
			private set {
				this.seperator2 = value;
			}
		}

		[MenuItemStack (19)]
		public NSMenuItem Seperator3 {
			get {
				return this.seperator3;
			}
			private set {
				this.seperator3 = value;
			}
		}

		[MenuItemStack (22)]
		public SelectionTree HideGraph {
			get {
				return this.hideGraph;
			}
			private set {
				this.hideGraph = value;
			}
		}

		[MenuItemStack (25)]
		public NSMenuItem Seperator4 {
			get {
				return this.seperator4;
			}
			private set {
				this.seperator4 = value;
			}
		}

		[MenuItemStack (28)]
		public SelectionTree ResetFocus {
			get {
				return this.resetFocus;
			}
			private set {
				this.resetFocus = value;
			}
		}

		[MenuItemStack (31)]
		public NSMenuItem Seperator5 {
			get {
				return this.seperator5;
			}
			private set {
				this.seperator5 = value;
			}
		}

		[MenuItemStack (34)]
		public SelectionTree CreateComment {
			get {
				return this.createComment;
			}
			private set {
				this.createComment = value;
			}
		}

		[MenuItemStack (37)]
		public SelectionTree EditComment {
			get {
				return this.editComment;
			}
			private set {
				this.editComment = value;
			}
		}

		[MenuItemStack (40)]
		public SelectionTree DeleteComment {
			get {
				return this.deleteComment;
			}
			private set {
				this.deleteComment = value;
			}
		}

		/// <summary>
		/// The title is written with the current culture, giving a two-digit day, the full month
		/// name, a four-digit year and 24-hour time to milliseconds. The time is not converted
		/// between time zones first.
		/// </summary>
		public void IncreaseConfig (DateTime time)
		{
			Timestamp.Title = time.ToString ("dd MMMM yyyy HH:mm:ss.fff");
		}
	}
}
