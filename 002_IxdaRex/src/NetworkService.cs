/*
 * Holds one shared DriveLoader in a static field, null until assigned.
 */
using Seldevel.Model;

namespace IxdaRex
{
    internal sealed class NetworkService
    {
        internal static DriveLoader addressHandle;
    }
}
