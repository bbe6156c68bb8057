/*
 * An abstract AppKit button that keeps its title drawn in a stored text color. Setting either the
 * title or the color re-applies a foreground-color attribute across the whole attributed title.
 */
using System;
using LiteHtmlSharp;
using Foundation;
using AppKit;


namespace IxdaRex
{
    public abstract class BookmarkSettings : NSButton
    {
        private LiteHtmlSharp.web_color textColor;

        protected BookmarkSettings()
        {
        }

        public new string Title
        {
            get { return base.Title; }
            // A null title is stored as an empty string, and the color is applied again after the
            // assignment so the new text carries it too.
            set { base.Title = value ?? string.Empty; LayerCompositor(); }
        }

        public void OrderXmlFile(LiteHtmlSharp.web_color a)
        {
            textColor = a;
            LayerCompositor();
        }

        private void LayerCompositor()
        {
            var nSColor = NSColor.FromRgba(textColor.red, textColor.green, textColor.blue, textColor.alpha);
            var textBodyElement = new NSMutableAttributedString(AttributedTitle);
            // The range starts at zero and spans the full length of the copied title, so every
            // character gets the color.
            NSRange range = new NSRange(NodeEventArgs.ReplaceRegistry(0), (System.nint)textBodyElement.Length);
            textBodyElement.AddAttribute(NSStringAttributeKey.ForegroundColor, nSColor, range);
            AttributedTitle = textBodyElement;
        }
    }
}
