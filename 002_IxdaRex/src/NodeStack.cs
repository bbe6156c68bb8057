/*
 * Casts an object to AngleSharp's IHtmlSelectElement interface; other objects throw
 * InvalidCastException.
 */
using AngleSharp.Dom.Html;

namespace IxdaRex
{
    internal sealed class NodeStack
    {
        internal static IHtmlSelectElement IncreaseConfig(object value)
        {
            return (IHtmlSelectElement)value;
        }
    }
}
