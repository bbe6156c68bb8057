/*
 * Window delegate that turns AppKit's close callbacks into two events. One handler can veto a
 * close, and another runs once the window closes. Exceptions from handlers go to ProcessSite
 * instead of back into AppKit.
 */
using System;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class LineSettings : NSWindowDelegate
	{
		private Action closed;
		private Action closeRequested;

		public event Action IncreaseConfig {
			add { closed = (Action)Delegate.Combine (closed, value); }
			remove { closed = (Action)Delegate.Remove (closed, value); }
		}

		public event Action RebuildControl {
			add { closeRequested = (Action)Delegate.Combine (closeRequested, value); }
			remove { closeRequested = (Action)Delegate.Remove (closeRequested, value); }
		}

		public override bool WindowShouldClose (NSObject sender)
		{
			try
			{
				// Any RebuildControl subscriber takes over closing: the window stays open, and the
				// handler decides what happens next.
				if (closeRequested != null) 
				{
					closeRequested ();
					return false;
				}

				return true;	
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}

			// Reached only after a caught exception, so it returns false and the window stays
			// open.
			return default(bool);
		}

		public override void WillClose (NSNotification notification)
		{
			try
			{
				if (closed == null) return;
				closed ();	
			}
			catch (Exception ex)
			{
				ProcessSite.Instance.IncreaseConfig(ex);
			}
		}
	}
}
