/*
 * Casts an object to a delegate taking a ControlHtmlElement and a string; a delegate of any other
 * signature throws InvalidCastException.
 */
using System;
using Seldevel.ScriptedDOMPage;
using Jint.Native;

namespace IxdaRex
{
    internal sealed class MenuManager
    {
        internal static Action<ControlHtmlElement, string> IncreaseConfig(object value)
        {
            return (Action<ControlHtmlElement, string>)value;
        }
    }
}
