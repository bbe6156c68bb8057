/*
 * A plain text field that raises the same focus and change events as the secure field. Any
 * exception from a CopyResource handler or from the base change handling goes to
 * ProcessSite.Instance.IncreaseConfig and does not escape the notification.
 */
using System;
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class ComponentInfo : NSTextField, Pciture, StreamList
	{
		public ComponentInfo(bool singleLine) : base()
		{
			// True gives one scrolling line, and false gives wrapping text that does not scroll.
			Cell.UsesSingleLineMode = singleLine;
			Cell.Wraps = !singleLine;
			Cell.Scrollable = singleLine;
		}

		public event DatabaseSerializer<StreamList> IncreaseConfig;

		public event DatabaseSerializer<StreamList> RebuildControl;

		public event DatabaseSerializer<Pciture> CopyResource;

		public NSControl NativeControl => this;

		public override bool ResignFirstResponder()
		{
			IncreaseConfig?.Invoke(this);
			return base.ResignFirstResponder();
		}

		public override bool BecomeFirstResponder()
		{
			RebuildControl?.Invoke(this);
			return base.BecomeFirstResponder();
		}

		public override void DidChange(NSNotification notification)
		{
			try
			{
				CopyResource?.Invoke(this);
				base.DidChange(notification);
			}
			catch (Exception exception)
			{
				ProcessSite.Instance.IncreaseConfig(exception);
			}
		}
	}
}
