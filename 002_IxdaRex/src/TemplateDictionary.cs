/*
 * Wraps content in a ServerStack inside its own window and shows it either as an application modal
 * session or as a document-modal sheet on a parent window, chosen once in the constructor.
 * ExitOptions closes whichever form was opened, and a result can be supplied to a pending task
 * source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    public sealed class TemplateDictionary<TResult>
    {
        private NSWindow parentWindow;
        private ServerStack stack;
        private TaskCompletionSource<TResult> resultSource;
        private IntPtr modalSession;

        public CancellationTokenSource CancelTokenSource { get; private set; }

        public NSWindow SheetWindow { get; private set; }

        public NSView ContentView { get; private set; }

        public bool IsShowing { get; private set; }

        public bool ModalMode { get; private set; }

        public event Action SheetShown;

        public string Title
        {
            get { return stack.TitleView.Value; }
            // TitleView exists only when the constructor received a non-empty title.
            set { stack.TitleView.Value = value; }
        }

        public TemplateDictionary(NSView content, string title = "") : this(null, content, title)
        {
        }

        public TemplateDictionary(NSWindow parent, NSView content, string title = "")
        {
            // ModalMode is true only when the parent equals ResourceDictionary.addressHandle. It
            // fixes both the window style and the way the window is later closed.
            ModalMode = parent == ResourceDictionary.addressHandle;

            parentWindow = parent;
            ContentView = content;

            stack = new ServerStack(content, title);
            stack.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;

            CGRect frame = new CGRect(0, 0, stack.Frame.Width, stack.Frame.Height);
            SheetWindow = new DialogSerializer(frame, ModalMode ? NSWindowStyle.Titled : NSWindowStyle.DocModal);

            if (ModalMode)
            {
                SheetWindow.Title = ComponentEditor.AppDisplayName;
            }

            SheetWindow.ContentView = stack;
        }

        private void ShowModal()
        {
            IsShowing = true;
            // The session handle is kept because ExitOptions must pass the same one to
            // EndModalSession.
            modalSession = NSApplication.SharedApplication.BeginModalSession(SheetWindow);
        }

        private void ShowSheet()
        {
            IsShowing = true;
            NSApplication.SharedApplication.BeginSheet(SheetWindow, parentWindow);
            SheetShown?.Invoke();
        }

        public void ExitOptions()
        {
            if (!NSThread.IsMain)
            {
                // Calls from other threads re-queue themselves on the main thread and return at
                // once, so the window may still be visible when this call returns.
                ComponentEditor.Instance.BeginInvokeOnMainThread(ExitOptions);
                return;
            }

            IsShowing = false;

            if (ModalMode)
            {
                NSApplication.SharedApplication.EndModalSession(modalSession);
                SheetWindow.OrderOut(SheetWindow);
            }
            else
            {
                NSApplication.SharedApplication.EndSheet(SheetWindow);
                SheetWindow.OrderOut(SheetWindow);
            }
        }

        public void ReplaceRegistry(TResult result)
        {
            // TrySetResult completes the task only once, and later results are ignored.
            resultSource.TrySetResult(result);
        }
    }
}
