/*
 * Casts an object to Action<RangeControlHtmlElement, float>; delegates of any other signature
 * throw InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    sealed class FormDictionary
    {
        static internal Action<RangeControlHtmlElement, float> ReplaceRegistry (object value)
        {
            return (Action<RangeControlHtmlElement, float>)value;
        }
    }
}
