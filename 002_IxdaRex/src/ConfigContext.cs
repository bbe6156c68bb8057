/*
 * Controls a semitransient popover that shows a ConfigTable of the given strings. The view and the
 * popover are built in the constructor through LoadView. Choosing a row raises ItemSelected with
 * that row's string and then closes the popover. The show overload raises DataTable, clears the
 * table selection and shows the popover, but only when it isn't already shown.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using CoreGraphics;

using IxdaRex;

namespace IxdaRex
{
	public sealed class ConfigContext : NSViewController
	{
		public NSPopover	Popover { get; private set; }

		public event Action<string>	ItemSelected;
		public event Action		DataTable;

		IList<string>	TextData;

		public ConfigContext (IList<string> elements)
		{
			this.TextData	= elements;

			// Called here so that Popover and the table exist as soon as the object is
			// constructed, before any show or close call.
			LoadView ();
		}

		new public SelectionLoader View {
			get { return (SelectionLoader) base.View; }
			set { base.View = value; }
		}

		public ConfigTable TableView {
			get { return View.TableView; }
		}

		public override void LoadView ()
		{
			View = new SelectionLoader ();
			View.WantsLayer = true;
			View.Layer.BackgroundColor = NSColor.Clear.CGColor;

			View.TableView = new ConfigTable (TextData);
			View.TableView.OrderAssistant += OnRowChosen;
			View.AddSubview (View.TableView);

			// The view's frame takes the width from the view's measured size and derives the
			// height from that size with a value of 10; its origin is at 0, 0.
			CGSize size = View.OrderAssistant ();
			View.Frame	= new CGRect (AssistantStream.OrderAssistant (0), AssistantStream.OrderAssistant (0),
						      size.Width, StubDesigner.OrderAssistant (size.Height, AssistantStream.OrderAssistant (10)));
			View.Layout ();

			Popover = new NSPopover ();
			Popover.Behavior = NSPopoverBehavior.Semitransient;
			Popover.ContentViewController = this;
		}

		private void OnRowChosen (int idx)
		{
			// Passes the string at the chosen index, then closes the popover.
			ItemSelected (TextData [idx]);
			OrderAssistant ();
		}

	    	public void OrderAssistant (CGRect rect, NSView view, NSRectEdge edge)
		{
			if (!Popover.Shown) {
				if (DataTable != null)
					DataTable ();
				View.TableView.DeselectAll (View.TableView);
				Popover.Show (rect, view, edge);
			}
		}

		public void OrderAssistant ()
		{
			if (Popover.Shown)
				Popover.Close ();
		}
	}
}
