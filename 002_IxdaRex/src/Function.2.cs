/*
 * Defines a connection-scoped access contract over any IDbConnection type: each method takes a
 * delegate that receives a TConnection, either for side effects only or to compute and return a
 * value of type T. CopyResource is overloaded with an Action form and a Func form, so which one a
 * lambda binds to depends on whether it returns a value. The aliases give short names to host
 * predicates, progress-percent functions, a load-data callback over a SQLiteConnection predicate,
 * and an observable collection of progress items.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.IO.Compression;
using Seldevel.Model;
using model = Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Utils;
using Seldevel.ExceptionManagement;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Seldevel;
using Seldevel.Alerts;
using GrabHostsCheckout = System.Func<Seldevel.Model.IHost, bool>;
using GrabProgressPercent = System.Func<int, Seldevel.Model.IProgressInfo, double?, double?, double?, int?, int>;
using GrabReverseDnsPercent = System.Func<int, Seldevel.Model.IProgressInfo, double?, double?, double?, int?, int>;
using LoadDataCallback = System.Action<System.Func<System.Data.SQLite.SQLiteConnection, bool>>;
using ObservableStackOfIProgressInfo = System.Collections.ObjectModel.ObservableCollection<Seldevel.Model.IProgressInfo>;
namespace IxdaRex
{
    public interface FunctionSerializer<TConnection> where TConnection : System.Data.IDbConnection
    {
        /// <summary>
        /// Obsolete with the error flag false, so callers still compile but get a warning.
        /// </summary>
        [Obsolete("For legacy code only. We should be returning a value immediately from a read, not manipulating state while the connection is open.", false)]
        void RebuildControl(Action<TConnection> action);

        void CopyResource(Action<TConnection> action);

        T CopyResource<T>(Func<TConnection, T> func);

        /// <summary>
        /// Same Func shape as the generic CopyResource; the two differ here only by name.
        /// </summary>
        T IncreaseConfig<T>(Func<TConnection, T> func);
    }
}
