/*
 * Static slot for one ProgressInfo instance; null until assigned.
 */
namespace IxdaRex
{
    internal sealed class PackageOptions
    {
        internal static Seldevel.Model.ProgressInfo managerMap;
    }
}
