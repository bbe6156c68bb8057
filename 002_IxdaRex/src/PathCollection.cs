/*
 * Shows a block of text in a field that can be selected and copied but not edited. The field is
 * created with the view's own frame rather than its bounds.
 */
using System.Diagnostics;
using AppKit;
using CoreGraphics;

namespace IxdaRex {
	public sealed class PathCollection : NSView {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private NSTextField textBox;

        public PathCollection(CGRect frame, string text) : base(frame) {
			TextBox = new NSTextField(frame);
            TextBox.Editable = false;
            TextBox.Selectable = true;
            TextBox.StringValue = text;
            AddSubview(TextBox);
        }
        
		public NSTextField TextBox
		{
			[DebuggerStepThrough]
			get { return textBox; }
			private set { textBox = value; }
		}
	}
}
