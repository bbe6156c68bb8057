/*
 * Casts an object to PaneEditor; a wrong runtime type throws InvalidCastException.
 */
using MetaUI;

namespace IxdaRex
{
    internal sealed class NetworkAttribute
    {
        internal static PaneEditor IncreaseConfig(object value)
        {
            return (PaneEditor)value;
        }
    }
}
