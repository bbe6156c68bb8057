/*
 * Keeps one static ResourceDesigner reference, shared by every caller in the process.
 */
using System.Data.Common;
using System.Data.SQLite;
using Seldevel.Persistence;
namespace IxdaRex
{
    internal sealed class GroupToken
    {
        internal static ResourceDesigner managerMap;
    }
}
