/*
 * Casts an object to Action<IConfigurationChangedArgs>; a delegate with a different parameter type
 * throws InvalidCastException, even when the signatures look compatible.
 */
using System;
using Seldevel.Controller;
using AngleSharp.Services;

namespace IxdaRex
{
    internal sealed class Solution
    {
        internal static Action<IConfigurationChangedArgs> IncreaseConfig(object value)
        {
            return (Action<IConfigurationChangedArgs>)value;
        }
    }
}
