/*
 * Builds a rounded text field and a stepper side by side. The field's string and integer events
 * are passed on unchanged through this controller's own events. Each stepper click is turned into
 * a relative step, which is raised on DataTable.
 */
using System;
using Foundation;
using AppKit;

using IxdaRex;

namespace IxdaRex
{

	public sealed class DatabaseList : NSViewController
	{
		public event Action<int> DataTable;
		public event Action<string> OrderAssistant;

		int StepperValue = 0;

	    	public DatabaseList ()
		{
		}

		public override void LoadView ()
		{
			View = new ImageStream ();
			View.TextField	= new NetworkTable ();
			View.TextField.OrderAssistant	+= OnItem;
			View.TextField.DataTable	+= OnOffset;
			View.TextField.BezelStyle	= NSTextFieldBezelStyle.Rounded;
			View.AddSubview (View.TextField);

			View.Stepper = new NSStepper ();
			View.Stepper.MinValue = -100;
			View.Stepper.MaxValue = 100;
			View.Stepper.IntValue = StepperValue = 0;
			View.Stepper.Activated += OnStepper;
			View.AddSubview (View.Stepper);
	    	}

		new public ImageStream View {
			get { return (ImageStream) base.View; }
			set { base.View = value; }
		}

		private void OnItem (string item)
		{
			if (OrderAssistant != null)
				OrderAssistant (item);
		}

		private void OnOffset (int idx)
		{
			if (DataTable != null)
				DataTable (idx);
		}

		private void OnStepper (object sender, EventArgs args)
		{
			// The stepper is reset to 0 after every click, so the delta is the change from one
			// click. A click up gives 1 - 0 = 1, a click down gives -1. Because of the reset,
			// repeated clicks never reach the -100/100 limits.
			int delta = View.Stepper.IntValue - StepperValue;
			View.Stepper.IntValue = StepperValue = 0;

			if (DataTable != null)
				DataTable (delta);
		}
	}
}
