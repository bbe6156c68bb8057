/*
 * A fixed 300 by 20 point view that hosts a determinate progress indicator running from 0 to 100.
 * SetProgress can be called from any thread, because it hands the update to the main thread.
 */
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
    public sealed class ProgressBarView : NSView
    {
        NSProgressIndicator progressIndicator;
        public ProgressBarView()
        {
            Frame = new CGRect(0, 0, 300, 20);

            progressIndicator = new NSProgressIndicator 
            {
                Indeterminate = false,
                MinValue = 0.0,
                MaxValue = 100.0
            };
            // The view's frame starts at 0,0, so copying it makes the indicator fill the whole
            // view.
            progressIndicator.Frame = Frame;
            AddSubview(progressIndicator);
        }

        /// <summary>
        /// Flipped coordinates put the origin at the top-left, with y growing downward.
        /// </summary>
        public override bool IsFlipped => true;

        public void SetProgress(float value)
        {
            InvokeOnMainThread(() => progressIndicator.DoubleValue = value);
        }
    }
}
