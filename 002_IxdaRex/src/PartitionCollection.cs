/*
 * Holds one shared Foundation NSDictionary in a static field, null until assigned.
 */
using Seldevel.Model;
using Foundation;

namespace IxdaRex
{
    internal sealed class PartitionCollection
    {
        internal static NSDictionary addressHandle;
    }
}
