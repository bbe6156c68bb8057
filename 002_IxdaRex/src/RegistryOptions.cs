/*
 * Returns the object as the non-generic IList, or null otherwise.
 */
using System.Collections;

namespace IxdaRex
{
    internal sealed class RegistryOptions
    {
        internal static IList IncreaseConfig(object value)
        {
            return value as IList;
        }
    }
}
