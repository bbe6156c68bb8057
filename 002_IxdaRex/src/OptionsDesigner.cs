/*
 * Casts an object to EventHandler<TemplateInfo>; a delegate of another type throws
 * InvalidCastException.
 */
using System;

namespace IxdaRex
{
    internal sealed class OptionsDesigner
    {
        internal static EventHandler<TemplateInfo> IncreaseConfig(object value)
        {
            return (EventHandler<TemplateInfo>)value;
        }
    }
}
