/*
 * Returns the object as AppKit's NSParagraphStyle, or null when it is another type.
 */
using AppKit;

namespace IxdaRex
{
    internal sealed class PathInfo
    {
        internal static NSParagraphStyle IncreaseConfig(object value)
        {
            return value as NSParagraphStyle;
        }
    }
}
