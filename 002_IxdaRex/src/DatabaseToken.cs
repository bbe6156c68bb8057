/*
 * Casts an object to Action<ControlHtmlElement, string>; delegates of other signatures throw
 * InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    sealed class DatabaseToken
    {
        static internal Action<ControlHtmlElement, string> ReplaceRegistry (object o)
        {
            return (Action<ControlHtmlElement, string>)o;
        }
    }
}
