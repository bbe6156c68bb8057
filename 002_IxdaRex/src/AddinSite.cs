/*
 * A read-only, non-selectable text view on a clear background that shows one string truncated at
 * the tail, and every assignment to Value rebuilds the whole text storage.
 */
using AppKit;

namespace IxdaRex
{
    public sealed class AddinSite : NSTextView
    {
        public AddinSite(string text = "")
        {
            TextColor = NSColor.Text;
            BackgroundColor = NSColor.Clear;
            Editable = false;
            Selectable = false;

            Value = text;

            DefaultParagraphStyle = new NSMutableParagraphStyle { LineBreakMode = NSLineBreakMode.TruncatingTail };
            VerticallyResizable = false;

            Node.ReplaceRegistry(this);
        }

        public override string Value
        {
            get
            {
                return base.Value;
            }

            set
            {
                // The built text replaces all existing storage, while the getter just reads back
                // the base value.
                TextStorage.SetString(new FileResolver(value).LineBreakMode(NSLineBreakMode.TruncatingTail).Build());
            }
        }
    }
}
