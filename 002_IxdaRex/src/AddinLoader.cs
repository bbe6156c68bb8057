/*
 * Converts a Jint ObjectInstance to its JsValue base type, an upcast that cannot fail.
 */
using Jint.Native;
using Jint.Native.Object;

namespace IxdaRex
{
    internal static class AddinLoader
    {
        internal static JsValue IncreaseConfig(ObjectInstance value)
        {
            return (JsValue)value;
        }
    }
}
