/*
 * Drives a two-segment control. Each segment's image is looked up from a string read at a fixed
 * offset in the PluginSet table, and segment 1 also carries the PageEditor's menu. Activating the
 * control raises OrderAssistant.
 */
using System;
using Foundation;
using AppKit;

using IxdaRex;

namespace IxdaRex
{
	public sealed class ReferenceFactory : NSViewController
	{
		public event Action OrderAssistant;

		public PageEditor Menu { get; private set; }

		public ReferenceFactory ()
		{
			// Created in the constructor so that the menu already exists when LoadView attaches it
			// to segment 1.
			Menu	= new PageEditor ();
		}

		new public ControlEventArgs View {
			get { return (ControlEventArgs) base.View; }
			set { base.View = value; }
		}

	    	public override void LoadView ()
		{
			View = new ControlEventArgs ();
			View.OrderAssistant	+= OnActivated;
			View.SegmentCount	= 2;
			View.SegmentStyle	= NSSegmentStyle.TexturedSquare;
			View.SetImage (SelectionContext.OrderAssistant (PluginSet.OrderAssistant (0x86B)), (nint) 0);
			View.SetImage (SelectionContext.OrderAssistant (PluginSet.OrderAssistant (0x892)), (nint) 1);
			View.SetMenu (Menu.Menu, (nint) 1);
		}

		private void OnActivated ()
		{
			OrderAssistant ();
		}
	}
}
