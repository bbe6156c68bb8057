/*
 * Turns a borderless momentary-change button into a menu trigger. A single left click schedules a
 * one-shot timer for the system double-click interval and remembers the click event. When the
 * timer fires, ClickHandler pops up the button's Menu at that event. A second click within the
 * interval raises LongPress and clears the timer field, so the pending timer still fires but opens
 * no menu.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;


namespace IxdaRex
{
    /// <summary>
    /// Represents a borderless button with a context menu.
    /// (A single left click opens the menu, a double click raises <see cref="LongPress"/>.)
    /// </summary>
    public sealed class OutlineEventArgs : NSButton
    {
        public event Action LongPress;

		/// <summary>
		/// Non-null only while a single click is waiting to become a menu popup.
		/// </summary>
		private NSTimer _longClickTimer;
		private NSEvent _longPressEvent;

        public OutlineEventArgs()
        {
            this.BezelStyle = NSBezelStyle.RegularSquare;
            this.Bordered   = false;

            this.SetButtonType(NSButtonType.MomentaryChange);
        }

        public override bool AcceptsFirstResponder()
        {
            return true; // if you want to receive key events        
        }

        /// <summary>
        /// Returns true without calling base, so no target/action is dispatched on click.
        /// </summary>
        public override bool SendAction(Selector theAction, NSObject theTarget)
        {
            return true;
        }

        private void ClickHandler(NSTimer timer)
        {
            if (_longClickTimer != null)
            {
                _longClickTimer = null;
                this.InvokeOnMainThread(ProcessClick);
            }

			_longPressEvent = null;
        }

        public override void MouseDown(NSEvent theEvent)
        {
            if (theEvent.ButtonNumber == 0 && theEvent.ClickCount == 1)
            {
                _longClickTimer = NSTimer.CreateScheduledTimer(NSEvent.DoubleClickInterval, ClickHandler);
                _longPressEvent = theEvent;
            }
            else if (theEvent.ButtonNumber == 0 && theEvent.ClickCount == 2)
            {
				LongPress?.Invoke();
				_longClickTimer = null;
			}

            base.MouseDown(theEvent);
        }

        public override void ResetCursorRects()
        {
            base.ResetCursorRects();

            this.AddCursorRect(this.Bounds, NSCursor.ContextualMenuCursor);
        }

        private void ProcessClick()
        {
            NSMenu.PopUpContextMenu(this.Menu, _longPressEvent, this);
        }
    }
}
