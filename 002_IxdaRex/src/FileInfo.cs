/*
 * Returns the object as NSView or a subclass of it, and null otherwise.
 */
using AppKit;

namespace IxdaRex
{
    sealed class FileInfo
    {
        static internal NSView ReplaceRegistry (object o)
        {
            return o as NSView;
        }
    }
}
