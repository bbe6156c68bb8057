/*
 * Returns the object as LiteHtmlNSButton, or null when it is another type.
 */
using LiteHtmlSharp.Mac;

namespace IxdaRex
{
    sealed class DatabaseInvoker
    {
        static internal LiteHtmlNSButton ReplaceRegistry (object o)
        {
            return o as LiteHtmlNSButton;
        }
    }
}
