/*
 * Owns the SQLite store behind ImageInfo. The static constructor builds the table and index
 * definitions. The DisposeToolbox(path, create) factory opens one WAL-mode connection and
 * optionally creates the schema; ProcessTextFile() then upgrades an existing schema step by step
 * to version 12, builds three storage objects and starts a background writer. Storage updates
 * reach the writer through DisposeToolbox(p, s, newlyPersisted), which enqueues a QueueInvoker and
 * sets mNotifierSignal. The writer drains the queue and persists each batch in one transaction,
 * then raises RebuildControl, runs post-commit actions and calls ReduceQueue once per touched
 * session. Dispose cancels mComplete and sets the signal, so the writer flushes what is queued and
 * exits.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Diagnostics;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace IxdaRex
{
    public sealed partial class ImageInfo : PartitionType, IDisposable
    {
        public static string bcp;
        /// <summary>
        /// Index definitions for the full schema. The static constructor appends kIndexesV11 to it,
        /// so it covers both the base indexes and those added by migration step 11.
        /// </summary>
        static readonly List<MenuInfo> kIndexes;
        /// <summary>
        /// Kept separate so migration step 11 can create only these indexes on an older file.
        /// </summary>
        static readonly List<MenuInfo> kIndexesV11;
        /// <summary>
        /// Maps a table name to its column definitions, which are joined into one create statement
        /// per entry. After the static constructor it also holds every kTablesV9 entry.
        /// </summary>
        static readonly Dictionary<string, string[]> kTables;
        /// <summary>
        /// The tables that migration step 9 adds to older files; they are also merged into kTables
        /// for new files.
        /// </summary>
        static readonly Dictionary<string, string[]> kTablesV9;
        /// <summary>
        /// Every database access in this class passes a callback to this serializer (IncreaseConfig
        /// or CopyResource), and that callback receives the connection.
        /// </summary>
        FunctionSerializer<System.Data.SQLite.SQLiteConnection> db;

        /// <summary>
        /// Cancelled only by Dispose. The writer checks it after each flush.
        /// </summary>
        CancellationTokenSource mComplete = new CancellationTokenSource();
        /// <summary>
        /// Pending persist requests. DisposeToolbox(p, s, newlyPersisted) fills it from any thread;
        /// only the writer loop drains it.
        /// </summary>
        ConcurrentQueue<QueueInvoker> notificationQueue = new ConcurrentQueue<QueueInvoker>();
        /// <summary>
        /// Manual-reset, so a Set made while the writer is busy stays visible until the writer's
        /// next Wait. The writer resets it itself.
        /// </summary>
        ManualResetEventSlim mNotifierSignal = new ManualResetEventSlim();

        /// <summary>
        /// Receives every exception the writer loop catches, row-parse failures from the listing
        /// methods, and errors forwarded from the storages' callbacks.
        /// </summary>
        public event Action<Exception> IncreaseConfig;
        /// <summary>
        /// Raised by the writer after the batch commits, once for each request that came back with
        /// NewlyPersisted set.
        /// </summary>
        public event DockingPaneCollection RebuildControl;
        /// <summary>
        /// Raised by CloseTextFile with the closed session's Guid.
        /// </summary>
        public event DockingPaneCollection CopyResource;

        /// <summary>
        /// Binds the native sqlite3 library directly to read its version string.
        /// </summary>
        [DllImport("sqlite3", EntryPoint = "sqlite3_libversion")]
        static extern IntPtr sqlite3_libversion();

        static ImageInfo()
        {
            // Each Table here uses the same resolver id as a kTables key (67638, 67664, 67696,
            // 67730), so every base index targets a table that the schema defines.
            kIndexes = new List<MenuInfo>
            {
                new MenuInfo { Table = BuilderResolver.IncreaseConfig(67638), Columns = { BuilderResolver.IncreaseConfig(67649) } },
                new MenuInfo { Table = BuilderResolver.IncreaseConfig(67664), Columns = { BuilderResolver.IncreaseConfig(67685) } },
                new MenuInfo { Table = BuilderResolver.IncreaseConfig(67696), Columns = { BuilderResolver.IncreaseConfig(67649), BuilderResolver.IncreaseConfig(67709) } },
                new MenuInfo { Table = BuilderResolver.IncreaseConfig(67730), Columns = { BuilderResolver.IncreaseConfig(67649), BuilderResolver.IncreaseConfig(67751) } },
            };

            // These tables match the kTablesV9 keys. Unique is set on all three, which selects the
            // 52556 prefix when the index command is formatted.
            kIndexesV11 = new List<MenuInfo>
            {
                new MenuInfo { Table = BuilderResolver.IncreaseConfig(67768), Columns = { BuilderResolver.IncreaseConfig(37982), BuilderResolver.IncreaseConfig(67813) }, Unique = true },
                new MenuInfo { Table = BuilderResolver.IncreaseConfig(67838), Columns = { BuilderResolver.IncreaseConfig(67877), BuilderResolver.IncreaseConfig(26068) }, Unique = true },
                new MenuInfo { Table = BuilderResolver.IncreaseConfig(67924), Columns = { BuilderResolver.IncreaseConfig(67963), BuilderResolver.IncreaseConfig(25987) }, Unique = true },
            };

            kTables = new Dictionary<string, string[]>
            {
                { BuilderResolver.IncreaseConfig(68004), new[] {
                    BuilderResolver.IncreaseConfig(68021), BuilderResolver.IncreaseConfig(68094), BuilderResolver.IncreaseConfig(68131),
                    BuilderResolver.IncreaseConfig(68176), BuilderResolver.IncreaseConfig(68205), BuilderResolver.IncreaseConfig(68290) } },
                { BuilderResolver.IncreaseConfig(67696), new[] {
                    BuilderResolver.IncreaseConfig(68021), BuilderResolver.IncreaseConfig(68375), BuilderResolver.IncreaseConfig(68406) } },
                { BuilderResolver.IncreaseConfig(67730), new[] {
                    BuilderResolver.IncreaseConfig(68021), BuilderResolver.IncreaseConfig(68375), BuilderResolver.IncreaseConfig(68443),
                    BuilderResolver.IncreaseConfig(68470), BuilderResolver.IncreaseConfig(68505) } },
                { BuilderResolver.IncreaseConfig(67664), new[] {
                    BuilderResolver.IncreaseConfig(68443), BuilderResolver.IncreaseConfig(68534), BuilderResolver.IncreaseConfig(68559) } },
                { BuilderResolver.IncreaseConfig(67638), new[] {
                    BuilderResolver.IncreaseConfig(68021), BuilderResolver.IncreaseConfig(68375), BuilderResolver.IncreaseConfig(68582),
                    BuilderResolver.IncreaseConfig(68597), BuilderResolver.IncreaseConfig(68614), BuilderResolver.IncreaseConfig(68647) } },
                { BuilderResolver.IncreaseConfig(68694), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(68784), BuilderResolver.IncreaseConfig(68853),
                    BuilderResolver.IncreaseConfig(68898) } },
                { BuilderResolver.IncreaseConfig(68925), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(68942), BuilderResolver.IncreaseConfig(68991),
                    BuilderResolver.IncreaseConfig(69052), BuilderResolver.IncreaseConfig(69111), BuilderResolver.IncreaseConfig(69178),
                    BuilderResolver.IncreaseConfig(68647), BuilderResolver.IncreaseConfig(69225), BuilderResolver.IncreaseConfig(69280),
                    BuilderResolver.IncreaseConfig(69343) } },
                { BuilderResolver.IncreaseConfig(69392), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(69417), BuilderResolver.IncreaseConfig(69454),
                    BuilderResolver.IncreaseConfig(69511) } },
                { BuilderResolver.IncreaseConfig(69558), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(69417), BuilderResolver.IncreaseConfig(69601),
                    BuilderResolver.IncreaseConfig(69650) } },
                { BuilderResolver.IncreaseConfig(69705), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(69417), BuilderResolver.IncreaseConfig(69601),
                    BuilderResolver.IncreaseConfig(69742), BuilderResolver.IncreaseConfig(69791) } },
                { BuilderResolver.IncreaseConfig(69850), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(68942), BuilderResolver.IncreaseConfig(69885) } },
                { BuilderResolver.IncreaseConfig(69926), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(68942), BuilderResolver.IncreaseConfig(69178),
                    BuilderResolver.IncreaseConfig(68647) } },
                { BuilderResolver.IncreaseConfig(69961), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(69974), BuilderResolver.IncreaseConfig(70011),
                    BuilderResolver.IncreaseConfig(70080) } },
                { BuilderResolver.IncreaseConfig(70131), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(69178), BuilderResolver.IncreaseConfig(70158),
                    BuilderResolver.IncreaseConfig(70207), BuilderResolver.IncreaseConfig(70252), BuilderResolver.IncreaseConfig(70313) } },
                { BuilderResolver.IncreaseConfig(70372), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(69974), BuilderResolver.IncreaseConfig(70158),
                    BuilderResolver.IncreaseConfig(70080), BuilderResolver.IncreaseConfig(70401) } },
                { BuilderResolver.IncreaseConfig(70460), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(70499), BuilderResolver.IncreaseConfig(70158),
                    BuilderResolver.IncreaseConfig(69178), BuilderResolver.IncreaseConfig(68647) } },
            };

            kTablesV9 = new Dictionary<string, string[]>
            {
                { BuilderResolver.IncreaseConfig(67768), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(70552), BuilderResolver.IncreaseConfig(70605) } },
                { BuilderResolver.IncreaseConfig(67838), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(70664), BuilderResolver.IncreaseConfig(70717) } },
                { BuilderResolver.IncreaseConfig(67924), new[] {
                    BuilderResolver.IncreaseConfig(68711), BuilderResolver.IncreaseConfig(70798), BuilderResolver.IncreaseConfig(70855),
                    BuilderResolver.IncreaseConfig(70912), BuilderResolver.IncreaseConfig(70969), BuilderResolver.IncreaseConfig(71022),
                    BuilderResolver.IncreaseConfig(71075), BuilderResolver.IncreaseConfig(71134), BuilderResolver.IncreaseConfig(71207),
                    BuilderResolver.IncreaseConfig(71248), BuilderResolver.IncreaseConfig(71299) } },
            };

            // The merge runs after both the V9 and V11 collections exist. Dictionary.Add throws on
            // a key already in kTables, which would fail the type initializer and leave ImageInfo
            // unusable.
            foreach (var kvp in kTablesV9)
            {
                kTables.Add(kvp.Key, kvp.Value);
            }
            // Appended after the base entries, so index creation on a new file runs the base
            // indexes first.
            foreach (var info in kIndexesV11)
            {
                kIndexes.Add(info);
            }
        }

        /// <summary>
        /// Only stores the serializer. Schema work and the writer start in ProcessTextFile(), which
        /// the static factory calls.
        /// </summary>
        public ImageInfo(FunctionSerializer<System.Data.SQLite.SQLiteConnection> serializer)
        {
            db = serializer;
        }

        /// <summary>
        /// Leaves db null. The methods that guard db call ThrowDBNull in that case.
        /// </summary>
        ImageInfo()
        {
        }

        public static string dwp()
        {
            // Converts the native ANSI string returned by sqlite3_libversion into a managed
            // string.
            return Marshal.PtrToStringAnsi(sqlite3_libversion());
        }

        public static ImageInfo DisposeToolbox(string path, bool create)
        {
            System.Data.SQLite.SQLiteConnection connection = null;
            ImageInfo store = null;
            // Pooling, WAL journal mode and Normal sync are set on the connection string, so they
            // apply when this connection opens.
            var builder = new SQLiteConnectionStringBuilder { DataSource = path, Pooling = true };
            builder.JournalMode = SQLiteJournalModeEnum.Wal;
            builder.SyncMode = SynchronizationModes.Normal;
            var connectionString = builder.ToString();
            try
            {
                connection = new System.Data.SQLite.SQLiteConnection(connectionString, true);
                connection.Open();
                // The serializer's factory lambda always returns this one opened connection, so
                // every callback in the store shares it.
                FunctionSerializer<System.Data.SQLite.SQLiteConnection> serializer = new BitmapList(() => connection);
                store = new ImageInfo(serializer);
                // On create, the version stamp, the tables from kTables and the indexes from
                // kIndexes are issued in one CopyResource callback, in that order. Index creation
                // therefore finds its tables already present.
                if (create)
                {
                    serializer.CopyResource(s =>
                    {
                        store.DisposeToolbox(s);
                        store.ProcessTextFile(s);
                        store.DisablePlugin(s);
                    });
                }
                // Runs whether the file was just created or already existed: migration first, then
                // the storages and the writer task.
                store.ProcessTextFile();
                return store;
            }
            catch
            {
                // Cleanup on failure: disposing store signals its writer, and the connection is
                // disposed separately because Dispose does not close it. The original exception is
                // then rethrown.
                if (store != null)
                    store.Dispose();
                if (connection != null)
                    connection.Dispose();
                throw;
            }
        }

        public DomainList AlertConfigStorage { get; private set; }
        public PackageStream SquadStorage { get; private set; }
        public TextFileSettings AggregateSampleRequests { get; private set; }

        /// <summary>
        /// Shared guard for the public readers when db is null. It always throws.
        /// </summary>
        private void ThrowDBNull()
        {
            throw new System.NullReferenceException(BuilderResolver.IncreaseConfig(52250));
        }
        public void ProcessTextFile()
        {
            // Migration runs before the storages and the writer are created, so if it throws (for
            // example on a version above 12), none of them exist.
            DisablePlugin();
            System.Diagnostics.Debug.Assert(db != null);

            // Each storage shares db and reports its errors through a forwarder that raises
            // IncreaseConfig.
            AlertConfigStorage = new QueueFactory(db, DisposeToolbox);
            SquadStorage = new RegistryDesigner(db, ProcessTextFile);
            AggregateSampleRequests = new WindowStream(db, DisablePlugin);

            // LongRunning asks for a dedicated thread because the loop blocks indefinitely. The
            // task is not kept, so only Dispose ends it. Each call of this method starts another
            // writer on the same queue.
            var qt = Task.Factory.StartNew(ViewMenuItem, TaskCreationOptions.LongRunning);
        }
        private void DisablePlugin()
        {
            db.CopyResource(ConnectBookmark);
        }
        void DisposeToolbox(System.Data.SQLite.SQLiteConnection s)
        {
            using (var cmd = s.CreateCommand())
            {
                // Writes version 12 through template 52325. The value 12 is the same ceiling that
                // ConnectBookmark(s) enforces and upgrades to.
                cmd.CommandText = SelectionInvoker.IncreaseConfig(BuilderResolver.IncreaseConfig(52325), (object) 12);
                var result = cmd.ExecuteNonQuery();
            }
        }

        void ProcessTextFile(System.Data.SQLite.SQLiteConnection s)
        {
            using (var cmd = s.CreateCommand())
            using (var trans = s.BeginTransaction())
            {
                cmd.Transaction = trans;
                // One statement per kTables entry, built as template 52370 of the name and its
                // column definitions joined by 3045. All run in one transaction, so a failing
                // entry rolls back every table from this call.
                foreach (var kvp in kTables)
                {
                    cmd.CommandText = string.Format(BuilderResolver.IncreaseConfig(52370), kvp.Key, string.Join(BuilderResolver.IncreaseConfig(3045), kvp.Value));
                    var nq = cmd.ExecuteNonQuery();
                }
                trans.Commit();
            }
        }

        void DisablePlugin(System.Data.SQLite.SQLiteConnection s)
        {
            using (var cmd = s.CreateCommand())
            using (var trans = s.BeginTransaction())
            {
                cmd.Transaction = trans;
                foreach (var info in kIndexes)
                {
                    // Example with Columns [A, B], 52443 as P and 3045 as Q: colsWpren is "APB",
                    // namesWpren is template 52446 applied to (Table, "APB"), and namesWoPren is
                    // "AQB".
                    var colsWpren = string.Join(BuilderResolver.IncreaseConfig(52443), info.Columns);
                    var namesWpren = string.Format(BuilderResolver.IncreaseConfig(52446), info.Table, colsWpren);
                    var namesWoPren = string.Join(BuilderResolver.IncreaseConfig(3045), info.Columns);
                    // Template 52461 receives {0} the 52556 prefix for Unique entries (empty
                    // otherwise), {1} namesWpren, {2} the table and {3} namesWoPren.
                    cmd.CommandText = string.Format(
                        BuilderResolver.IncreaseConfig(52461),
                        (info.Unique ? BuilderResolver.IncreaseConfig(52556) : string.Empty),
                        namesWpren,
                        info.Table,
                        namesWoPren);
                    var nq = cmd.ExecuteNonQuery();
                }
                trans.Commit();
            }
        }

        void ConnectBookmark(System.Data.SQLite.SQLiteConnection s)
        {
            using (var cmd = s.CreateCommand())
            {
                // Two scalars decide the path: the stored version, converted to int, and whether a
                // schema exists.
                cmd.CommandText = BuilderResolver.IncreaseConfig(52877);
                var version = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.CommandText = BuilderResolver.IncreaseConfig(52916);
                var hasSchema = Convert.ToBoolean(cmd.ExecuteScalar());
                if (hasSchema)
                {
                    // A schema newer than 12 is refused with OutlineResolver before any change is
                    // made.
                    if (version > 12)
                        throw new OutlineResolver(string.Format(BuilderResolver.IncreaseConfig(53064), version, 12));

                    // Upgrades chain in order. Each step runs only below its target, commits its
                    // own transaction and then raises version, so a file at 9 runs steps 10, 11
                    // and 12 and nothing else. A throwing step rolls back only itself; earlier
                    // committed steps stay, and the exception leaves this method.
                    if (version < 2)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            cmd.CommandText = BuilderResolver.IncreaseConfig(53212);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(53329);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(53543);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 2;
                        }
                    }
                    if (version < 3)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            cmd.CommandText = BuilderResolver.IncreaseConfig(53590);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(53691);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(53825);
                            // The keys are read completely first because cmd itself is re-executed
                            // for the per-key statements, and its reader must be closed before
                            // that.
                            var keys = new List<int>();
                            using (var reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    keys.Add(reader.GetInt32(0));
                                }
                            }
                            // Each key gets its own fresh Guid string. The parameters are cleared
                            // after every key so the next AddWithValue pair doesn't add to the
                            // same names again.
                            foreach (var key in keys)
                            {
                                cmd.CommandText = BuilderResolver.IncreaseConfig(53924);
                                cmd.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35450), Guid.NewGuid().ToString());
                                cmd.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), key);
                                cmd.ExecuteNonQuery();
                                cmd.Parameters.Clear();
                            }
                            cmd.CommandText = BuilderResolver.IncreaseConfig(54039);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 3;
                        }
                    }
                    if (version < 4)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            cmd.CommandText = BuilderResolver.IncreaseConfig(54086);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(54380);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 4;
                        }
                    }
                    if (version < 5)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            cmd.CommandText = BuilderResolver.IncreaseConfig(54427);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(54496);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(54559);
                            cmd.ExecuteNonQuery();
                            cmd.Parameters.Clear();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(54610);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 5;
                        }
                    }
                    if (version < 6)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            cmd.CommandText = BuilderResolver.IncreaseConfig(54657);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(54815);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(54973);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 6;
                        }
                    }
                    if (version < 7)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            cmd.CommandText = BuilderResolver.IncreaseConfig(55020);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(56286);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 7;
                        }
                    }
                    if (version < 8)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            // cmd's reader stays open while rows are rewritten, so the writes go
                            // through the separate update command. Its two parameters are created
                            // once and given new values for each row.
                            cmd.CommandText = BuilderResolver.IncreaseConfig(56333);
                            using (var reader = cmd.ExecuteReader())
                            using (var update = s.CreateCommand())
                            {
                                update.CommandText = BuilderResolver.IncreaseConfig(56487);
                                update.Parameters.Add(BuilderResolver.IncreaseConfig(36669), DbType.String);
                                update.Parameters.Add(BuilderResolver.IncreaseConfig(34984), DbType.Int32);
                                while (reader.Read())
                                {
                                    var key = reader.GetInt32(0);
                                    var original = reader.GetString(1);
                                    var text = original;
                                    // Both replacements apply in order to every row's text. The
                                    // row is written back only when
                                    // ToolbarDictionary.IncreaseConfig(text, original) returns
                                    // true.
                                    text = text.Replace(BuilderResolver.IncreaseConfig(56627), BuilderResolver.IncreaseConfig(56726));
                                    text = text.Replace(BuilderResolver.IncreaseConfig(56759), BuilderResolver.IncreaseConfig(56891));
                                    if (ToolbarDictionary.IncreaseConfig(text, original))
                                    {
                                        update.Parameters[0].Value = text;
                                        update.Parameters[1].Value = key;
                                        update.ExecuteNonQuery();
                                    }
                                }
                            }
                            // Runs in the same transaction as the rewrites, so it commits or rolls
                            // back together with them.
                            cmd.CommandText = BuilderResolver.IncreaseConfig(56926);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 8;
                        }
                    }
                    if (version < 9)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            // Same create statement as ProcessTextFile(s), limited to the tables
                            // that kTablesV9 adds.
                            foreach (var kvp in kTablesV9)
                            {
                                cmd.CommandText = string.Format(BuilderResolver.IncreaseConfig(52370), kvp.Key, string.Join(BuilderResolver.IncreaseConfig(3045), kvp.Value));
                                cmd.ExecuteNonQuery();
                            }
                            cmd.CommandText = BuilderResolver.IncreaseConfig(56973);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 9;
                        }
                    }
                    if (version < 10)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            cmd.CommandText = BuilderResolver.IncreaseConfig(57020);
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = BuilderResolver.IncreaseConfig(57164);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 10;
                        }
                    }
                    if (version < 11)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            // Same index construction as DisablePlugin(s), limited to kIndexesV11.
                            foreach (var info in kIndexesV11)
                            {
                                var colsWpren = string.Join(BuilderResolver.IncreaseConfig(52443), info.Columns);
                                var namesWpren = string.Format(BuilderResolver.IncreaseConfig(52446), info.Table, colsWpren);
                                var namesWoPren = string.Join(BuilderResolver.IncreaseConfig(3045), info.Columns);
                                cmd.CommandText = string.Format(
                                    BuilderResolver.IncreaseConfig(52461),
                                    (info.Unique ? BuilderResolver.IncreaseConfig(52556) : string.Empty),
                                    namesWpren,
                                    info.Table,
                                    namesWoPren);
                                cmd.ExecuteNonQuery();
                            }
                            cmd.CommandText = BuilderResolver.IncreaseConfig(57213);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 11;
                        }
                    }
                    if (version < 12)
                    {
                        using (var trans = s.BeginTransaction())
                        {
                            cmd.Transaction = trans;
                            // Iterates the full kIndexes, which since the static constructor also
                            // holds the kIndexesV11 entries. A file passing through step 11
                            // therefore issues those index statements again here.
                            foreach (var info in kIndexes)
                            {
                                var colsWpren = string.Join(BuilderResolver.IncreaseConfig(52443), info.Columns);
                                var namesWpren = string.Format(BuilderResolver.IncreaseConfig(52446), info.Table, colsWpren);
                                var namesWoPren = string.Join(BuilderResolver.IncreaseConfig(3045), info.Columns);
                                cmd.CommandText = string.Format(
                                    BuilderResolver.IncreaseConfig(52461),
                                    (info.Unique ? BuilderResolver.IncreaseConfig(52556) : string.Empty),
                                    namesWpren,
                                    info.Table,
                                    namesWoPren);
                                cmd.ExecuteNonQuery();
                            }
                            cmd.CommandText = BuilderResolver.IncreaseConfig(57262);
                            cmd.ExecuteNonQuery();
                            trans.Commit();
                            version = 12;
                        }
                    }
                }
                // After the chain, version is 12 whenever a schema existed, so this only fires
                // without a schema. For example, a read version of 0 gets the 12 stamp, while 12
                // or higher is left as it is, with no error for a higher value.
                if (version < 12)
                {
                    DisposeToolbox(s);
                }
            }
        }

        void ConnectBookmark()
        {
            // Requests carry over between iterations only when a flush throws; a successful pass
            // clears the list at its end.
            var sessionsToSave = new List<QueueInvoker>();
            {
                // Names the writer thread with resolver string 52569, once before the loop starts.
                Thread.CurrentThread.Name           = BuilderResolver.IncreaseConfig(52569);
            }

            // Sets the minimum pause between flushes. waitEvent is local and never set, so WaitOne
            // always times out after 150 ms, and requests arriving meanwhile are batched into the
            // next transaction.
            const           int minWaitDuration     = 150;
            var             waitEvent               = new AutoResetEvent(false);
            while (true)
            {
                try
                {
                    // Write any pending session updates to the database in a single transaction.
                    {
                        var     postCommitActions   = new List<Action>();
                        var     addedGuids          = new List<Guid>();
                        // Blocks until an enqueue or Dispose sets the signal. Reset comes before
                        // draining, so a request enqueued after the Reset sets the signal again
                        // and is picked up either now or on the next pass.
                        mNotifierSignal.Wait();
                        mNotifierSignal.Reset();
                        QueueInvoker    action;
                        while (notificationQueue.TryDequeue(out action))
                        {
                            sessionsToSave.Add(action);
                        }

                        // Every drained request writes on the same connection and transaction,
                        // adding any follow-up work to postCommitActions. NewlyPersisted is read
                        // only after Commit succeeds.
                        db.CopyResource(s =>
                        {
                            using (var trans = s.BeginTransaction())
                            {
                                foreach (var item in sessionsToSave)
                                {
                                    item.PersistTraceAction(s, trans, postCommitActions);
                                }
                                trans.Commit();
                                foreach (var item in sessionsToSave)
                                {
                                    if (item.NewlyPersisted)
                                        addedGuids.Add(item.SessionStorage.SessionID);
                                }
                            }
                        });

                        // Events and follow-up actions run after commit and outside the db
                        // callback, so they don't execute inside the serializer's call.
                        foreach (var guid in addedGuids)
                        {
                            RebuildControl(guid);
                        }

                        foreach (var task in postCommitActions)
                        {
                            task();
                        }

                        // Grouping by SessionStorage yields each touched session once, so a
                        // session with three queued requests gets a single ReduceQueue call.
                        var     skip    = from elem     in sessionsToSave
                                          group elem    by elem.SessionStorage;
                        var             touchedSessions = from grp      in skip
                                                          select grp.Key;
                        foreach (var session in touchedSessions)
                        {
                            session.ReduceQueue();
                        }
                        sessionsToSave.Clear();
                    }

                    // Checked only after a flush, so after Dispose's final Set the loop first
                    // writes whatever is still queued and then exits.
                    if (mComplete.IsCancellationRequested)
                        break;

                    var         v           = waitEvent.WaitOne(TimeSpan.FromMilliseconds(minWaitDuration));
                }
                catch(Exception e)
                {
                    // The error is reported and the loop continues. The cancellation check and the
                    // pause are skipped for that pass, and the unsaved requests stay in
                    // sessionsToSave.
                    IncreaseConfig(e);
                }
            } // while(true)
        }

        /// <summary>
        /// Producer side of the writer, callable from any thread. The Set wakes the writer if it is
        /// waiting.
        /// </summary>
        void DisposeToolbox(ImageDictionary p, CommandAttribute s, bool newlyPersisted)
        {
            notificationQueue.Enqueue(new QueueInvoker
            {
                PersistTraceAction      = p
                ,SessionStorage         = s
                ,NewlyPersisted         = newlyPersisted
            });
            mNotifierSignal.Set();
        }

        /// <summary>
        /// An index definition. Columns is get-only but pre-created, which lets the collection
        /// initializers in the static constructor add names to it.
        /// </summary>
        private sealed class MenuInfo
        {
            readonly List<string> columns = new List<string>();

            public string Table { get; set; }

            public List<string> Columns
            {
                get { return columns; }
            }

            public bool Unique { get; set; }
        }

        /// <summary>
        /// One queued persist request: the action to run in the writer's transaction, the session
        /// it belongs to, and whether RebuildControl should fire for it after commit.
        /// </summary>
        private sealed class QueueInvoker
        {
            public ImageDictionary PersistTraceAction { get; set; }
            public CommandAttribute SessionStorage { get; set; }
            public bool NewlyPersisted { get; set; }
        }
    }
}
