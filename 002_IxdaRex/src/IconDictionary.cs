/*
 * Casts an object to an Action<ToolboxStream> delegate; a mismatched object throws
 * InvalidCastException.
 */
using System;

namespace IxdaRex
{
    internal sealed class IconDictionary
    {
        internal static Action<ToolboxStream> IncreaseConfig(object value)
        {
            return (Action<ToolboxStream>)value;
        }
    }
}
