/*
 * Casts an object to SelectionResolver; an object of another type throws InvalidCastException.
 */
using Seldevel.Controller;

namespace IxdaRex
{
    internal sealed class PackageSet
    {
        internal static SelectionResolver IncreaseConfig(object value)
        {
            return (SelectionResolver)value;
        }
    }
}
