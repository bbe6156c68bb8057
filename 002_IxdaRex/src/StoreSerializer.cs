/*
 * Holds one shared ControlHtmlElement reference, null until some code assigns it.
 */
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal sealed class StoreSerializer
    {
		internal static ControlHtmlElement addressHandle;
    }
}
