/*
 * Casts an object to NSMenu; null passes through, other types throw.
 */
using AppKit;

namespace IxdaRex
{
    internal static class AspectTable
    {
        internal static NSMenu IncreaseConfig(object value)
        {
            return (NSMenu)value;
        }
    }
}
