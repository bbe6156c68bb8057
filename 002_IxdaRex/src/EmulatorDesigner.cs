/*
 * Shows the given text, an empty string by default, in a transparent text view that cannot be
 * edited or selected.
 */
using AppKit;

namespace IxdaRex
{
    public sealed class EmulatorDesigner : NSTextView
    {
        public EmulatorDesigner(string text = "")
        {
            TextColor = NSColor.Text;
            BackgroundColor = NSColor.Clear;
            Editable = false;
            Selectable = false;
            Value = text;
        }
    }
}
