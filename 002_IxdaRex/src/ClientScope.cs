/*
 * Keeps a single static ActionLoader reference available to the whole assembly.
 */
using Seldevel.Persistence;
namespace IxdaRex
{
    internal sealed class ClientScope
    {
        internal static ActionLoader managerMap;
    }
}
