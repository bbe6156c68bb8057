/*
 * Returns the element count of a TemplateSet array as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    internal sealed class ServerType
    {
        internal static nuint IncreaseConfig(ToolbarStream.TemplateSet[] items)
        {
            return (nuint)items.Length;
        }
    }
}
