/*
 * Generic prompt that shows caller content in a window and awaits the user's choice of a value of
 * type A. The window is a sheet on a parent window, or an application modal session when the
 * parent equals ReferenceStream.managerMap. The constructor wraps the content in a ToolboxDesigner
 * inside an EmulatorService window. The async IncreaseConfig adds buttons, shows the window and
 * races the result source against cancellation. Response buttons complete the result through
 * IncreaseConfig(A), and CopyResource ends the session or sheet and hides the window.
 */
using System;
using AppKit;
using Foundation;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class XmlFileToken<A>
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CancellationTokenSource cancelTokenSource;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private NSWindow sheetWindow;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private NSView contentView;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isShowing;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool modalMode;

		public CancellationTokenSource CancelTokenSource
		{
			get
			{
				return this.cancelTokenSource;
			}

			private set
			{
				this.cancelTokenSource = value;
			}
		}

		private NSWindow parentWindow;

		public NSWindow SheetWindow
		{
			get
			{
				return this.sheetWindow;
			}

			private set
			{
				this.sheetWindow = value;
			}
		}

		public NSView ContentView
		{
			get
			{
				return this.contentView;
			}

			private set
			{
				this.contentView = value;
			}
		}
		private ToolboxDesigner contentHost;
		/// <summary>
		/// Replaced on each call to the async method; IncreaseConfig(A) completes whichever source
		/// is current.
		/// </summary>
		private TaskCompletionSource<A> resultSource;

		public bool IsShowing
		{
			get
			{
				return this.isShowing;
			}

			private set
			{
				this.isShowing = value;
			}
		}
		/// <summary>
		/// Handle from BeginModalSession, kept so that CopyResource can pass it to EndModalSession.
		/// </summary>
		private IntPtr modalSession;

		public bool ModalMode
		{
			get
			{
				return this.modalMode;
			}

			private set
			{
				this.modalMode = value;
			}
		}

		/// <summary>
		/// Works only if a non-empty title was given at construction, because only then does the
		/// host create TitleView.
		/// </summary>
		public string Title
		{
			get
			{
				return this.contentHost.TitleView.Value;
			}

			set
			{
				this.contentHost.TitleView.Value = value;
			}
		}

		public event Action Shown;

		public XmlFileToken(NSView content, string title = "") : this(null, content, title)
		{
		}

		public XmlFileToken(NSWindow parentWindow, NSView content, string title = "") : base()
		{
			ModalMode = parentWindow == ReferenceStream.managerMap;

			this.parentWindow = parentWindow;
			ContentView = content;

			contentHost = new ToolboxDesigner(content, title);
			contentHost.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

			var frame = new CGRect(WindowLayout.IncreaseConfig(0), WindowLayout.IncreaseConfig(0), contentHost.Frame.Width, contentHost.Frame.Height);
			// A modal window gets a title bar showing the app display name, while a sheet uses the
			// document-modal style.
			this.SheetWindow = new EmulatorService(frame, !ModalMode ? NSWindowStyle.DocModal : NSWindowStyle.Titled);
			if (ModalMode)
				this.SheetWindow.Title = ComponentEditor.AppDisplayName;
			this.SheetWindow.ContentView = contentHost;
		}

		/// <summary>
		/// Starts a modal session; unlike BeginSheet, it does not raise Shown.
		/// </summary>
		private void BeginModal()
		{
			this.IsShowing = true;
			this.modalSession = NSApplication.SharedApplication.BeginModalSession(this.SheetWindow);
		}

		private void BeginSheet()
		{
			this.IsShowing = true;

			NSApplication.SharedApplication.BeginSheet(this.SheetWindow, parentWindow);

			if (this.Shown != null)
			{
				this.Shown();
			}
		}

		/// <summary>
		/// Clears IsShowing first, then ends whichever presentation ModalMode selected and orders
		/// the window out.
		/// </summary>
		public void CopyResource()
		{
			this.IsShowing = false;

			if (ModalMode)
			{
				NSApplication.SharedApplication.EndModalSession(this.modalSession);
				this.SheetWindow.OrderOut(this.SheetWindow);
			}

			else
			{
				NSApplication.SharedApplication.EndSheet(this.SheetWindow);
				this.SheetWindow.OrderOut(this.SheetWindow);
			}
		}

		/// <summary>
		/// Shows the window with a cancel button and one button per response, and returns the
		/// chosen response's Result. Cancelling (the cancel button or CancelTokenSource) closes
		/// the window and throws OperationCanceledException; a chosen response closes it only when
		/// closeOnResult is set, so a caller may validate and show it again.
		/// </summary>
		public async Task<A> IncreaseConfig(string cancelTitle, bool closeOnResult, params FormEditor<A>[] responses)
		{
			this.resultSource = new TaskCompletionSource<A>();
			// Buttons are added only on the first call. Later calls keep the first call's cancel
			// title and responses, and they reuse the same token source.
			if (this.CancelTokenSource == null)
			{
				this.CancelTokenSource = new CancellationTokenSource();
				this.contentHost.AddButton(cancelTitle, this.CancelTokenSource.Cancel);
				foreach (var response in responses)
				{
					// Result is read when the button is created and captured for its click.
					var result = response.Result;
					this.contentHost.AddButton(response.Text, () => this.IncreaseConfig(result));
				}
			}

			// If the window is already showing, for example after a result with closeOnResult
			// false, it stays on screen unchanged.
			if (!this.IsShowing)
			{
				if (ModalMode)
					BeginModal();
				else
					BeginSheet();
			}

			// WaitForCancel blocks a thread-pool thread until the token is cancelled.
			var cancelTask = Task.Run(() => WaitForCancel());
			var finished = await Task.WhenAny(this.resultSource.Task, cancelTask);
			// Once cancelled, the token stays signalled, so later calls also end here and throw.
			if (finished == cancelTask)
			{
				if (this.IsShowing)
					CopyResource();
				throw new OperationCanceledException(this.CancelTokenSource.Token);
			}

			if (closeOnResult)
				CopyResource();
			// The task has already completed, so this await returns its value immediately.
			return await this.resultSource.Task;
		}

		/// <summary>
		/// TrySetResult ignores further clicks after the first result, until the next call replaces
		/// the source.
		/// </summary>
		public void IncreaseConfig(A result)
		{
			this.resultSource.TrySetResult(result);
		}

		private bool WaitForCancel()
		{
			// WaitOne without a timeout returns true once the token is cancelled.
			var cancelled = CancelTokenSource.Token.WaitHandle.WaitOne();

			return cancelled;
		}
	} /* XmlFileToken<A> */
} /* IxdaRex */
