/*
 * A two-segment control that can take keyboard focus. A click on segment 0 raises an event, and
 * neither segment stays selected.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace IxdaRex
{
	public sealed class BitmapAttribute : NSSegmentedControl
	{
		public BitmapAttribute ()
		{
		}
		
		public override bool IsFlipped {
			get {
				return true;
			}
		}
		
		public event Action FirstSegmentClicked;

		public override bool AcceptsFirstResponder ()
		{
			return true;
		}
		
		public override void Layout()
		{
			// The 25 subtracted leaves room for the 20-point segment 1. For example, a 100-wide
			// frame gives segment 0 a width of 75.
			SetWidth (this.Frame.Width - 25, 0);
			SetWidth (20, 1);
		}
		
		public override bool SendAction (Selector theAction, NSObject theTarget)
		{
			if (SelectedSegment == 0) {
				FirstSegmentClicked ();
			}
			
			SetSelected (false, 0);
			SetSelected (false, 1);
			
			return false;
		}
	}
}
