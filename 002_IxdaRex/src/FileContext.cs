/*
 * Returns the object as AppKit NSTextView, or null for other types.
 */
using AppKit;

namespace IxdaRex
{
    sealed class FileContext
    {
        static internal NSTextView ReplaceRegistry (object o)
        {
            return o as NSTextView;
        }
    }
}
