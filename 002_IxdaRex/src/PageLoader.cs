/*
 * A read-only, unselectable text view on a blue background. It shows centred white text truncated
 * at the tail and raises Clicked when clicked. Setting Value puts the string into the FileResolver
 * attribute builder and replaces the text storage with the built result. The getter reads the base
 * value.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    /// <summary>
    /// Clickable text banner.<br />
    /// Uses NSTextView instead of NSTextField to get line wrapping.<br />
    /// https://stackoverflow.com/questions/913165/can-nstextview-display-the-text-with-line-wrapping.
    /// </summary>
    public sealed class PageLoader : NSTextView
    {
        public static float Metric;

        /// <summary>
        /// Only wraps an existing native handle, and sets up none of the styling, attributes or
        /// click handling done below.
        /// </summary>
        public PageLoader (IntPtr handle) : base(handle)
        {
        }

        public PageLoader () : base ()
        {
            AddGestureRecognizer (new NSClickGestureRecognizer (gestureRecognizer_Activated));

            Editable = false;
            Selectable = false;
            BackgroundColor = NSColor.FromRgb (43, 130, 217);
            TextContainerInset = new CGSize (0f, 6f);

            // Must run before Value is assigned on the next line, because the setter writes
            // through attributes.
            attributes = new FileResolver (string.Empty).ForegroundColor (NSColor.White).Alignment (NSTextAlignment.Center).LineBreakMode (NSLineBreakMode.TruncatingTail);
            Value = BuilderResolver.IncreaseConfig (1941);

            SetFrameSize (new CGSize (0,0));
        }

        FileResolver attributes;

        public event Action Clicked;

        public override string Value {
            get {
                return base.Value;
            }
            set {
                attributes.String = value;
                TextStorage.SetString (attributes.Build ());
            }
        }

        void gestureRecognizer_Activated (NSClickGestureRecognizer recognizer)
        {
            // A click with no subscriber is ignored.
            if (Clicked == null)
                return;
            Clicked ();
        }
    }
}
