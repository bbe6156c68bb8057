/*
 * Returns the object as BitmapInfo, or null when it is another type.
 */
using AppKit;

namespace IxdaRex
{
    internal sealed class PageEditor
    {
        internal static BitmapInfo IncreaseConfig(object value)
        {
            return value as BitmapInfo;
        }
    }
}
