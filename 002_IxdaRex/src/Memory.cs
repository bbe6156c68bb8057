/*
 * Declares a holder for one static SQLite-bound FunctionSerializer, a flags enum, a string
 * callback over a script URL, and a void license callback.
 */
using System;
using System.Runtime.CompilerServices;
using System.Timers;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;
using Seldevel.Licensing;
using Seldevel.Utils;
using Seldevel.Model;
using Seldevel.Alerts;
namespace IxdaRex
{
    internal sealed class Memory
    {
        internal static FunctionSerializer<System.Data.SQLite.SQLiteConnection> managerMap;
    }
    /// <summary>
    /// Under Flags, zero means no flag, and combining categoryInstance with timerPosition gives 3.
    /// </summary>
    [Flags]
    public enum MemoryCollection
    {
        managerMap = 0,

        categoryInstance = 1,

        timerPosition = 2
    }
    public delegate string MemoryConverter(string scriptSrcUrl);
    public delegate void MemoryLoader(ILicense license);
}
