/*
 * Returns the object as RangeControlHtmlElement, or null when it is another type.
 */
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal sealed class PaneTree
    {
        internal static RangeControlHtmlElement IncreaseConfig(object value)
        {
            return value as RangeControlHtmlElement;
        }
    }
}
