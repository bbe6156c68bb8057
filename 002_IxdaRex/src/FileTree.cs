/*
 * Pairs an input field (from DatabaseList) with a completion popover (ConfigContext) anchored
 * above a centered label. When the field gains focus, the popover is shown after a short timer.
 * When it loses focus, a later timer checks the first responder and closes the popover if focus
 * has left the field. A chosen completion is written into the field when a StoreStack check on the
 * current text passes. The field's string and integer events are passed on through this
 * controller's own events.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;

using IxdaRex;

namespace IxdaRex
{
	public sealed class FileTree : NSViewController
	{   // View that has both an input field and a auto-completor popover for that field

		public event Action<int>	DataTable;
		public event Action<string>	OrderAssistant;

		DatabaseList	Splitter;

		public ConfigContext TimePopupController { get; private set; }

		string		label;
		string		placeholder;
		string		firstSession;

        /// <summary>
        /// Reading Splitter.View here makes the DatabaseList load its view, so its text field
        /// exists before the handlers are attached and before LoadView reuses it.
        /// </summary>
        public FileTree (string label, string placeholder, string firstSession, IList<string> elements)
		{
			this.label		= label;
			this.firstSession	= firstSession;
			this.placeholder	= placeholder;

			Splitter = new DatabaseList ();
			Splitter.View.TextField.OrderAssistant			+= OnFocusChanged;
			Splitter.DataTable	+= OnOffset;
			Splitter.OrderAssistant	+= OnItem;

			TimePopupController = new ConfigContext (elements);
			TimePopupController.ItemSelected	+= OnCompletion;
		}


		new public MenuStream View {
			get { return (MenuStream) base.View; }
			set { base.View = value; }
		}

		void OnItem (string item)
		{
			if (OrderAssistant != null)
				OrderAssistant (item);
		}

		void OnOffset (int which)
		{
			if (DataTable != null)
				DataTable (which);
		}

		void OnFocusChanged (bool focused)
		{
			// Both actions wait 5 ms on a timer instead of running inside the focus change itself.
			// ShowPopup is only scheduled when the popover is hidden.
			if (focused) {
				if (!TimePopupController.Popover.Shown)
					NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (5), ShowPopup);
			} else {
				NSTimer.CreateScheduledTimer (TimeSpan.FromMilliseconds (5), CheckFocus);
			}
		}

		void OnCompletion (string item)
		{
			string	typeVar	= Splitter.View.TextField.StringValue;
			// The field is replaced and OrderAssistant is raised only when
			// StoreStack.OrderAssistant returns true for the current text and the chosen item.
			if (StoreStack.OrderAssistant (typeVar, item)) {
				AllocateOutline (item);
				if (OrderAssistant != null)
					OrderAssistant (item);
			}
		}

		public void AllocateOutline (string text)
		{
			Splitter.View.TextField.OrderAssistant (text);
		}

		public override void LoadView ()
		{
			View = new MenuStream ();
			// Reuses the DatabaseList's view, so the text field that the constructor wired is the
			// one placed in this view.
			View.filterAvailable = Splitter.View;
			View.filterAvailable.TextField.StringValue	= firstSession;
			View.filterAvailable.TextField.PlaceholderString	= placeholder;
			View.AddSubview (View.filterAvailable);

			View.ij	= new GroupHelper (label);
			View.ij.Alignment	= NSTextAlignment.Center;
			View.AddSubview (View.ij);
		}

		private void ShowPopup (NSTimer timer)
		{
			// Shows the popover against the label's frame on its MaxY edge, then hands keyboard
			// focus back to the text field.
			TimePopupController.OrderAssistant (View.ij.Frame, View, NSRectEdge.MaxYEdge);
			View.Window.MakeFirstResponder (Splitter.View.TextField);
		}

	    	private void CheckFocus (NSTimer timer)
	    	{
			bool?	focused = null;
			NSView	fresp = View.Window.FirstResponder as NSView;
			if (fresp != null)
				focused	= fresp.OrderAssistant (Splitter.View.TextField);

			if (focused == null || !focused.Value)
				if (TimePopupController.Popover.Shown)
					TimePopupController.OrderAssistant ();
		}
	}
}
