/*
 * AppKit button that declines first-responder status, so clicking it never takes keyboard focus.
 */
using AppKit;

namespace IxdaRex
{
    public sealed class NonFocusableButton : NSButton
    {
        public NonFocusableButton() { }

        public override bool AcceptsFirstResponder() => false;
    }
}
