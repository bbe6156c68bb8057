/*
 * Holds one static StoreHelper reference, shared by every caller in the process and null until
 * assigned.
 */
using System.Data.Common;
using System.Data.SQLite;
using System.Timers;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
namespace IxdaRex
{
    internal sealed class DatabaseService
    {
        internal static StoreHelper managerMap;
    }
}
