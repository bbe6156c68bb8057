/*
 * Holds one static Foundation NSMutableAttributedString, shared by all code in the process and
 * initially null.
 */
using System.Data.SQLite;
using Seldevel.PacketGenerator;
using Seldevel.Persistence;
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class MethodFactory
    {
        internal static Foundation.NSMutableAttributedString managerMap;
    }
}
