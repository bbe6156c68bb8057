/*
 * Static slot for one AngleSharp DOM Event; null until assigned.
 */
namespace IxdaRex
{
    internal sealed class PackageList
    {
        internal static AngleSharp.Dom.Events.Event managerMap;
    }
}
