/*
 * Allocates a JsValue array of the given length, with every element null.
 */
using Jint.Native;

namespace IxdaRex
{
    internal sealed class GroupSerializer
    {
        internal static JsValue[] IncreaseConfig(int length)
        {
            return new JsValue[length];
        }
    }
}
