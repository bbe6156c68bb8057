/*
 * Joins the strings in sequence order with no separator; null entries count as empty, so ab, null,
 * c gives abc.
 */
using System.Collections.Generic;

namespace IxdaRex
{
    sealed class ComponentSettings
    {
        static internal string ReplaceRegistry (IEnumerable<string> values)
        {
            return string.Concat (values);
        }
    }
}
