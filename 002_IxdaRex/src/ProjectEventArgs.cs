/*
 * Casts an object to DatabaseSerializer<PluginHelper>; a serializer with another generic argument
 * throws InvalidCastException.
 */
using Seldevel.Controller;

namespace IxdaRex
{
    internal sealed class ProjectEventArgs
    {
        internal static DatabaseSerializer<PluginHelper> IncreaseConfig(object value)
        {
            return (DatabaseSerializer<PluginHelper>)value;
        }
    }
}
