/*
 * Declares a holder for one static ExpandoObject and a generic void callback whose single argument
 * type is constrained to StreamList or a subtype of it.
 */
using System.Net.Http;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Dynamic;
using System.Timers;
using Seldevel.ExceptionManagement;
using Seldevel.Model;
using Seldevel.Persistence;
using model = Seldevel.Model;
namespace IxdaRex
{
    internal sealed class DatabaseEventArgs
    {
        internal static System.Dynamic.ExpandoObject managerMap;
    }
    public delegate void DatabaseSerializer<T>(T control) where T : StreamList;
}
