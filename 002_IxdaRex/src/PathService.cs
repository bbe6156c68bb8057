/*
 * Casts an object to the non-generic IList interface; other objects throw InvalidCastException.
 */
using System.Collections;

namespace IxdaRex
{
    internal sealed class PathService
    {
        internal static IList IncreaseConfig(object value)
        {
            return (IList)value;
        }
    }
}
