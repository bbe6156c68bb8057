/*
 * Allocates an NSSortDescriptor array of the given length, with every element null.
 */
using Foundation;

namespace IxdaRex
{
    internal sealed class PluginQueue
    {
        internal static NSSortDescriptor[] IncreaseConfig(int length)
        {
            return new NSSortDescriptor[length];
        }
    }
}
