/*
 * A segmented control split into a wide segment 0 and a fixed-width segment 1.
 */
using System;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using AppKit;

namespace IxdaRex
{
    public sealed class CommandEditor : NSSegmentedControl
    {
		public event Action ToggleClicked;

		public CommandEditor () : base()
		{
		}
		public override bool IsFlipped {
			get {
				return true;
			}
		}

		public override bool AcceptsFirstResponder ()
		{
			return true;
		}

		public override void Layout ()
		{
			// For a 60-point frame, segment 0 gets 35 points and segment 1 gets 20.
			this.SetWidth (this.Frame.Width - 25, 0);
			this.SetWidth (20, 1);
		}

		/// <summary>
		/// ToggleClicked is raised only for segment 0. Both segments are then deselected and false
		/// is returned, so the button never stays selected.
		/// </summary>
		public override bool SendAction (Selector theAction, NSObject theTarget)
		{
			if (SelectedSegment == 0) {
				ToggleClicked ();
			}
			this.SetSelected (false, 0);
			this.SetSelected (false, 1);
			return false;
		}
    }
}
