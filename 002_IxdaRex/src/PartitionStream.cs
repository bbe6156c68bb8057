/*
 * Returns the object as SelectControlHtmlElement, or null when it is another type, so a caller can
 * tell select controls apart from other elements without throwing.
 */
using System.Net.NetworkInformation;
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Dom.Html;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal sealed class PartitionStream
    {
        internal static SelectControlHtmlElement IncreaseConfig(object value)
        {
            return value as SelectControlHtmlElement;
        }
    }
}
