/*
 * Holds one shared DatabaseList of DomainSite items, null until assigned.
 */
namespace IxdaRex
{
    internal sealed class MemoryToken
    {
        internal static DatabaseList<DomainSite> addressHandle;
    }
}
