/*
 * Declares two one-field static holders, one for a System.EventArgs and one for a
 * System.Threading.Semaphore shared across the process.
 */
using System;
using System.Data.SQLite;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class FunctionSite
    {
        internal static System.EventArgs managerMap;
    }
    internal sealed class FunctionTree
    {
        internal static System.Threading.Semaphore managerMap;
    }
}
