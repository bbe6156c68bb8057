/*
 * Returns the element count of an XmlFileContext array as nuint; a null array throws.
 */
using System;
using AngleSharp.Dom;

namespace IxdaRex
{
    internal sealed class ReferenceList
    {
        internal static nuint IncreaseConfig(XmlFileContext[] items)
        {
            return (nuint)items.Length;
        }
    }
}
