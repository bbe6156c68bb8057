/*
 * Supplies a view controller whose root view is a DeviceStream that stretches with its container
 * in both width and height.
 */
using System;

using AppKit;

namespace IxdaRex
{
    public sealed class DatabaseSet : NSViewController
    {
        #region Computed Properties
        public new DeviceStream View
        {
            // The as cast yields null if base.View holds any other view type.
            get { return base.View as DeviceStream; }
            set { base.View = value; }
        }
        #endregion

        public override void LoadView()
        {
            try
            {
                // Create the main container view
                View = new DeviceStream();
                View.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            }
            catch (Exception ex)
            {
                // Failures go to ProcessSite.Instance.IncreaseConfig and are not rethrown, so View
                // may be left unset.
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
    }
}
