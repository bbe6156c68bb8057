/*
 * Holds one static PaneEditor reference; GetHostPercent aliases a six-argument function returning
 * int.
 */
using Seldevel.Model;
using GetHostPercent = System.Func<int, Seldevel.Model.IHost, double?, double?, double?, int?, int>;
namespace IxdaRex
{
    internal sealed class Group
    {
        internal static PaneEditor managerMap;
    }
}
