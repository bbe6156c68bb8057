/*
 * Returns the object as TextBoxControlHtmlElement, or null when it is another type, so callers can
 * branch without catching exceptions.
 */
using AngleSharp.Dom.Html;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal sealed class ReferenceSettings
    {
        internal static TextBoxControlHtmlElement IncreaseConfig(object value)
        {
            return value as TextBoxControlHtmlElement;
        }
    }
}
