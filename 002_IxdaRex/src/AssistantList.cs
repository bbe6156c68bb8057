/*
 * Keeps a static registry of open assistant windows, in the order they were shown. The constructor
 * hooks the window's close events. AllocateOutline closes the instance currently held in
 * ListXmlFile, registers this one, and centers and shows its window. When a window closes, the
 * WillClose handler removes it from the registry, clears ListXmlFile, marks it closed and calls
 * the RegisterPartition hook. The static members close every window, report whether any registered
 * window counts as open, or restack the windows in registry order.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

using IxdaRex;

namespace IxdaRex
{
	public abstract class AssistantList
	{
		/// <summary>
		/// Shared by every subclass; entries are added in AllocateOutline and removed only by the
		/// WillClose handler.
		/// </summary>
		static List<AssistantList> DataTable = new List<AssistantList> ();

		protected NSWindow	Handle;

		bool			_IsClosed;
		DateTime		_DateShown;

		protected abstract AssistantList ListXmlFile { get; set; }

		public AssistantList (NSWindow handle)
		{
			Handle		= handle;
			handle.WindowShouldClose	= ProcessNetwork;
			handle.WillClose	+= SearchDatabase;
		}

		public bool IsClosed {
			get { return _IsClosed; }
			private set { _IsClosed = value; }
		}

		protected DateTime DateShown {
			get { return _DateShown; }
			private set { _DateShown = value; }
		}

		public static void SearchDatabase ()
		{
			// The loop ends only because closing entry 0 raises WillClose, and that handler
			// removes the entry from the list.
			while (DataTable.Count > 0)
				DataTable [0].CloneCondition ();
		}

		protected virtual bool OrderAssistant { get { return true; } }

		public static bool AnyOpen {
			get {
				for (int i = DataTable.Count - 1; i >= 0; --i)
					if (DataTable [i].OrderAssistant)
						return	 true;

				return false;
			}
		}

		public static void UpdateSelection ()
		{
			AssistantList	last = null;

			// Walks from the newest entry down. The newest goes to the front, and each older
			// window is ordered just below the one after it. With three entries, 2 goes front, 1
			// goes below 2, and 0 goes below 1.
			for (int i = DataTable.Count - 1; i >= 0; --i) {
				if (last == null)
					DataTable [i].Handle.OrderFront (SelectionContext.Instance);
				else
					DataTable [i].Handle.OrderWindow (NSWindowOrderingMode.Below, DataTable [i + 1].Handle.WindowNumber);
				last = DataTable [i];
			}
		}

		protected virtual bool ProcessNetwork (NSObject sender)	{ return true; }

		public virtual void AllocateOutline ()
		{

			// Only one instance per ListXmlFile slot stays shown: the previous holder is closed
			// first, and its close handler resets the slot to null before this instance claims it.
			if (ListXmlFile != null)
				ListXmlFile.CloneCondition ();

			ListXmlFile = this;

			DataTable.Add (this);

			Handle.Center ();
			Handle.MakeKeyAndOrderFront (Handle);
			DateShown = DateTime.UtcNow;
		}


	    	/// <summary>
	    	/// Runs on the window's WillClose event, so clean-up happens however the window gets
	    	/// closed.
	    	/// </summary>
	    	private void SearchDatabase (object sender, EventArgs args)
	    	{
			DataTable.Remove (this);
			ListXmlFile = null;
			IsClosed = true;

			RegisterPartition ();
		}

		public virtual void RegisterPartition ()	{ }

		public void CloneCondition ()
		{
			Handle.Close ();
		}
	}
}
