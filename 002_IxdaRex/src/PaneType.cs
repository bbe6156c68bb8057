/*
 * Casts an object to a delegate taking a TextBoxControlHtmlElement and a string; a delegate with
 * any other signature, even a compatible one, throws InvalidCastException.
 */
using System;
using Seldevel.Controller;
using Seldevel.ScriptedDOMPage;
using Seldevel.Model;
using Seldevel.Settings;

namespace IxdaRex
{
    internal sealed class PaneType
    {
        internal static Action<TextBoxControlHtmlElement, string> IncreaseConfig(object value)
        {
            return (Action<TextBoxControlHtmlElement, string>)value;
        }
    }
}
