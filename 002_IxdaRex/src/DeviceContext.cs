using Seldevel.Utils;
using textextensions = Seldevel.Utils.TextExtensions;
namespace IxdaRex
{
    internal sealed class DeviceContext
    {
        internal static Seldevel.Model.IHostStatDef managerMap;
    }
}
