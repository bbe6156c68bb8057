/*
 * Returns the object as RadioControlHtmlElement, or null when it is another type.
 */
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    sealed class AssemblySite
    {
        static internal RadioControlHtmlElement ReplaceRegistry (object o)
        {
            return o as RadioControlHtmlElement;
        }
    }
}
