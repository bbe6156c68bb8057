/*
 * Returns the value as ControlElementSize, or null if it is another type.
 */
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal static class ActivityAttribute
    {
        internal static ControlElementSize IncreaseConfig(object value)
        {
            return value as ControlElementSize;
        }
    }
}
