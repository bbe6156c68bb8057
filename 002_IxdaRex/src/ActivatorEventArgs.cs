/*
 * Hosts a content view in a window shown either as an application modal session or as a sheet on a
 * parent window, and lets callers await a result of type T. ShowSheet adds the actions, shows the
 * window, then waits for whichever comes first: SetResult completing the pending task, or
 * cancellation of CancelTokenSource. CloseSheet runs on both paths before ShowSheet returns.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using AppKit;

namespace IxdaRex
{
	public sealed class ActivatorEventArgs<T>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CancellationTokenSource m_TokenSource;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private NSWindow m_SheetWindow;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private NSView m_ContentView;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool m_IsShowing = false;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool m_IsModal;

		private NSWindow m_ParentWindow;
		private DeviceEventArgs m_ContainerView;
		private TaskCompletionSource<T> m_TaskCompletionSource;
		private IntPtr m_ModalSessionHandler;
		private Action ShowEnded;

		public ActivatorEventArgs(NSView contentView, string title = "")
			: this(null, contentView, title)
		{
		}

		public ActivatorEventArgs(NSWindow parentWindow, NSView contentView, string title = "")
		{
			// Modal mode is chosen only when the parent equals ClientManager.urlHeader. It sets
			// the window style here, and later decides between Show and ShowAsSheet and how
			// CloseSheet tears the window down.
			this.ModalMode = (parentWindow == ClientManager.urlHeader);
			this.m_ParentWindow = parentWindow;
			this.ContentView = contentView;
			this.m_ContainerView = new DeviceEventArgs(contentView, title);
			this.m_ContainerView.AutoresizingMask = (NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable);
			// The window starts at the container's current width and height, with its origin at
			// zero.
			var r = new CoreGraphics.CGRect(
				0,
				0,
				this.m_ContainerView.Frame.Width,
				this.m_ContainerView.Frame.Height);
			this.SheetWindow = new ServerToken(r, this.ModalMode ? NSWindowStyle.Titled : NSWindowStyle.DocModal);
			if (this.ModalMode)
			{
			this.SheetWindow.Title = NodeEventArgs.AppDisplayName;
			}
			this.SheetWindow.ContentView = this.m_ContainerView;
		}

		public CancellationTokenSource CancelTokenSource
		{
			get { return this.m_TokenSource; }
			private set { this.m_TokenSource = value; }
		}

		public NSWindow SheetWindow
		{
			get { return this.m_SheetWindow; }
			private set { this.m_SheetWindow = value; }
		}

		public NSView ContentView
		{
			get { return this.m_ContentView; }
			private set { this.m_ContentView = value; }
		}

		public bool IsShowing
		{
			get { return this.m_IsShowing; }
			private set { this.m_IsShowing = value; }
		}

		public bool ModalMode
		{
			get { return this.m_IsModal; }
			private set { this.m_IsModal = value; }
		}

		/// <summary>
		/// Handlers go into ShowEnded, which only ShowAsSheet invokes, right after BeginSheet; the
		/// modal path never raises it.
		/// </summary>
		public event Action ShowStarted
		{
			add { this.ShowEnded += value; }
			remove { this.ShowEnded -= value; }
		}

		public string Title
		{
			get { return this.m_ContainerView.TitleView.Value; }
			set { this.m_ContainerView.TitleView.Value = value; }
		}

		private void Show()
		{
			this.IsShowing = true;
			// CloseSheet passes this same handle to EndModalSession.
			this.m_ModalSessionHandler = NSApplication.SharedApplication.BeginModalSession(this.SheetWindow);
		}

		private void ShowAsSheet()
		{
			this.IsShowing = true;
			NSApplication.SharedApplication.BeginSheet(this.SheetWindow, this.m_ParentWindow);
			var i = this.ShowEnded;
			if (i != null)
			{
				i();
			}
		}

		public void CloseSheet()
		{
			this.IsShowing = false;
			if (this.ModalMode)
			{
				NSApplication.SharedApplication.EndModalSession(this.m_ModalSessionHandler);
				this.SheetWindow.OrderOut(this.SheetWindow);
			}
			else
			{
				NSApplication.SharedApplication.EndSheet(this.SheetWindow);
				this.SheetWindow.OrderOut(this.SheetWindow);
			}
		}

		/// <summary>
		/// TrySetResult lets only the first result complete the task and ignores later calls. The
		/// completion source exists only once ShowSheet has started, so this must not be called
		/// before then.
		/// </summary>
		public void SetResult(T result)
		{
			var t = this.m_TaskCompletionSource.TrySetResult(result);
		}

		public async Task<T> ShowSheet(string title, bool abortTask, params ActionAttribute<T>[] actions)
		{
			// This overwrites the title given to the constructor, since both write the container's
			// TitleView.
			this.Title = title;
			this.m_TokenSource = new CancellationTokenSource();
			using (this.m_TokenSource)
			{
				this.m_ContainerView.AddActions(actions);
				this.m_TaskCompletionSource = new TaskCompletionSource<T>();
				if (this.ModalMode)
				{
					this.Show();
				}
				else
				{
					this.ShowAsSheet();
				}
				// This task ties up a thread-pool thread, which stays blocked on the token's wait
				// handle until the source is cancelled.
				var cancelSheetTask = Task.Factory.StartNew(this.CheckCancelToken);

				var sheetTask = await Task.WhenAny(this.m_TaskCompletionSource.Task, cancelSheetTask);
				this.CloseSheet();

				// When cancellation wins the race, the caller gets default(T), for example false
				// when T is bool.
				if (sheetTask == cancelSheetTask)
				{
					return default(T);
				}

				return await this.m_TaskCompletionSource.Task;
			}
		}
		
		private bool CheckCancelToken()
		{
			return this.CancelTokenSource.Token.WaitHandle.WaitOne();
		}
	}
}
