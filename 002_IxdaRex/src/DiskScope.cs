/*
 * Tracks each window shown through CopyResource in a static list of open scopes, newest last, and
 * removes it from the list when its window's WillClose event fires. Each subclass supplies one
 * CheckPlugin slot, so showing a new scope first closes the one held there. Static helpers close
 * every open scope, ask whether any scope reports IncreaseConfig, and restack the windows. Closing
 * goes through the window's Close, so the list is kept up to date in the close handler.
 */
using System;
using AppKit;
using Foundation;
using CoreGraphics;
using System.Collections.Generic;

namespace IxdaRex
{
	public abstract class DiskScope
	{
		protected NSWindow iw;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		bool isClosed;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		DateTime dateShown;
		#region Private Static Fields

		private static List<DiskScope> openScopes = new List<DiskScope>();

		#endregion

		#region Constructors

		public DiskScope(NSWindow window)
		{
			this.iw = window;
			// The window may close only when RebuildControl returns true; subclasses override it
			// to veto closing.
			window.WindowShouldClose = RebuildControl;
			// Binds the private instance PublishReference overload, whose (object, EventArgs)
			// signature matches the event; the static method of the same name takes no arguments.
			window.WillClose += this.PublishReference;
		}

		#endregion

		#region Public Properties

		public bool IsClosed
		{
			get { return this.isClosed; }
			private set { this.isClosed = value; }
		}

		#endregion

		#region Protected Properties

		protected abstract DiskScope CheckPlugin
		{
			get;
			set;
		}

		protected DateTime DateShown
		{
			get { return this.dateShown; }
			private set { this.dateShown = value; }
		}
		#endregion

		#region Public Static Methods

		public static void PublishReference()
		{
			// Takes element 0 each time and relies on the close handler to remove it, so the count
			// drops with each pass.
			while (openScopes.Count > 0)
			{
				openScopes[0].CloseTextFile();
			}
		}

		#endregion

		#region Protected Properties And Static Queries

		protected virtual bool IncreaseConfig
		{
			get
			{
				return true;
			}
		}

		public static bool get_PublishReference()
		{
			for (int i = openScopes.Count - 1; i >= 0; i--)
			{
				if (openScopes[i].IncreaseConfig)
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Public Static Methods

		public static void DeployCommand()
		{
			var previous = QueueLayout.managerMap;
			for (int i = openScopes.Count - 1; i >= 0; i--)
			{
				if (previous == null)
				{
					openScopes[i].iw.OrderFront(ComponentEditor.Instance);
				}
				else
				{
					openScopes[i].iw.OrderWindow(NSWindowOrderingMode.Below, openScopes[i + 1].iw.WindowNumber);
				}
				previous = openScopes[i];
			}
		}

		#endregion

		#region Protected Methods

		protected virtual bool RebuildControl(NSObject sender)
		{
			return true;
		}

		#endregion

		#region Public Methods

		public virtual void CopyResource()
		{
			if (CheckPlugin != null)
			{
				CheckPlugin.CloseTextFile();
			}
			// Set after the close above, because that close runs the old scope's handler, which
			// resets CheckPlugin.
			CheckPlugin = this;
			openScopes.Add(this);
			this.iw.Center();
			this.iw.MakeKeyAndOrderFront(this.iw);
			this.DateShown = DateTime.UtcNow;
		}

		#endregion

		#region Private Methods

		void PublishReference(object sender, EventArgs e)
		{
			try
			{
				openScopes.Remove(this);
				CheckPlugin = QueueLayout.managerMap;
				this.IsClosed = true;
				this.EnableFunction();
			}
			catch (Exception error)
			{
				ProcessSite.Instance.IncreaseConfig(error);
			}
		}

		#endregion

		#region Public Methods

		public virtual void EnableFunction()
		{
		}

		public void CloseTextFile()
		{
			this.iw.Close();
		}
		#endregion
	}
}
