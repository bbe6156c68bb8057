using System;

using Foundation;
using AppKit;
using CoreGraphics;

namespace IxdaRex
{
    /// <summary>
    /// Text view that just lets me fit the text (at size 14?) that I want to use
    /// </summary>
    public sealed class ConnectionFactory : XmlFileHelper
    {
        #region [ Objects ]

        private bool isFocusLabel = false;

        #endregion

        #region constructor

        public ConnectionFactory(DriveService handle, ComponentCollection coder) : base (handle, coder)
        {
            DrawsBackground = false;

            // what we want out of the default NSTextView
            this.VerticallyResizable = false;
            this.HorizontallyResizable = false;
        }

        #endregion

        #region [ Properties ]

        public bool IsFocusLabel
        {
            get { return isFocusLabel; }
            set { isFocusLabel = value; }
        }

        #endregion

        #region overrides


        public override void DrawRect(CGRect dirtyRect)
        {
            // only path that uses the custom drawing is for the header column.
            if (IsFocusLabel)
            {
                nfloat padding = TextContainer.Size.Width - (TextContainer.LineFragmentPadding * 2);
                if (padding < AttributedString.GetSize().Width)
                {
                    // the text doesn't fit, so nothing is drawn.
                    return;
                }
            }

            // don't use custom draw rectand the default is fine with regards to that.
            base.DrawRect(dirtyRect);
        }

        #endregion
            
    }
}
