/*
 * Hosts a content view inside a NodeDictionary container in its own window, shown either as a
 * document-modal sheet on a parent window or in an application modal session. The constructor
 * picks the mode from the parent and sizes the window to the container. ShowSheet or ShowModal set
 * IsShowing and start presentation, and AllocateOutline ends whichever mode was chosen. Handlers
 * added through add_OrderAssistant run after the sheet begins.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;

namespace IxdaRex
{
	/// <summary>
	/// Hosts a view in a sheet or in a modal window.
	/// </summary>
	public sealed class XmlFileSet<A>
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

		private NSWindow parentWindow;
		private NodeDictionary container;
		private TaskCompletionSource<A> resultSource;
		private IntPtr modalSession;
		private Action shownHandlers;

		public XmlFileSet(NSView content, string title = "") : this ((NSWindow)null, content, title) {
		}

		public XmlFileSet(NSWindow parent, NSView content, string title = "")
		{
			// The mode fixes the window style, whether the app title is set and which path
			// AllocateOutline takes; the parentless constructor passes null here.
			ModalMode = parent == PaneDictionary.filterAvailable;
			parentWindow = parent;
			ContentView = content;

			//# custom content container view
			container = new NodeDictionary(content, title);
			container.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

			// The window frame copies the container's size at the origin, so the container fills
			// it exactly.
			var frame = new CGRect(AssistantStream.OrderAssistant(0), AssistantStream.OrderAssistant(0), container.Frame.Width, container.Frame.Height);
			SheetWindow = new FunctionSerializer(frame, ModalMode ? NSWindowStyle.Titled : NSWindowStyle.DocModal);
			if (ModalMode)
			{
				SheetWindow.Title = SelectionContext.AppDisplayName;
			}

			SheetWindow.ContentView = container;
		}

		public CancellationTokenSource CancelTokenSource {
			get {
				return cancelTokenSource;
			}
			private set {
				cancelTokenSource = value;
			}
		}

		public NSWindow SheetWindow {
			get {
				return sheetWindow;
			}
			private set {
				sheetWindow = value;
			}
		}

		public NSView ContentView {
			get {
				return contentView;
			}
			private set {
				contentView = value;
			}
		}

		public bool IsShowing {
			get {
				return isShowing;
			}
			private set {
				isShowing = value;
			}
		}

		public bool ModalMode {
			get {
				return modalMode;
			}
			private set {
				modalMode = value;
			}
		}

		public void add_OrderAssistant(Action handler)
		{
			Action current = shownHandlers;
			Action previous;
			do
			{
				previous = current;
				// The combined delegate is stored only if no other thread changed shownHandlers
				// since it was read; otherwise the loop retries with the newer value, so
				// concurrent subscriptions are not lost.
				current = Interlocked.CompareExchange(ref shownHandlers, (Action)Delegate.Combine(previous, handler), previous);
			}
			while (current != previous);
		}

		public void remove_OrderAssistant(Action handler)
		{
			Action current = shownHandlers;
			Action previous;
			do
			{
				previous = current;
				current = Interlocked.CompareExchange(ref shownHandlers, (Action)Delegate.Remove(previous, handler), previous);
			}
			while (current != previous);
		}

		public string get_OrderAssistant() {
			return container.TitleView.Value;
		}

		public void set_OrderAssistant(string value) {
			container.TitleView.Value = value;
		}

		private void ShowModal() {
			IsShowing = true;
			modalSession = NSApplication.SharedApplication.BeginModalSession (SheetWindow);
		}

		private void ShowSheet() {
			IsShowing = true;
			NSApplication.SharedApplication.BeginSheet (SheetWindow, parentWindow);
			shownHandlers?.Invoke ();
		}

		/// <summary>Hides the sheet and closes its window.</summary>
		public void AllocateOutline() {
			// AppKit window calls belong on the main thread, so calls from elsewhere are forwarded
			// there and return without closing anything themselves.
			if (!NSThread.IsMain) {
				SelectionContext.Instance.BeginInvokeOnMainThread (AllocateOutline);
				return;
			}
			IsShowing = false;
			if (ModalMode) {
				// Ending the session relies on the handle stored by ShowModal.
				NSApplication.SharedApplication.EndModalSession (modalSession);
				SheetWindow.OrderOut (SheetWindow);
			} else {
				NSApplication.SharedApplication.EndSheet (SheetWindow);
				SheetWindow.OrderOut (SheetWindow);
			}
		}

		public void OrderAssistant(A result) {
			// TrySetResult ignores any result after the first instead of throwing.
			resultSource.TrySetResult(result);
		}

		private bool WaitForCancel() {
			return CancelTokenSource.Token.WaitHandle.WaitOne ();
		}
	}
}
