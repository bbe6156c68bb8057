/*
 * A flipped container that stacks two rows from the top edge. MiddleView is placed at y 0 with a
 * height of 25. PrefixLabel is placed 5 points below it, at y 30. Both rows take the full width of
 * the view.
 */
using System;
using System.Runtime.CompilerServices;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using AppKit;

namespace IxdaRex
{
    public sealed class ClientTree : NSView
	{
        public PackageHelper MiddleView;
		public EmulatorDesigner PrefixLabel;

		public ClientTree()
		{
		}

		public override bool IsFlipped {
			get {
				try {
					return true;
				} catch(Exception ex) {
					ProcessSite.Instance.IncreaseConfig (ex);
				}
				return false;
			}
		}

		public override void Layout ()
		{
			try {
				// Both public fields must be assigned before Layout runs, because it reads them
				// directly.
				MiddleView.Frame = new CGRect(0, 0, this.Frame.Width, 25);
				this.PrefixLabel.Frame = new CGRect (0, this.MiddleView.Frame.Bottom + 5, this.Frame.Width, 25);
			} catch(Exception ex) {
				ProcessSite.Instance.IncreaseConfig (ex);
			}
		}
	}
}
