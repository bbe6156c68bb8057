/*
 * Returns the object as CollectorSettings, or null when it is another type.
 */
using Seldevel.Controller;

namespace IxdaRex
{
    internal sealed class MethodConverter
    {
        internal static CollectorSettings IncreaseConfig(object value)
        {
            return value as CollectorSettings;
        }
    }
}
