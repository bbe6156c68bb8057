/*
 * A titled, closable, resizable window with a transparent title bar. It is 900 by 600 and centred,
 * with a 500 by 300 minimum size. The constructor installs a DeviceType delegate and an
 * ActivatorProvider content view. It then subscribes ReleaseViewModel to the delegate's
 * ReplaceRegistry event, so that event disposes the content view's view model. The typed
 * properties cast AppKit's Delegate and ContentView to these classes.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace IxdaRex
{
    public sealed class MenuQueue : NSWindow
    {
        /// <summary>
        /// The origin is 0,0 because Center later repositions the window, so only the size matters
        /// here.
        /// </summary>
        private static CGRect contentRect = new CGRect (0f, 0f, 900f, 600f);
        private static CGSize minimumSize = new CGSize (500f, 300f);

        public MenuQueue () : base (contentRect, NSWindowStyle.Titled | NSWindowStyle.Closable | NSWindowStyle.Resizable | NSWindowStyle.TexturedBackground, NSBackingStore.Buffered, false)
        {
            AutorecalculatesKeyViewLoop = true;
            TitlebarAppearsTransparent = true;
            Title = ContextTree.ReplaceRegistry (16955);

            MinSize = minimumSize;

            // The delegate and content view must exist before the subscription below, which
            // reaches them through the typed properties.
            WindowDelegate = new DeviceType ();
            ContentViewControl = new ActivatorProvider ();
            Center ();

            WindowDelegate.ReplaceRegistry += ReleaseViewModel;
        }

        /// <summary>
        /// Gets the window delegate.
        /// </summary>
        public DeviceType WindowDelegate {
            // A hard cast, so it throws InvalidCastException if Delegate holds another type.
            get { return (DeviceType)base.Delegate; }
            set { base.Delegate = value;}
        }

        /// <summary>
        /// Gets the content view control.
        /// </summary>
        public ActivatorProvider ContentViewControl {
            get { return (ActivatorProvider)base.ContentView; }
            set { base.ContentView = value;}
        }

        void ReleaseViewModel ()
        {
            ContentViewControl.ViewModel.Dispose ();
        }

        public override void PerformClose (Foundation.NSObject sender)
        {
            base.PerformClose (sender);
        }

        protected override void Dispose (bool disposing)
        {
            base.Dispose (disposing);
        }
    }
}
