/*
 * Returns the element count of a FormTree array as nuint; a null array throws.
 */
using System;

namespace IxdaRex
{
    internal sealed class IconScope
    {
        internal static nuint IncreaseConfig(AddinEditor.FormTree[] items)
        {
            return (nuint)items.Length;
        }
    }
}
