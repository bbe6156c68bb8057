/*
 * Casts an object to RadioControlHtmlElement; an element of another kind throws
 * InvalidCastException.
 */
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal sealed class ProjectQueue
    {
        internal static RadioControlHtmlElement IncreaseConfig(object value)
        {
            return (RadioControlHtmlElement)value;
        }
    }
}
