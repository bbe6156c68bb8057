/*
 * A single-line, non-wrapping, scrolling secure text field. It raises IncreaseConfig when it loses
 * focus, RebuildControl when it gains focus and CopyResource on each text change, always before
 * the AppKit base behaviour runs.
 */
using AppKit;
using Foundation;

namespace IxdaRex
{
	public sealed class AspectOptions : NSSecureTextField, Pciture, StreamList
	{
		public AspectOptions() : base()
		{
			NativeControl.Cell.UsesSingleLineMode = true;
			NativeControl.Cell.Wraps = false;
			NativeControl.Cell.Scrollable = true;
		}

		public event DatabaseSerializer<StreamList> IncreaseConfig;

		public event DatabaseSerializer<StreamList> RebuildControl;

		public event DatabaseSerializer<Pciture> CopyResource;

		/// <summary>
		/// Returns the field itself, so StreamList helpers can reach the AppKit control.
		/// </summary>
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
			CopyResource?.Invoke(this);
			base.DidChange(notification);
		}
	}
}
