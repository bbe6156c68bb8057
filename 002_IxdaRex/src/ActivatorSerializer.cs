/*
 * Returns the value as an AngleSharp IHtmlInputElement, or null when it does not implement that
 * interface.
 */
namespace IxdaRex
{
    internal static class ActivatorSerializer
    {
        internal static global::AngleSharp.Dom.Html.IHtmlInputElement IncreaseConfig(object value)
        {
            return value as global::AngleSharp.Dom.Html.IHtmlInputElement;
        }
    }
}
