/*
 * Casts an object to AppKit's NSTextField; other types throw InvalidCastException.
 */
using AppKit;

namespace IxdaRex
{
    internal sealed class SolutionDesigner
    {
        internal static NSTextField IncreaseConfig(object value)
        {
            return (NSTextField)value;
        }
    }
}
