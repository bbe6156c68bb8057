/*
 * Declares a holder for one static SQLiteConnection, a two-valued public enum with values 0 and 1,
 * and a void callback taking INextTraceStartedEventArgs.
 */
using System.Timers;
using Seldevel.Controller;
using Seldevel.Model;
using model = Seldevel.Model;
using Seldevel.ExceptionManagement;
using Seldevel.Persistence;
namespace IxdaRex
{
    internal sealed class ComponentOptions
    {
        internal static System.Data.SQLite.SQLiteConnection managerMap;
    }
    public enum ComponentSet
    {
        managerMap = 0,
        categoryInstance = 1
    }
    public delegate void ComponentToken(INextTraceStartedEventArgs args);
}
