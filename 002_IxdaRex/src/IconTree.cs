/*
 * Casts an object to BuilderEventArgs; a wrong runtime type throws InvalidCastException.
 */
using MetaUI;

namespace IxdaRex
{
    internal sealed class IconTree
    {
        internal static BuilderEventArgs IncreaseConfig(object value)
        {
            return (BuilderEventArgs)value;
        }
    }
}
