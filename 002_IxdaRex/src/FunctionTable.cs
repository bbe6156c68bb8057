/*
 * Casts an object to Action<ControlHtmlElement, ControlElementPosition>; delegates of other
 * signatures throw InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    sealed class FunctionTable
    {
        static internal Action<ControlHtmlElement, ControlElementPosition> ReplaceRegistry (object o)
        {
            return (Action<ControlHtmlElement, ControlElementPosition>) o;
        }          
    }
}
