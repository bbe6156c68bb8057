/*
 * Returns the value as a JProperty, or null for any other type.
 */
using Newtonsoft.Json.Linq;

namespace IxdaRex
{
    internal static class AssemblyTable
    {
        internal static JProperty IncreaseConfig(object value)
        {
            return value as JProperty;
        }
    }
}
