/*
 * Window delegate that can block closing. When AllowWindowClose is false and ProcessNetwork has a
 * subscriber, closing raises ProcessNetwork and keeps the window open. Otherwise the window
 * closes.
 */
using System;
using ObjCRuntime;
using Foundation;
using AppKit;

namespace IxdaRex
{
	public sealed class ConnectionSettings : NSWindowDelegate
	{
		public ConnectionSettings ()
		{
			
		}

		public bool AllowWindowClose { get; set; }
		public bool WillCloseCalled { get; private set; }

		public override bool WindowShouldClose (NSObject sender)
		{
			if(!AllowWindowClose && ProcessNetwork != null) {
				if(ProcessNetwork != null) {
					ProcessNetwork ();
					return false;
				}
				return true;
			}
			return true;
		}

		public override void WillClose (NSNotification notification)
		{
			// The flag is set before OrderAssistant is raised, so handlers already see it as true.
			WillCloseCalled = true;
			if (OrderAssistant != null)
				OrderAssistant ();
		}

		public event Action OrderAssistant;

		public event Action ProcessNetwork;
	}
}
