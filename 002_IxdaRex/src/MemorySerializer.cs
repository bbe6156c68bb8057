/*
 * Holds one static byte array whose contents any holder of the reference can change.
 */
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using Seldevel.ExceptionManagement;
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class MemorySerializer
    {
        internal static byte[] managerMap;
    }
}
