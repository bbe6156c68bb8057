/*
 * Returns the object as AngleSharp's IHtmlButtonElement, or null when it is another type.
 */
using AngleSharp.Dom.Html;

namespace IxdaRex
{
    internal sealed class ProcessHelper
    {
        internal static IHtmlButtonElement IncreaseConfig(object value)
        {
            return value as IHtmlButtonElement;
        }
    }
}
