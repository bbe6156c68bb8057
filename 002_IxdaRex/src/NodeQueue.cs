using AppKit;
using Foundation;
using LiteHtmlSharp;
using NLog;

namespace IxdaRex
{
    /// <summary>
    /// A NSButton with AttributedTitle. Base class of many button implementation found in js-alerts and js-html pages.
    /// </summary>
    public abstract class NodeQueue : NSButton
    {
        private web_color titleColor;

        protected NodeQueue()
        {
        }

        /// <summary>
        /// Gets the title of this instance.
        /// </summary>
        /// <returns>The title.</returns>
        public string get_RegisterPartition()
        {
            return base.Title;
        }

        /// <summary>
        /// Sets the title of this instance.
        /// </summary>
        /// <param name="value">The title.</param>
        public void set_RegisterPartition(string value)
        {
            // A null title becomes empty, and the color is applied again because setting Title
            // replaces the attributed title and drops its color.
            base.Title = value ?? string.Empty; UpdateTitleColor();
        }


        /// <summary>
        /// Sets the color of the title. Note that the title needs to be set first.
        /// </summary>
        /// <param name="color"></param>
        public void RegisterPartition(web_color color)
        {
            // The color is stored so that later title changes keep it.
            titleColor = color;
            UpdateTitleColor();
        }

        private void UpdateTitleColor()
        {
            var color = NSColor.FromRgba(titleColor.red, titleColor.green, titleColor.blue,
                titleColor.alpha);
            // The attribute covers the whole current title, so setting a title later needs
            // UpdateTitleColor again, which set_RegisterPartition does.
            var title = new NSMutableAttributedString(AttributedTitle);
            var range = new NSRange(0, title.Length);
            title.AddAttribute(NSStringAttributeKey.ForegroundColor, color, range);
            AttributedTitle = title;
        }
    }
}
