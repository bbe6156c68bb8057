/*
 * A base class for a window controller that records every shown instance in a static list, in the
 * order they were shown. Showing first closes whatever instance BuildDomain refers to, then
 * records itself, centers the window and brings it to the front. The window's WillClose event
 * removes the instance from the list, resets BuildDomain, marks it closed and calls the
 * OrderXmlFile hook. Static members close every window, test whether any is flagged, and restack
 * windows in list order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public abstract class VectorLayout
	{
		protected NSWindow gs;

		private static readonly List<VectorLayout> openWindows = new List<VectorLayout>();

		protected abstract VectorLayout BuildDomain { get; set; }

		public bool IsClosed
		{
			get { return isClosed; }
			private set { isClosed = value; }
		}

		protected DateTime DateShown
		{
			get { return dateShown; }
			private set { dateShown = value; }
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isClosed;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private DateTime dateShown;

		public VectorLayout(NSWindow window)
		{
			gs = window;
			// Routing WindowShouldClose to a virtual method lets subclasses veto a close requested
			// by the user.
			window.WindowShouldClose = JoinNode;
			window.WillClose += RebuildDatabase;
		}

		public static void RebuildDatabase()
		{
			// Each close fires WillClose, which removes the window from the list, so the loop
			// advances. NSWindow.Close does not ask WindowShouldClose.
			while (openWindows.Count > 0)
			{
				openWindows[0].ReplaceSolution();
			}
		}

		protected virtual bool ReplaceRegistry
		{
			get { return true; }
		}

		public static bool HasFlaggedWindow
		{
			get
			{
				// Only the first window whose property returns true is needed. The base property
				// returns true, so any open window that keeps the default makes this true.
				for (int i = openWindows.Count - 1; i >= 0; i--)
				{
					VectorLayout rb3Window = openWindows[i];
					if (rb3Window.ReplaceRegistry)
					{
						return true;
					}
				}
				return false;
			}
		}

		public static void HideBookmark()
		{
			VectorLayout configurationHandle = ProcessSet.addressHandle;
			// Walking from the last shown to the first, the first window handled is brought to the
			// front and each earlier one is placed just below the one after it. The list order
			// thus becomes the stacking order, with the most recently shown window on top.
			for (int i = openWindows.Count - 1; i >= 0; i--)
			{
				if (configurationHandle == null)
				{
					openWindows[i].gs.OrderFront(ComponentEditor.Instance);
				}
				else
				{
					openWindows[i].gs.OrderWindow(NSWindowOrderingMode.Below, openWindows[i + 1].gs.WindowNumber);
				}
				configurationHandle = openWindows[i];
			}
		}

		protected virtual bool JoinNode(NSObject sender)
		{
			return true;
		}

		public virtual void ExitOptions()
		{
			// Because BuildDomain is abstract, the subclass decides its storage. If that storage
			// is shared, only one instance of that kind stays open at a time.
			if (BuildDomain != null)
			{
				BuildDomain.ReplaceSolution();
			}
			BuildDomain = this;
			openWindows.Add(this);
			gs.Center();
			gs.MakeKeyAndOrderFront(gs);
			DateShown = DateTime.UtcNow;
		}

		private void RebuildDatabase(object sender, EventArgs e)
		{
			// Remove returns false for a window that was never shown, which leaves the list
			// unchanged.
			bool flag = openWindows.Remove(this);
			BuildDomain = ProcessSet.addressHandle;
			IsClosed = true;
			OrderXmlFile();
		}

		public virtual void OrderXmlFile()
		{
		}

		public void ReplaceSolution()
		{
			gs.Close();
		}
	}
}
