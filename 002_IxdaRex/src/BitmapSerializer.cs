/*
 * Sets the referenced JsValue variable to default, which is null.
 */
using Jint.Native;

namespace IxdaRex
{
    internal static class BitmapSerializer
    {
        internal static void IncreaseConfig(ref JsValue value)
        {
            value = default(JsValue);
        }
    }
}
