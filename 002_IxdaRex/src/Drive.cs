/*
 * Wraps an NSWindow with typed accessors that expose its content controller, content view and
 * delegate as DatabaseSet, DeviceStream and OutlineTree. The nested delegate turns the native
 * will-close notification into a plain Closing event. The window also has its own WillClose event,
 * which is raised through FireWillClose.
 */
using System;

using AppKit;
using Foundation;

namespace IxdaRex
{
    public sealed class Drive : NSWindow
    {
        #region Computed Properties
        public DatabaseSet ContentController
        {
            get { return ContentViewController as DatabaseSet; }
            set { ContentViewController = value; }
        }

        public new DeviceStream ContentView
        {
            get { return base.ContentView as DeviceStream; }
            set { base.ContentView = value; }
        }

        Drive.OutlineTree Delegate
        {
            // This is a direct cast, so a delegate of another type throws InvalidCastException,
            // while a null delegate reads back as null.
            get { return (Drive.OutlineTree)base.Delegate; }
            set { base.Delegate = value; }
        }
        #endregion


        public event Action WillClose;

        private void FireWillClose()
        {
            var handler = WillClose;
            if (handler != null)
            {
                handler();
            }
        }

        sealed class OutlineTree : NSWindowDelegate
        {
            public override void WillClose(NSNotification notification)
            {
                var handler = Closing;

                if (handler != null)
                {
                    handler();
                }
            }

            public event Action Closing;
        }
    }
}
