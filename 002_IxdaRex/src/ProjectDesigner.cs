/*
 * Casts an object to NSMenuItem, throwing InvalidCastException on a type mismatch rather than
 * returning null.
 */
using AppKit;

namespace IxdaRex
{
    internal sealed class ProjectDesigner
    {
        internal static NSMenuItem IncreaseConfig(object value)
        {
            return (NSMenuItem)value;
        }
    }
}
