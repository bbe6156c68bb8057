/*
 * A square-bezel button that implements ConfigQueue and reports clicks, focus gain and focus loss
 * as events that pass the button itself. Each public event only adds and removes handlers on a
 * private backing event. The overrides raise those events and then defer to AppKit.
 */
using System;
using Foundation;
using AppKit;


namespace IxdaRex
{
    public sealed class OutlineSerializer : NSButton, ConfigQueue
    {
        public OutlineSerializer()
        {
            BezelStyle = NSBezelStyle.RegularSquare;
            // The click event is wired in the constructor, so every activation reaches OnTouch.
            base.Activated += OnTouch;
        }

        private event DatabaseList<ConfigQueue> lostFocusHandlers;
        public event DatabaseList<ConfigQueue> LostKeyboardFocus
        {
            add { lostFocusHandlers += value; }
            remove { lostFocusHandlers -= value; }
        }

        private event DatabaseList<ConfigQueue> receivedFocusHandlers;
        public event DatabaseList<ConfigQueue> ReceivedKeyboardFocus
        {
            add { receivedFocusHandlers += value; }
            remove { receivedFocusHandlers -= value; }
        }

        public AppKit.NSControl NativeControl
        {
            // The button is its own native control.
            get { return this; }
        }

        private event DatabaseList<OutlineSerializer> clickHandlers;
        public event DatabaseList<OutlineSerializer> Click
        {
            add { clickHandlers += value; }
            remove { clickHandlers -= value; }
        }

        private void OnTouch(object sender, EventArgs e)
        {
            if (clickHandlers != null)
            {
                clickHandlers(this);
            }
        }

        /// <summary>
        /// The handlers run before the base call, so they fire even if the base refuses to give up
        /// focus.
        /// </summary>
        public override bool ResignFirstResponder()
        {
            if (lostFocusHandlers != null)
            {
                lostFocusHandlers(this);
            }

            return base.ResignFirstResponder();
        }

        public override bool BecomeFirstResponder()
        {
            if (receivedFocusHandlers != null)
            {
                receivedFocusHandlers(this);
            }

            // Focus-gain handlers run before AppKit decides, so they fire whatever the base
            // returns.
            return base.BecomeFirstResponder();
        }
    }
}
