/*
 * A flipped text field with a Label text view that Layout places at a fixed frame. With a
 * subscriber attached, backspace raises OnSessionBegin and is swallowed. As in the sibling field,
 * focus records a time, and a click-started 50 ms timer raises OnFilterLoadAvailable when that
 * focus was under 250 ms earlier. Ending an edit raises OnSessionTimeExpired.
 */
using System;
using ObjCRuntime;
using AppKit;
using Foundation;
using CoreGraphics;

namespace IxdaRex
{
	public sealed class NetworkTableGroupLabel : NSTextField
	{
		long clickTime = 0;
		
		public NetworkTableGroupLabel ()
		{
			
			base.DoCommandBySelector = this.GenerateMaterial;
			
			this.AddGestureRecognizer (new NSClickGestureRecognizer (((rec) => {
				
				
				// Handle the click...
				var clickBrain = NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (50), this.DoClickyBrak);	
				
				
			})));
			
		}
		public event Action OnFilterLoadAvailable;
		public event Action OnSessionBegin;
		#region private methods
		/// <summary>
		/// Flipped coordinates put the origin at the top-left, so the Label's y of 6 counts down
		/// from the top.
		/// </summary>
		public override bool IsFlipped {
			get {
				return true;
			}
		}
		bool GenerateMaterial (NSControl control, NSTextView textView, Selector selector)
		{
			// With no subscriber, this returns false and backspace falls through to the text
			// view's normal deletion.
			if (OnSessionBegin != null) {
				if (selector.Name == "deleteBackward:") {			
					
					// Respond to the key press...
					OnSessionBegin ();
					
					// no actual value change, since we're using commit as accept action
					return (true);
				}
			}
			return (false);
			
		}
		public NSTextView Label { get; set; }
		public new NetworkTableCell Cell
		{
			// The cast throws if the cell is not a NetworkTableCell.
			get { return (NetworkTableCell)base.Cell; }
			set { base.Cell = value; }
		}
		public override void Layout ()
		{
			base.Layout ();
			// Label must be assigned before layout runs, since it is dereferenced here.
			Label.Frame = new CGRect (3, 6, 55, 25);
			base.Cell.UsesSingleLineMode = true;
			base.Cell.Wraps = false;
			base.Cell.Scrollable = true;
		}
		public event Action OnSessionTimeExpired;
		
		public override bool BecomeFirstResponder ()
		{
			
			this.clickTime = DateTime.Now.Ticks;
			
			
			return base.BecomeFirstResponder ();
		}
		public override void DidEndEditing (NSNotification notification)
		{
			
			
			
			// Raised before the base class finishes ending the edit.
			OnSessionTimeExpired ();
			
			base.DidEndEditing (notification);
		}
		void DoClickyBrak (NSTimer obj)
		{
			var clickyClick = this.Window.FirstResponder as NSTextView;
			var recognized = clickyClick?.IsDescendantOf (this);
			if (recognized == true) {
				
				// anyway, switcheroo to edit mode and add click counter..
				if (this.Enabled && this.clickTime != 0) {
					var deltaTime = new TimeSpan (((DateTime.Now.Ticks - this.clickTime)));
					if (deltaTime.TotalMilliseconds < 250) {
						OnFilterLoadAvailable ();
					}
				}
				
			}
		}
		#endregion
	}
}
