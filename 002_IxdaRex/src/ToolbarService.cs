/*
 * A view controller that pairs a text field with a popup list of choices. The constructor
 * subscribes to the FormEventArgs text widget's bool, index and string events. Index and string
 * changes are forwarded through SelectionChanged and TextChanged, and a choice picked in the
 * ActivityAttribute popup goes to OnPopupTextSelected. LoadView builds the pane around that same
 * widget, with the initial text, the placeholder and a centered title. A true bool event shows the
 * popup after 5 ms and returns focus to the text field. A false one hides it after 5 ms, unless a
 * check of the first responder against the text field succeeds.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class ToolbarService : NSViewController
	{
		public ToolbarService (string title, string placeholder, string text, IList<string> comboResults)
		{
			titleText = title;
			initialText = text;
			placeholderText = placeholder;
			controlEventArgs = new FormEventArgs ();
			controlEventArgs.TextWidget.TextField.ReplaceRegistry += new Action<bool> (OnFocusChanged);
			controlEventArgs.ReplaceRegistry += new Action<int> (OnSelectionChanged);
			controlEventArgs.ReplaceRegistry += new Action<string> (OnTextChanged);

			TimePopupController = new ActivityAttribute (comboResults);
			TimePopupController.ReplaceRegistry += new Action<string> (OnPopupTextSelected);
		}

		private readonly FormEventArgs controlEventArgs;
		private readonly string titleText;
		private readonly string initialText;
		private readonly string placeholderText;
		private ActivityAttribute timePopupController;

		public event Action<int> SelectionChanged;
		public event Action<string> TextChanged;
		
		public PaneType Pane {
			get {
				return (PaneType) base.View;
			}
			set {
				base.View = value;
			}
		}
		
		public ActivityAttribute TimePopupController {
			get {
				return timePopupController;
			}
			private set {
				timePopupController = value;
			}
		}

		private void OnTextChanged(string text)
		{
			if (TextChanged != null)
				TextChanged(text);
		}
		
		private void OnSelectionChanged(int index)
		{
			if (SelectionChanged != null)
				SelectionChanged(index);
		}
		
		private void OnFocusChanged(bool show)
		{
			if (show) {
				// Skips scheduling while the popover is already shown, so repeated true events do
				// not open it again.
				if (TimePopupController.Popover.Shown) return;
				var timer = NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (5), ShowPopup);
			} else {
				var timer = NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (5), HidePopup);
			}
		}

		private void OnPopupTextSelected(string text)
		{
			string value = ((NSControl) controlEventArgs.TextWidget.TextField).StringValue;
			
			// Only a choice that differs from the field's current text rewrites it and raises
			// TextChanged. Picking the current text does nothing.
			if (value != text) {
				SetText(text);
				
				if (TextChanged != null) TextChanged(text);
			}
		}

		public void SetText(string value)
		{
			controlEventArgs.TextWidget.TextField.ReplaceRegistry (value);
		}

		public override void LoadView()
		{
			Pane = new PaneType();
			// The pane must reuse the constructor's widget, because only that instance has the
			// event handlers attached.
			Pane.addressHandle = controlEventArgs.TextWidget;
			((NSControl) Pane.addressHandle.TextField).StringValue = initialText;
			Pane.addressHandle.TextField.PlaceholderString = placeholderText;
			Pane.AddSubview (Pane.addressHandle);
			
			Pane.ij = new AddinSite (titleText);
			((NSText) Pane.ij).Alignment = NSTextAlignment.Center;
			Pane.AddSubview (Pane.ij);
		}

		private void ShowPopup (NSTimer obj)
		{
			TimePopupController.ReplaceRegistry (Pane.ij.Frame, Pane, NSRectEdge.MaxYEdge);
			
			bool ms = Pane.Window.MakeFirstResponder (controlEventArgs.TextWidget.TextField);
		}

		private void HidePopup(NSTimer obj)
		{
			NSView nsview = Pane.Window.FirstResponder as NSView;
			bool? isFocused = nsview == null ? (bool?) null : Node.ReplaceRegistry (nsview, controlEventArgs.TextWidget.TextField, 5);
		
			// Hides only when the popover is shown and either no view holds first responder or the
			// check against the text field fails.
			if (!(isFocused.HasValue && isFocused.Value) && TimePopupController.Popover.Shown)
				TimePopupController.ReplaceRegistry ();
		}
	}
}
