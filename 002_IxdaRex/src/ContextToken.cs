/*
 * Casts an object to AngleSharp IHtmlSelectElement; objects that do not implement it throw
 * InvalidCastException.
 */
using AngleSharp.Dom.Html;

namespace IxdaRex
{
    sealed class ContextToken
    {
        static internal IHtmlSelectElement ReplaceRegistry (object o)
        {
            return (IHtmlSelectElement)o;
        }
    }
}
