/*
 * Casts an object to EventHandler<ActivityTree>; a delegate of any other type throws
 * InvalidCastException.
 */
using System;
using System.Xml.Serialization;

namespace IxdaRex
{
    sealed partial class OptionsLayout
    {
        internal static EventHandler<ActivityTree> IncreaseConfig(object value)
        {
            return (EventHandler<ActivityTree>)value;
        }
    }
}
