/*
 * Returns the object as ButtonControlHtmlElement, or null when it is another type, so callers can
 * test the element kind without risking an exception.
 */
using Seldevel.Settings;
using Seldevel.Controller;
using Seldevel.ScriptedDOMPage;
using Seldevel.Alerts;

namespace IxdaRex
{
    internal sealed class PageTable
    {
        internal static ButtonControlHtmlElement IncreaseConfig(object value)
        {
            return value as ButtonControlHtmlElement;
        }
    }
}
