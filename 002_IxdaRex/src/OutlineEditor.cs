/*
 * Returns the object as BitmapStack, or null when it is another type.
 */
using AppKit;

namespace IxdaRex
{
    internal sealed class OutlineEditor
    {
        internal static BitmapStack IncreaseConfig(object value)
        {
            return value as BitmapStack;
        }
    }
}
