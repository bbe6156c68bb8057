/*
 * A text field whose line mode is fixed at construction. It raises events on losing or gaining
 * focus, and on each text change before the base handling runs.
 */
using AppKit;
using Foundation;

namespace IxdaRex
{
	public class DialogInfo : NSTextField, AssemblyManager, ConfigQueue
	{
	    public event DatabaseList<ConfigQueue> ReplaceRegistry;

		public event DatabaseList<ConfigQueue> JoinNode;

		public event DatabaseList<AssemblyManager> ExitOptions;

		public DialogInfo(bool scrollable) : base()
		{
			// Passing true gives a one-line field that scrolls sideways. Passing false gives a
			// wrapping field.
			Cell.UsesSingleLineMode = scrollable;
			Cell.Wraps = !scrollable;
			Cell.Scrollable = scrollable;
		}

	    public NSControl NativeControl => this;

	    public override bool ResignFirstResponder()
		{
			ReplaceRegistry?.Invoke(this);
			return base.ResignFirstResponder();
		}
		public override bool BecomeFirstResponder()
		{
			JoinNode?.Invoke(this);
			return base.BecomeFirstResponder();
		}

		public override void DidChange(NSNotification notification)
		{
			ExitOptions?.Invoke(this);
			base.DidChange(notification);
		}
	}
}
