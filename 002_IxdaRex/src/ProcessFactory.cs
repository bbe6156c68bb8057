/*
 * A 300 by 20 flipped view holding a determinate progress bar that ranges from 0 to 100. Its value
 * setter posts to the main thread, so it can be called from background progress events.
 */
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class ProcessFactory : NSView
	{
		NSProgressIndicator addressHandle;

		public ProcessFactory()
		{
			Frame = new CGRect(0, 0, 300, 20);
			addressHandle = new NSProgressIndicator();
			addressHandle.Indeterminate = false;
			addressHandle.MinValue = 0;
			addressHandle.MaxValue = 100;
			addressHandle.Frame = Frame;
			AddSubview(addressHandle);
		}

		public override bool IsFlipped
		{
			get
			{
				return true;
			}
		}

		public void ReplaceRegistry(float toSet)
		{
			this.BeginInvokeOnMainThread(() => addressHandle.DoubleValue = toSet);
		}
	}
}
