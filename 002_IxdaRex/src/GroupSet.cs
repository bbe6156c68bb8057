/*
 * Holds one static SQLiteTransaction reference, shared process-wide, so the field holds one
 * transaction at a time.
 */
using System.Data.Common;
using System.Data.SQLite;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class GroupSet
    {
        internal static System.Data.SQLite.SQLiteTransaction managerMap;
    }
}
