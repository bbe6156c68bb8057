/*
 * Casts an object to JProperty, throwing InvalidCastException for any other type.
 */
using Newtonsoft.Json.Linq;

namespace IxdaRex
{
    internal static class BitmapEventArgs
    {
        internal static JProperty IncreaseConfig(object value)
        {
            return (JProperty)value;
        }
    }
}
