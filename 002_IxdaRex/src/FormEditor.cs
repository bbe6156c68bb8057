using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace IxdaRex
{
    /// <summary>
    /// Database proxy
    /// </summary>
    public sealed partial class FormEditor : MenuCollection, ActionTable
    {
        /// <summary>
        /// The database connection
        /// </summary>
        private readonly WindowSerializer<SQLiteConnection> database;
        /// <summary>
        /// The logger
        /// </summary>
        private readonly Action<Exception> logger;
        /// <summary>
        /// The last ping session qid
        /// </summary>
        private readonly ConcurrentDictionary<int, LineToken> sessionStarts = new ConcurrentDictionary<int, LineToken>();
        /// <summary>
        /// Occurs when rebuild database.
        /// </summary>
        private event EventHandler<FileToken> DatabaseRebuilt;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormEditor"/> class.
        /// </summary>
        /// <param name="connection">the database connection</param>
        /// <param name="logger">the logger</param>
        public FormEditor(WindowSerializer<SQLiteConnection> connection, Action<Exception> logger)
        {
            database = connection;
            this.logger = logger;
        }

        /// <summary>
        /// Fires database change event
        /// </summary>
        private void RebuildDatabase(int sessionDbId)
        {
            // The cached start time is dropped before listeners run, so a handler that asks for it
            // again gets a fresh read.
            LineToken removed;
            sessionStarts.TryRemove(sessionDbId, out removed);
            DatabaseRebuilt?.Invoke(this, new FileToken { SessionDbId = sessionDbId });
        }

        /// <summary>
        /// Deletes a session
        /// </summary>
        /// <param name="sessionDbId">the database session id</param>
        public void ReplaceRegistry(int sessionDbId)
        {
            // Listeners are told and the start-time cache cleared before the delete is handed to
            // the database wrapper, not after it completes.
            var deleter = new SessionDeleter { sessionDbId = sessionDbId };
            RebuildDatabase(deleter.sessionDbId);
            database.ExitOptions(deleter.Execute);
        }

        /// <summary>
        /// Reads latency stats from a database reader
        /// </summary>
        /// <param name="reader">the database reader</param>
        /// <returns></returns>
        private System.Collections.Generic.List<ComponentInvoker> RebuildDatabase(System.Data.Common.DbDataReader reader)
        {
            var stats = new System.Collections.Generic.List<ComponentInvoker>();

            // All ordinals are looked up once before the loop; a missing column name throws here
            // rather than per row.
            var averageOrdinal = reader.GetOrdinal(ContextTree.ReplaceRegistry(18716));
            var minimumOrdinal = reader.GetOrdinal(ContextTree.ReplaceRegistry(18745));
            var maximumOrdinal = reader.GetOrdinal(ContextTree.ReplaceRegistry(18774));
            var sentOrdinal = reader.GetOrdinal(ContextTree.ReplaceRegistry(18803));
            var lostOrdinal = reader.GetOrdinal(ContextTree.ReplaceRegistry(18822));
            var hostOrdinal = reader.GetOrdinal(ContextTree.ReplaceRegistry(18841));
            var jitterOrdinal = reader.GetOrdinal(ContextTree.ReplaceRegistry(2722));
            var startStopOrdinal = reader.GetOrdinal(ContextTree.ReplaceRegistry(18858));
            var nonParticipatingOrdinal = reader.GetOrdinal(ContextTree.ReplaceRegistry(18883));
            var timestampOrdinal = reader.GetOrdinal(ContextTree.ReplaceRegistry(18922));

            while (reader.Read())
            {
                // Timestamps are stored as 64-bit integers and converted back to DateTime for each
                // row.
                var timestamp = MenuItemHelper.JoinNode(reader.GetInt64(timestampOrdinal));
                var stat = new SymbolInvoker(timestamp)
                {
                    LatencyAverage = reader.GetFloat(averageOrdinal),
                    LatencyMinimum = reader.GetFloat(minimumOrdinal),
                    LatencyMaximum = reader.GetFloat(maximumOrdinal),
                    SentCount = (int)reader.GetInt64(sentOrdinal),
                    LostCount = (int)reader.GetInt64(lostOrdinal),
                    HostDbId = (int)reader.GetInt64(hostOrdinal),
                    Jitter = reader.GetFloat(jitterOrdinal),
                    HasStartStop = reader.GetBoolean(startStopOrdinal),
                    HasNonParticipating = reader.GetBoolean(nonParticipatingOrdinal)
                };

                stats.Add(stat);
            }

            // An empty result set yields an empty list, never null.
            return stats;
        }

        /// <summary>
        /// Queries latency stats for a given datetime range
        /// </summary>
        /// <param name="sessionId">the database session id</param>
        /// <param name="hostDbId">the database host id</param>
        /// <param name="start">the start datetime</param>
        /// <param name="end">the end datetime</param>
        /// <returns>the list of latency stats</returns>
        public System.Collections.Generic.List<ComponentInvoker> JoinNode(int sessionId, int hostDbId, System.DateTime start, System.DateTime end)
        {
            return database.ReplaceRegistry(connection =>
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = ContextTree.ReplaceRegistry(102636);
                    // Both range ends go through the same conversion as stored timestamps, so the
                    // comparisons in the query use one unit.
                    command.Parameters.AddWithValue(ContextTree.ReplaceRegistry(106940), MenuItemHelper.ReplaceRegistry(start));
                    command.Parameters.AddWithValue(ContextTree.ReplaceRegistry(106961), MenuItemHelper.ReplaceRegistry(end));
                    command.Parameters.AddWithValue(ContextTree.ReplaceRegistry(19141), sessionId);
                    command.Parameters.AddWithValue(ContextTree.ReplaceRegistry(106978), hostDbId);
                    using (var reader = command.ExecuteReader())
                        return RebuildDatabase(reader);
                }
            });
        }

        /// <summary>
        /// Queries the latest ping session beginning time
        /// </summary>
        /// <param name="sessionId">the ping session database id</param>
        /// <returns></returns>
        public LineToken ExitOptions(int sessionId)
        {
            var resolver = new ServerResolver { addressHandle = sessionId, dle = this };
            // The database read is an argument to GetOrAdd, so it runs on every call even when a
            // cached value exists; only the first stored value is returned afterwards.
            return sessionStarts.GetOrAdd(resolver.addressHandle, database.ReplaceRegistry<LineToken>(resolver.ReplaceRegistry));
        }

        /// <summary>
        /// Rebuilds a set of latency stats
        /// </summary>
        /// <param name="connection">the database connection</param>
        /// <param name="sessionId">the database session id</param>
        /// <param name="blockSize">the number of stats per block</param>
        public int? RebuildDatabase(SQLiteConnection connection, int sessionId, TimeSpan blockSize)
        {
            // The cast truncates fractional milliseconds and overflows for spans beyond about 24.8
            // days.
            var blockMilliseconds = (int)blockSize.TotalMilliseconds;
            using (var command = connection.CreateCommand())
            {
                command.CommandText = ContextTree.ReplaceRegistry(18941);
                command.Parameters.AddWithValue(ContextTree.ReplaceRegistry(19141), sessionId);
                command.Parameters.AddWithValue(ContextTree.ReplaceRegistry(19166), blockMilliseconds);
                var result = command.ExecuteScalar();
                // Parameters are cleared after running because callers may reuse the same command
                // for later statements.
                command.Parameters.Clear();

                // A query with no row gives null here, returned as an empty int? rather than zero.
                return result != null ? Convert.ToInt32(result) : new int?();
            }
        }

        /// <summary>
        /// Rebuilds a set of latency stats
        /// </summary>
        /// <param name="command">the database command</param>
        /// <param name="sessionId">the database session id</param>
        /// <param name="blockSize">the number of stats per block</param>
        public int RebuildDatabase(SQLiteCommand command, int sessionId, TimeSpan blockSize)
        {
            var blockMilliseconds = (int)blockSize.TotalMilliseconds;
            command.CommandText = string.Format(ContextTree.ReplaceRegistry(19189), ContextTree.ReplaceRegistry(19425));
            command.Parameters.AddWithValue(ContextTree.ReplaceRegistry(19141), sessionId);
            command.Parameters.AddWithValue(ContextTree.ReplaceRegistry(19166), blockMilliseconds);
            // Unlike the connection overload, a null scalar converts to 0 instead of an empty
            // result.
            var result = Convert.ToInt32(command.ExecuteScalar());
            command.Parameters.Clear();

            return result;
        }

        /// <summary>
        /// Compresses a set of latency stats of a given block size and stores the results in the database
        /// </summary>
        /// <param name="sessionId">the ping session database id</param>
        /// <param name="start">the start datetime</param>
        /// <param name="blockSize">size of the block</param>
        /// <param name="stats">the latency stats</param>
        /// <param name="hostDbIds">the database host ids</param>
        public void OrderXmlFile(int sessionId, System.DateTime start, TimeSpan blockSize, IEnumerable<ComponentInvoker> stats, IEnumerable<int> hostDbIds)
        {
            var table = new TreeNodeTable
            {
                addressHandle = sessionId,
                dlf = blockSize,
                dlg = start,
                dlh = stats,
                dli = this
            };
            // The session's cache and listeners are invalidated before the rebuild work is queued.
            RebuildDatabase(table.addressHandle);
            database.ExitOptions(table.ReplaceRegistry);
        }

        /// <summary>
        /// Synchronizes the database event loop
        /// </summary>
        /// <param name="sessionDbId">the database session id</param>
        public NodeCollection BuildDomain(int sessionDbId)
        {
            // Each returned cache subscribes to rebuild events for the life of this object and is
            // never unsubscribed.
            var invalidator = new SessionCacheInvalidator { cache = new MemoryAttribute(sessionDbId, this) };
            DatabaseRebuilt += invalidator.OnDatabaseRebuilt;
            return invalidator.cache;
        }

        private sealed class SessionDeleter
        {
            internal int sessionDbId;

            internal void Execute(SQLiteConnection connection)
            {
                // The three deletes run in one transaction, so either all of the session's rows go
                // or none do.
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var command = connection.CreateCommand();
                        using (command)
                        {
                            command.Transaction = transaction;
                            // One parameter is bound once and shared by all three statements,
                            // which reuse the same command.
                            command.Parameters.AddWithValue(ContextTree.ReplaceRegistry(19141), sessionDbId);
                            command.CommandText = ContextTree.ReplaceRegistry(101756);
                            command.ExecuteNonQuery();
                            command.CommandText = ContextTree.ReplaceRegistry(102232);
                            command.ExecuteNonQuery();
                            command.CommandText = ContextTree.ReplaceRegistry(102504);
                            command.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    }
                    catch
                    {
                        // Any failure rolls back and is swallowed; the caller gets no sign that
                        // the delete did not happen.
                        transaction.Rollback();
                    }
                }
            }
        }

        private sealed partial class ServerResolver
        {
            internal int addressHandle;
            internal FormEditor dle;
        }

        private sealed partial class TreeNodeTable
        {
            internal int addressHandle;
            internal TimeSpan dlf;
            internal System.DateTime dlg;
            internal IEnumerable<ComponentInvoker> dlh;
            internal FormEditor dli;
        }

        private sealed class SessionCacheInvalidator
        {
            internal MemoryAttribute cache;

            internal void OnDatabaseRebuilt(object sender, FileToken args)
            {
                // Events for other sessions are ignored so one session's change does not clear
                // every cache.
                if (cache.SessionDbId == args.SessionDbId)
                    cache.ReplaceRegistry();
            }
        }
    }
}
