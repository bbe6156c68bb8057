/*
 * A secure single-line text field that scrolls sideways. It raises events on losing and gaining
 * focus, and on each text change before the base handling runs.
 */
using AppKit;
using Foundation;

namespace IxdaRex
{
	public class TextFileSite : NSSecureTextField, AssemblyManager, ConfigQueue
	{
		public event DatabaseList<ConfigQueue> ReplaceRegistry;

		public event DatabaseList<ConfigQueue> JoinNode;

	    public event DatabaseList<AssemblyManager> ExitOptions;

		public TextFileSite() : base()
		{
			// NativeControl returns this same instance, so these cell settings apply to the field
			// itself.
			this.NativeControl.Cell.UsesSingleLineMode = true;
			this.NativeControl.Cell.Wraps = false;
			this.NativeControl.Cell.Scrollable = true;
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
