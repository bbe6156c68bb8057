/*
 * Keeps one static Foundation NSObject reference shared across the whole process.
 */
using System.Data.Common;
using System.Data.SQLite;
using Seldevel.Persistence;
namespace IxdaRex
{
    internal sealed class MethodService
    {
        internal static Foundation.NSObject managerMap;
    }
}
