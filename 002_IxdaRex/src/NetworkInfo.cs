/*
 * Casts an object to the IRouteHostStat interface; non-implementing objects throw
 * InvalidCastException.
 */
using Seldevel.Model;

namespace IxdaRex
{
    internal sealed class NetworkInfo
    {
        internal static IRouteHostStat IncreaseConfig(object value)
        {
            return (IRouteHostStat)value;
        }
    }
}
