/*
 * Returns the value as ToolboxStream, or null when the type differs.
 */
namespace IxdaRex
{
    internal static class AspectAttribute
    {
        internal static ToolboxStream IncreaseConfig(object value)
        {
            return value as ToolboxStream;
        }
    }
}
