/*
 * Presents a content view plus button row in a window, either as an application-modal session or
 * as a sheet on an owner window. The constructor picks the mode, wraps the view in an
 * AddinDictionary and builds the window. IncreaseConfig() opens the modal form and RebuildControl
 * opens the sheet form. CopyResource closes whichever one ModalMode names, so it must match the
 * opening call. Buttons are supplied later through IncreaseConfig(actions).
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    public sealed class MemoryOptions
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        CancellationTokenSource cancelSource = null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        NSWindow sheet = null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        NSView content = null;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool showing = false;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool modal = false;

        NSWindow ownerWindow;
        AddinDictionary buttonView;
        /// <summary>
        /// This handle is filled only by IncreaseConfig() and is read by CopyResource's modal
        /// branch.
        /// </summary>
        IntPtr session;

        public MemoryOptions(NSView view, string text = "") : this(null, view, text)
        {
        }

        public MemoryOptions(NSWindow window, NSView view, string text = "")
        {
            // Modal mode is chosen only when the owner window equals ReferenceStream.managerMap.
            ModalMode = (ReferenceStream.managerMap == window);
            ownerWindow = window;
            ContentView = view;
            buttonView = new AddinDictionary(view, text);
            // Autoresizing keeps the button view the size of the window content, so its resize
            // handler reflows the buttons.
            buttonView.AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable;
            // The window frame takes its size from the button view, which is the content plus the
            // button strip.
            var frame = new CGRect(0, 0, buttonView.Frame.Width, buttonView.Frame.Height);
            NSWindowStyle style;

            // A modal window gets a titled style and the app name as its title, while the sheet
            // uses the DocModal style.
            if (ModalMode) {
                style = NSWindowStyle.Titled;
            } else {
                style = NSWindowStyle.DocModal;
            }

            SheetWindow = new EmulatorService(frame, style);

            if (ModalMode) {
                SheetWindow.Title = ComponentEditor.AppDisplayName;
            }

            SheetWindow.ContentView = buttonView;
        }

        public CancellationTokenSource CancelTokenSource { get { return cancelSource; } private set { cancelSource = value; } }
        public NSWindow SheetWindow { get { return sheet; } private set { sheet = value; } }
        public NSView ContentView { get { return content; } private set { content = value; } }
        public bool IsShowing { get { return showing; } private set { showing = value; } }
        public bool ModalMode { get { return modal; } private set { modal = value; } }

        public void IncreaseConfig()
        {
            IsShowing = true;
            // The session returned here must be kept so CopyResource can end it.
            session = NSApplication.SharedApplication.BeginModalSession(SheetWindow);
        }

        public void RebuildControl()
        {
            IsShowing = true;
            // This attaches the window to ownerWindow as a sheet, and the non-modal branch of
            // CopyResource ends it.
            NSApplication.SharedApplication.BeginSheet(SheetWindow, ownerWindow);
        }

        public void IncreaseConfig(List<FormEventArgs> actions)
        {
            buttonView.IncreaseConfig(actions);
        }

        /// <summary>
        /// Both branches end the session or sheet and then order the window out so it is hidden.
        /// </summary>
        public void CopyResource()
        {
            IsShowing = false;

            if (ModalMode) {
                NSApplication.SharedApplication.EndModalSession(session);
                SheetWindow.OrderOut(SheetWindow);
            } else {
                NSApplication.SharedApplication.EndSheet(SheetWindow);
                SheetWindow.OrderOut(SheetWindow);
            }
        }
    }
}
