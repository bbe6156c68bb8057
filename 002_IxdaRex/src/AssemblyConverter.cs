/*
 * Casts an object to IEnumerable of object; covariance lets sequences of reference types pass.
 */
using System.Collections.Generic;

namespace IxdaRex
{
    internal static class AssemblyConverter
    {
        internal static IEnumerable<object> IncreaseConfig(object value)
        {
            return (IEnumerable<object>)value;
        }
    }
}
