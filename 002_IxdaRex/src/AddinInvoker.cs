/*
 * Casts an object to an Action taking SelectControlHtmlElement and string; null passes through
 * unchanged and other types throw.
 */
using System;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal static class AddinInvoker
    {
        internal static Action<SelectControlHtmlElement, string> IncreaseConfig(object value)
        {
            return (Action<SelectControlHtmlElement, string>)value;
        }
    }
}
