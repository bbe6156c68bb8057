/*
 * Casts an object to a delegate taking a ControlHtmlElement and a ControlElementSize; because
 * delegate types must match exactly, a delegate with any other signature throws
 * InvalidCastException.
 */
using System;
using System.Net.NetworkInformation;
using Seldevel.Controller;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal sealed class PageLayout
    {
        internal static Action<ControlHtmlElement, ControlElementSize> IncreaseConfig(object value)
        {
            return (Action<ControlHtmlElement, ControlElementSize>)value;
        }
    }
}
