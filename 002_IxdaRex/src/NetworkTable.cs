/*
 * A text field that reports edits to its text and quick clicks after it gains focus.
 * BecomeFirstResponder stores the focus time and the text at that moment. That stored text is the
 * baseline that backspace commands and DidEndEditing compare against before they raise
 * OnHostnameChanged. A click starts a short timer whose callback raises
 * OnFilterLoadAvailable(true) when the click came soon after focus. Ending an edit raises it with
 * false. While editing, key codes 126 and 125 raise OnIncrementHop with +1 and -1.
 */
using System;
using ObjCRuntime;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class NetworkTable : NSTextField
	{
		bool isOurEditing = false;
		string preEditValue = "";
		long clickTime = 0;
		public NetworkTable ()
		{
			// Routes the field editor's commands to HandleCommandBySelector before AppKit's
			// default handling.
			base.DoCommandBySelector = this.HandleCommandBySelector;
			
			// The click check runs later, from a one-shot 50 ms timer, not inside the recognizer
			// callback.
			this.AddGestureRecognizer (new NSClickGestureRecognizer (((rec) => {
				
				
				// Handle the click...
				var clickBrain = NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (50), this.DoClickyBrak);	
				
				
			})));
			
		}
		
		#region public events
		public event Action<bool> OnFilterLoadAvailable;
		public event Action<int> OnIncrementHop;
		
		public event Action<string> OnHostnameChanged;
		
		#endregion
		#region private methods
		private bool HandleCommandBySelector (NSControl control, NSTextView textView, Selector selector)
		{
			if (selector.Name == "deleteBackward:") 
			{
				// Returning true below marks backspace as handled, so the text view does not run
				// its own deletion. OnHostnameChanged fires only when the text differs from the
				// baseline.
				if (this.StringValue != preEditValue)
				{
					// isOurEditing is cleared while handlers run, so a call to
					// SetEditingStringVal_no_propagate from a handler is not skipped by its
					// equality check.
					this.isOurEditing = false;
					Console.WriteLine("Do Hostname "+this.StringValue);
					OnHostnameChanged (this.StringValue);
					this.isOurEditing = true;
				}
				// Respond to the key press...
				return(true);
			}
			
			
			
			// Still let Xamarin.Mac do its work...
			return(false);
		}
		public void SetEditingStringVal_no_propagate(string strVal)
		{
			
			// While the user is editing, an identical value changes nothing. Any other value
			// replaces both the text and the baseline, so later comparisons see it as unchanged
			// and raise no event.
			if (isOurEditing == true)
			{
				// we're trying to change the text that the user was editing...
				if (strVal == preEditValue)
				{
					// ...but it's the same, so we can just ignore it
					return;
				}
			}
			preEditValue = strVal;
			this.StringValue = strVal;
		}
		public override bool BecomeFirstResponder ()
		{
			
			// Ticks are 100 ns units. DoClickyBrak measures the time since focus from this value.
			this.clickTime = DateTime.Now.Ticks;
			
			this.isOurEditing = true;
			this.preEditValue = this.StringValue;
			
			return base.BecomeFirstResponder ();
		}
		
		public override void DidEndEditing (NSNotification notification)
		{
			this.isOurEditing = false;
			OnFilterLoadAvailable (false);
			base.DidEndEditing (notification);
			
			// Compares against the baseline from BecomeFirstResponder or the last
			// SetEditingStringVal_no_propagate.
			if(this.StringValue != preEditValue)
			{
				OnHostnameChanged (this.StringValue);
			}
		}
		public override bool PerformKeyEquivalent (NSEvent theEvent)
		{
			
			// Hop events fire only while editing and with a subscriber. The event always falls
			// through to base, so the key is not consumed here.
			if (this.isOurEditing)
			{
				if (OnIncrementHop != null)
				{
					switch (theEvent.KeyCode)
					{
					case 126:
						OnIncrementHop (1);
						break;
					case 125:
						OnIncrementHop (-1);
						break;
					}
				}
			}
			return base.PerformKeyEquivalent (theEvent);
		}
		void DoClickyBrak (NSTimer obj)
		{
			var clickyClick = this.Window.FirstResponder as NSTextView;
			// A null result, when the first responder is no text view, fails the "== true" test.
			var recognized =  clickyClick?.IsDescendantOf (this);
			if (recognized == true) 
			{
				// anyway, switcheroo to edit mode and add click counter..
				if (this.Enabled && this.clickTime != 0)
				{
					// For example, 1,500,000 ticks is 150 ms, which is under 250, so the event
					// fires.
					var deltaTime = new TimeSpan (((DateTime.Now.Ticks - this.clickTime)));
					if (deltaTime.TotalMilliseconds < 250)
					{
						OnFilterLoadAvailable?.Invoke (true);
					}
				}
			}
		}
		#endregion
	}
}
