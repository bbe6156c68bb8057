/*
 * Returns the object as NSMutableParagraphStyle, or null when it is another type.
 */
using AppKit;

namespace IxdaRex
{
    internal sealed class Network
    {
        internal static NSMutableParagraphStyle IncreaseConfig(object value)
        {
            return value as NSMutableParagraphStyle;
        }
    }
}
