/*
 * Returns the object as NSMenuItem, or null when it is another type.
 */
using AppKit;

namespace IxdaRex
{
    internal sealed class IconStream
    {
        internal static NSMenuItem IncreaseConfig(object value)
        {
            return value as NSMenuItem;
        }
    }
}
