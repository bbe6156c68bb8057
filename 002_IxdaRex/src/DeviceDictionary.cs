/*
 * Returns the object as CheckableControlHtmlElement, or null when it is another type.
 */
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    sealed class DeviceDictionary
    {
        static internal CheckableControlHtmlElement ReplaceRegistry (object o)
        {
            return o as CheckableControlHtmlElement;
        }
    }
}
