/*
 * Casts an object to Action<CheckableControlHtmlElement>; a delegate with a different parameter
 * type throws InvalidCastException rather than returning null.
 */
using System;
using System.Net.NetworkInformation;
using Seldevel.ScriptedDOMPage;

namespace IxdaRex
{
    internal sealed class PackageDictionary
    {
        internal static Action<CheckableControlHtmlElement> IncreaseConfig(object value)
        {
            return (Action<CheckableControlHtmlElement>)value;
        }
    }
}
