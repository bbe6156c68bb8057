/*
 * Casts an object to Action<SelectControlHtmlElement>; because delegate types must match exactly,
 * any other delegate throws InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal sealed class ProjectCollection
    {
        internal static Action<SelectControlHtmlElement> IncreaseConfig(object value)
        {
            return (Action<SelectControlHtmlElement>)value;
        }
    }
}
