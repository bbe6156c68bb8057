/*
 * Returns the object as AngleSharp's IHtmlTextAreaElement, or null when the object does not
 * implement it.
 */
using NGraphics;
using AngleSharp.Dom.Html;

namespace IxdaRex
{
    internal sealed class PcitureQueue
    {
        internal static IHtmlTextAreaElement IncreaseConfig(object value)
        {
            return value as IHtmlTextAreaElement;
        }
    }
}
