/*
 * Returns the object as an AppKit NSMutableParagraphStyle, or null otherwise.
 */
using AppKit;

namespace IxdaRex
{
    sealed class AssemblySettings
    {
        static internal NSMutableParagraphStyle ReplaceRegistry (object o)
        {
            return o as NSMutableParagraphStyle;
        }
    }
}
