/*
 * Casts an object to LiteHtmlNSButton and throws, rather than returning null, on a mismatch.
 */
using LiteHtmlSharp.Mac;

namespace IxdaRex
{
    sealed class DomainDictionary
    {
        static internal LiteHtmlNSButton ReplaceRegistry (object o)
        {
            return (LiteHtmlNSButton)o;
        }
    }
}
