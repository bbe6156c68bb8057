/*
 * A single-line, scrollable text field that turns editing activity into three events.
 * HandleCommand raises CommandPerformed for one command selector, matched by name against a
 * looked-up string, and only when a handler is attached. BecomeFirstResponder records when focus
 * arrived. Each click schedules a 50 ms timer, whose check raises ClickedAfterFocus if the field
 * is enabled, holds focus, and gained it under 250 ms earlier. DidEndEditing raises EditingEnded
 * before the base handling.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace IxdaRex
{
	public sealed class OptionsList : NSTextField
	{
		public OptionsList ()
		{
			base.DoCommandBySelector = HandleCommand;
			
			this.AddGestureRecognizer (new NSClickGestureRecognizer (OnClicked));
		}
		
		private long focusTicks;
		private NSTextView label;
		
		public event Action ClickedAfterFocus;
		
		public event Action EditingEnded;
		
		public event Action CommandPerformed;
		
		public override bool IsFlipped {
			get {
				return true;
			}
		}
		
		public NSTextView Label {
			get {
				return label;
			}
			set {
				label = value;
			}
		}
		
		public AspectTree TextCell {
			get {
				return (AspectTree)base.Cell;
			}
			set {
				base.Cell = value;
			}
		}
		
		private void OnClicked (NSClickGestureRecognizer obj)
		{
			var timer = NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (50), OnClickTimer);
		}
		
		private bool HandleCommand (NSControl control, NSTextView textView, Selector commandSelector)
		{
			if (CommandPerformed != null) {
				if (commandSelector.Name == ContextTree.ReplaceRegistry (2306)) {
					CommandPerformed ();
					// Returning true marks the command handled, so the field's default behavior
					// for it does not run.
					return true;
				}
			}
			return false;
		}
		
		public override void Layout()
		{
			base.Layout ();
			
			this.Label.Frame = new CGRect (3, 6, 55, 25);
			this.Cell.UsesSingleLineMode = true;
			this.Cell.Wraps = false;
			this.Cell.Scrollable = true;
		}
		
		public override bool BecomeFirstResponder ()
		{
			focusTicks = DateTime.Now.Ticks;
			return base.BecomeFirstResponder ();
		}

		public override void DidEndEditing (Foundation.NSNotification notification)
		{
			EditingEnded ();
			
			base.DidEndEditing (notification);
		}
		
		private void OnClickTimer (NSTimer obj)
		{
			NSTextView textView = this.Window.FirstResponder as NSTextView;
			bool? isFocused = textView == null ? (bool?) null : Node.ReplaceRegistry (textView, this, 5);
			
			if (isFocused.HasValue && isFocused.Value)
			{
				// focusTicks stays 0 until the field first becomes first responder. A timer check
				// 60 ms after focus passes; one 300 ms after does not.
				if (this.Enabled && focusTicks != 0) {
					if (TimeSpan.FromTicks (DateTime.Now.Ticks - focusTicks).TotalMilliseconds < 250) {
						
						ClickedAfterFocus();
					}
				}
			}
		}
	}
}
