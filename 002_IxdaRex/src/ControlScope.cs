/*
 * Casts an object to Action<TextBoxControlHtmlElement, string>; delegates of any other signature
 * throw InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    sealed class ControlScope
    {
        static internal Action<TextBoxControlHtmlElement, string> ReplaceRegistry (object o)
        {
            return (Action<TextBoxControlHtmlElement, string>)o;
        }
    }
}
