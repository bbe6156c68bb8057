/*
 * Allocates a GroupList array of the given length, with every element null.
 */
namespace IxdaRex
{
    internal sealed class ServerList
    {
        internal static GroupList[] IncreaseConfig(int length)
        {
            return new GroupList[length];
        }
    }
}
