/*
 * Casts an object to Action<SelectControlHtmlElement>; delegates with other parameter types throw
 * InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    sealed class DockingPaneDesigner
    {
        static internal Action<SelectControlHtmlElement> ReplaceRegistry (object o)
        {
            return (Action<SelectControlHtmlElement>) o;
        }
    }
}
