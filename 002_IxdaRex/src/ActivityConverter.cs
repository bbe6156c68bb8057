/*
 * Returns the value as ControlElementPosition, or null when the object is some other type.
 */
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal static class ActivityConverter
    {
        internal static ControlElementPosition IncreaseConfig(object value)
        {
            return value as ControlElementPosition;
        }
    }
}
