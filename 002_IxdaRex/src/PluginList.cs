/*
 * Returns the object as System.Net's IPEndPoint, or null when it is another type.
 */
using System.Net;

namespace IxdaRex
{
    internal sealed class PluginList
    {
        internal static IPEndPoint IncreaseConfig(object value)
        {
            return value as IPEndPoint;
        }
    }
}
