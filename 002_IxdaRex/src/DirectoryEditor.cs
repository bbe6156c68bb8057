/*
 * Builds a small view with a message above a text field, shows it through an awaitable
 * XmlFileToken<bool> sheet and returns an AssemblyScope. The constructor is private, so the static
 * IncreaseConfig is the only way in. It creates the view, fills in the optional placeholder and
 * initial text, wires Return in the field to answer the sheet, and awaits the answer. The field's
 * text is read after the await whatever the outcome.
 */
using System;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
    public sealed class DirectoryEditor : NSView
    {
        private DirectoryEditor()
        {
            MessageView = new NSTextView(new CGRect(10f, 10f, 330f, 15f))
            {
                Selectable = false,
                BackgroundColor = NSColor.Clear,
                DrawsBackground = false
            };

            AddSubview(MessageView);

            TextField = new NSTextField();
            // A looked-up sample string is set only so SizeToFit yields a proper single-line
            // height. The text is then cleared, and only that height is kept in the frame below.
            TextField.StringValue = BuilderResolver.IncreaseConfig(5005);
            TextField.SizeToFit();
            TextField.StringValue = string.Empty;
            TextField.Frame = new CGRect(ComponentProvider.IncreaseConfig(10f), LineFactory.IncreaseConfig(MessageView.Frame.Bottom, ComponentProvider.IncreaseConfig(5f)), ComponentProvider.IncreaseConfig(330f), TextField.Frame.Height);
            bool id = TextField.BecomeFirstResponder();

            AddSubview(TextField);
        }

        /// <summary>
        /// Flipped coordinates put y = 0 at the top, so the message view sits at the top and the
        /// field is laid out from the message view's Bottom edge downward.
        /// </summary>
        public override bool IsFlipped
        {
            get
            {
                var flipped = default(bool);
                try
                {
                    flipped = true;
                }
                catch (Exception ex)
                {
                    ProcessSite.Instance.IncreaseConfig(ex);
                }
                return flipped;
            }
        }
        public NSTextView MessageView { get; private set; }
        public NSTextField TextField { get; private set; }

        public static async Task<AssemblyScope> IncreaseConfig(string message, string okTitle = "Okay", string cancelTitle = "Cancel", string placeholder = null, string initialValue = null)
        {
            var editor = new DirectoryEditor();
            editor.SetFrameSize(new CGSize(350f, 60f));
            if (!string.IsNullOrEmpty(placeholder))
                editor.TextField.PlaceholderString = placeholder;
            if (!string.IsNullOrEmpty(initialValue))
                editor.TextField.StringValue = initialValue;
            editor.MessageView.Value = message;
            var sheet = new XmlFileToken<bool>(null, editor, string.Empty);
            // Pressing Return in the field answers the sheet with true, the same value the okTitle
            // button is paired with at the await.
            editor.TextField.Activated += (sender, args) => sheet.IncreaseConfig(true);

            var accepted = false;
            try
            {
                accepted = await sheet.IncreaseConfig(cancelTitle, true, FormEditor<bool>.IncreaseConfig(okTitle, true));
            }
            catch (OperationCanceledException)
            {
                accepted = false;
            }
            var result = new AssemblyScope
            {
                PromptAccepted = accepted,
                TextValue = editor.TextField.StringValue
            };
            return result;
        }
    }
}
