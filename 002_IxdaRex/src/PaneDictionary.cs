/*
 * Allocates a SerializableSettings array of the given length, with every element null.
 */
using Seldevel.Common;

namespace IxdaRex
{
    internal sealed class PaneDictionary
    {
        internal static SerializableSettings[] IncreaseConfig(int length)
        {
            return new SerializableSettings[length];
        }
    }
}
