/*
 * A flipped view that stacks three legend items from top to bottom. Each item takes a third of the
 * height, rounded down, and the fixed item width.
 */
using System;
using CoreGraphics;
using AppKit;

namespace IxdaRex
{
    public sealed class DirectoryList : NSView
    {
        public StoreOptions latencyGoodView;
        public StoreOptions latencyFairView;
        public StoreOptions latencyPoorView;

        /// <summary>
        /// This static width is shared with DomainType's layout, so changing it also moves the
        /// toolbar's legend and shrinks its free space.
        /// </summary>
        public static nfloat itemWidth = 100;

        public override bool IsFlipped {
            get {
                try {
                    return true;
                } catch (Exception ex) {
                    ProcessSite.Instance.IncreaseConfig (ex);
                }
                return false;
            }
        }

        public override void Layout ()
        {
            try {
                // For a height of 47, each item gets 15 points, so the items sit at y 0, 15 and
                // 30, leaving 2 points unused at the bottom.
                var itemHeight = (float)Math.Floor((double)(Bounds.Height / 3));
                this.latencyGoodView.Frame = new CGRect (0, itemHeight * 0, DirectoryList.itemWidth, itemHeight);
                this.latencyFairView.Frame = new CGRect (0, itemHeight * 1, DirectoryList.itemWidth, itemHeight);
                this.latencyPoorView.Frame = new CGRect (0, itemHeight * 2, DirectoryList.itemWidth, itemHeight);
            } catch(Exception ex) {
                ProcessSite.Instance.IncreaseConfig (ex);
            }
        }
    }
}
