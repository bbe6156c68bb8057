/*
 * Keeps one static IHostStatDef reference, shared process-wide and initially null.
 */
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class DeviceContext
    {
        internal static Seldevel.Model.IHostStatDef managerMap;
    }
}
