/*
 * Returns the object as LiteHtmlNSInput, or null when it is another type.
 */
using LiteHtmlSharp.Mac;

namespace IxdaRex
{
    sealed class ActivitySerializer
    {
        static internal LiteHtmlNSInput ReplaceRegistry (object o)
        {
            return o as LiteHtmlNSInput;
        }
    }
}
