using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.Linq;
using Seldevel.Persistence;

namespace IxdaRex
{
    /// <summary>
    /// Storage for groups, their sessions, summaries and summary entries. Every database call runs
    /// through the injected FunctionSerializer, and each operation is wrapped in a small action
    /// object whose Run method receives the connection.
    /// </summary>
    sealed class RegistryDesigner : PackageStream
    {
        private readonly FunctionSerializer<SQLiteConnection> database;
        private readonly Action<Exception> errorHandler;

        /// <summary>
        /// errorHandler receives exceptions from rows that fail to read, so one bad row is skipped
        /// instead of aborting the whole load.
        /// </summary>
        public RegistryDesigner(FunctionSerializer<SQLiteConnection> database, Action<Exception> errorHandler)
        {
            this.database = database;
            this.errorHandler = errorHandler;
        }

        public ISquad[] IncreaseConfig()
        {
            List<ISquad> squads = new List<ISquad>();
            // The list is replaced by the one ReadSquads builds, so the empty list created just
            // above is never returned.
            squads = database.IncreaseConfig<List<ISquad>>(ReadSquads);

            // Sorting with CompareByCreatedTimestamp puts the newest group first.
            squads.Sort(CompareByCreatedTimestamp);
            return squads.ToArray();
        }

        public void RebuildControl(int squadId)
        {
            DeleteSquadAction action = new DeleteSquadAction();
            action.squadId = squadId;
            database.CopyResource(action.Run);
        }

        public void CopyResource(ISquad squad)
        {
            SaveSquadAction action = new SaveSquadAction();
            action.squad = squad;
            database.CopyResource(action.Run);
        }

        /// <summary>
        /// Returns every session stored for the group. Sessions whose rows fail to read go to
        /// errorHandler and are left out.
        /// </summary>
        public ISquadSession[] EnableFunction(int squadId)
        {
            LoadSessionsAction action = new LoadSessionsAction();
            action.squadId = squadId;
            action.owner = this;

            List<ISquadSession> sessions = database.IncreaseConfig<List<ISquadSession>>(action.Run);
            return sessions.ToArray();
        }

        public void CheckPlugin(ISquadSession session)
        {
            SaveSessionAction action = new SaveSessionAction();
            action.session = session;
            database.CopyResource(action.Run);
        }

        /// <summary>
        /// When no row matches the guid, the value from PageAttribute.managerMap is returned
        /// instead of a loaded group.
        /// </summary>
        public ISquad PublishReference(string guid)
        {
            FindSquadAction action = new FindSquadAction();
            action.guid = guid;
            return database.IncreaseConfig<Squad>(action.Run);
        }

        public void DeployCommand(int squadId)
        {
            DeleteBySquadIdAction action = new DeleteBySquadIdAction();
            action.squadId = squadId;
            database.CopyResource(action.Run);
        }

        public void DeployCommand(string sessionId, int squadId)
        {
            DeleteSessionAction action = new DeleteSessionAction();
            action.sessionId = sessionId;
            action.squadId = squadId;
            database.CopyResource(action.Run);
        }

        public void CloseTextFile(ISquadSummary summary)
        {
            SaveSummaryAction action = new SaveSummaryAction();
            action.summary = summary;
            database.CopyResource(action.Run);
        }

        /// <summary>
        /// Each summary comes back with its entries attached. Entries are matched to summaries by
        /// summary id.
        /// </summary>
        public ISquadSummary[] BatchBuildMenuItem(int squadId)
        {
            LoadSummariesAction action = new LoadSummariesAction();
            action.squadId = squadId;
            action.owner = this;

            List<ISquadSummary> summaries = database.IncreaseConfig<List<ISquadSummary>>(action.Run);
            return summaries.ToArray();
        }

        public void LoadToolbox(int summaryId)
        {
            DeleteSummaryAction action = new DeleteSummaryAction();
            action.summaryId = summaryId;
            database.CopyResource(action.Run);
        }

        public void ExtractBitmap(ISquadSummaryEntry entry)
        {
            SaveSummaryEntryAction action = new SaveSummaryEntryAction();
            action.entry = entry;
            database.CopyResource(action.Run);
        }

        public void DisposeToolbox(int squadId)
        {
            DeleteEntriesBySquadIdAction action = new DeleteEntriesBySquadIdAction();
            action.squadId = squadId;
            database.CopyResource(action.Run);
        }

        public void DisposeToolbox(int summaryId, string sessionId, int hostId)
        {
            DeleteSummaryEntryAction action = new DeleteSummaryEntryAction();
            action.summaryId = summaryId;
            action.sessionId = sessionId;
            action.hostId = hostId;
            database.CopyResource(action.Run);
        }

        /// <summary>
        /// A row that throws while being read goes to errorHandler and is dropped. Rows read before
        /// or after it are still returned.
        /// </summary>
        List<ISquad> ReadSquads(SQLiteConnection connection)
        {
            var squads = new List<ISquad>();
            using (var command = connection.CreateCommand())
            {
                command.CommandText = BuilderResolver.IncreaseConfig(45920);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        try
                        {
                            var squad = new Squad();
                            squad.DbId = reader.GetInt32(reader.GetOrdinal(BuilderResolver.IncreaseConfig(11993)));
                            squad.Guid = reader.GetGuid(reader.GetOrdinal(BuilderResolver.IncreaseConfig(46108)));
                            squad.Description = reader.GetString(reader.GetOrdinal(BuilderResolver.IncreaseConfig(5580)));
                            squad.CreatedTimestamp = ConnectionConverter.RebuildControl(reader.GetInt64(reader.GetOrdinal(BuilderResolver.IncreaseConfig(46117))));
                            squads.Add(squad);
                        }
                        catch (Exception ex) { errorHandler(ex); }
                    }
                }
            }
            return squads;
        }

        /// <summary>
        /// Subtracting first from second gives newest-first order. The seconds are truncated to
        /// int, so timestamps less than one second apart compare as equal, and differences beyond
        /// int range overflow.
        /// </summary>
        static int CompareByCreatedTimestamp(ISquad first, ISquad second)
        {
            return (int)RegistryService.IncreaseConfig(second.CreatedTimestamp, first.CreatedTimestamp).TotalSeconds;
        }

        sealed class DeleteSquadAction
        {
            internal int squadId;

            /// <summary>
            /// Four statements run one after another on one command with a single id parameter. If
            /// one fails, the ones after it do not run, and nothing here undoes the earlier ones.
            /// </summary>
            internal void Run(SQLiteConnection connection)
            {
                using (var command = connection.CreateCommand())
                {
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), squadId);

                    command.CommandText = BuilderResolver.IncreaseConfig(46150);
                    command.ExecuteNonQuery();
                    command.CommandText = BuilderResolver.IncreaseConfig(46217);
                    command.ExecuteNonQuery();

                    command.CommandText = BuilderResolver.IncreaseConfig(46308);
                    command.ExecuteNonQuery();

                    command.CommandText = BuilderResolver.IncreaseConfig(46401);
                    command.ExecuteNonQuery();
                }
            }
        }

        sealed class SaveSquadAction
        {
            internal ISquad squad;

            internal void Run(SQLiteConnection connection)
            {
                using (var command = connection.CreateCommand())
                {
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(46504), squad.Guid.ToString());
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(46515), ConnectionConverter.IncreaseConfig(squad.CreatedTimestamp));
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(41824), squad.Description);

                    // A DbId of 0 means the group is not stored yet. It is inserted, and the
                    // scalar the command returns is written back as the new DbId so that later
                    // saves update instead of inserting again.
                    if (squad.DbId == 0)
                    {
                        command.CommandText = string.Format(BuilderResolver.IncreaseConfig(46550), BuilderResolver.IncreaseConfig(26571));
                        squad.DbId = Convert.ToInt32(command.ExecuteScalar());
                    }
                    else
                    {
                        // The id parameter is added only for the update. The insert path does not
                        // bind it.
                        command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), squad.DbId);
                        command.CommandText = BuilderResolver.IncreaseConfig(46950);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        sealed class LoadSessionsAction
        {
            internal int squadId;
            internal RegistryDesigner owner;

            /// <summary>
            /// The owner reference gives this nested action access to the outer instance's
            /// errorHandler.
            /// </summary>
            internal List<ISquadSession> Run(SQLiteConnection connection)
            {
                var sessions = new List<ISquadSession>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = BuilderResolver.IncreaseConfig(47340);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(47654), squadId);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                var session = new SquadSession();
                                session.DbId = reader.GetInt32(reader.GetOrdinal(BuilderResolver.IncreaseConfig(11993)));
                                session.SessionID = reader.GetString(reader.GetOrdinal(BuilderResolver.IncreaseConfig(37982)));
                                session.ConfigID = reader.GetString(reader.GetOrdinal(BuilderResolver.IncreaseConfig(47671)));
                                session.TraceInterval = reader.GetInt32(reader.GetOrdinal(BuilderResolver.IncreaseConfig(47688)));
                                session.RunningState = reader.GetInt32(reader.GetOrdinal(BuilderResolver.IncreaseConfig(47715)));
                                sessions.Add(session);
                            }
                            catch (Exception ex) { owner.errorHandler(ex); }
                        }
                    }
                }
                return sessions;
            }
        }

        sealed class SaveSessionAction
        {
            internal ISquadSession session;

            internal void Run(SQLiteConnection connection)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = BuilderResolver.IncreaseConfig(47740);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(48172), session.ConfigID);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(48191), session.TraceInterval);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35450), session.SessionID);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(47654), session.SquadDbId);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(48220), session.RunningState);

                    // An update runs first. Only when it changes no rows does the insert run,
                    // reusing the same bound parameters, so one call either updates or creates the
                    // session.
                    int updated = command.ExecuteNonQuery();
                    if (updated == 0)
                    {
                        command.CommandText = BuilderResolver.IncreaseConfig(48247);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        sealed class FindSquadAction
        {
            internal string guid;

            internal Squad Run(SQLiteConnection connection)
            {
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = BuilderResolver.IncreaseConfig(48651);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(46504), guid);
                    using (var reader = command.ExecuteReader())
                    {
                        // The reader is read at most once, so if several rows match, only the
                        // first is used.
                        if (!reader.Read())
                            return PageAttribute.managerMap;

                        // Guid comes from the guid argument rather than from the row, so a guid
                        // string that Guid.Parse rejects throws here even though a row was found.
                        var squad = new Squad
                        {
                            Guid = Guid.Parse(guid),
                            DbId = reader.GetInt32(reader.GetOrdinal(BuilderResolver.IncreaseConfig(11993))),
                            Description = reader.GetString(reader.GetOrdinal(BuilderResolver.IncreaseConfig(5580))),
                            CreatedTimestamp = ConnectionConverter.RebuildControl(reader.GetInt64(reader.GetOrdinal(BuilderResolver.IncreaseConfig(46117))))
                        };
                        return squad;
                    }
                }
            }
        }

        sealed class DeleteBySquadIdAction
        {
            internal int squadId;

            internal void Run(SQLiteConnection connection)
            {
                var command = connection.CreateCommand();
                try
                {
                    command.CommandText = BuilderResolver.IncreaseConfig(48795);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), squadId);
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command?.Dispose();
                }
            }
        }

        sealed class DeleteSessionAction
        {
            internal string sessionId;
            internal int squadId;

            internal void Run(SQLiteConnection connection)
            {
                var command = connection.CreateCommand();
                try
                {
                    command.CommandText = BuilderResolver.IncreaseConfig(48876);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35450), sessionId);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(47654), squadId);

                    // The same parameters stay bound when the second statement runs on this
                    // command.
                    command.ExecuteNonQuery();

                    command.CommandText = BuilderResolver.IncreaseConfig(49032);
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command?.Dispose();
                }
            }
        }

        sealed class SaveSummaryAction
        {
            internal ISquadSummary summary;

            internal void Run(SQLiteConnection connection)
            {
                using (var command = connection.CreateCommand())
                {
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(46504), summary.Guid.ToString());
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(41824), summary.Description);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(47654), summary.SquadDbId);
                    // The flag is stored as 1 or 0. Loading treats only 1 as true.
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(49200), summary.IsAllTargets ? 1 : 0);

                    // Same insert-or-update rule as for groups: a DbId of 0 inserts and takes the
                    // returned id, and any other value updates that row.
                    if (summary.DbId == 0)
                    {
                        command.CommandText = string.Format(BuilderResolver.IncreaseConfig(49227), BuilderResolver.IncreaseConfig(26571));
                        summary.DbId = Convert.ToInt32(command.ExecuteScalar());
                    }
                    else
                    {
                        command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), summary.DbId);
                        command.CommandText = BuilderResolver.IncreaseConfig(49665);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        sealed class LoadSummariesAction
        {
            internal int squadId;
            internal RegistryDesigner owner;

            internal List<ISquadSummary> Run(SQLiteConnection connection)
            {
                List<ISquadSummary> summaries = new List<ISquadSummary>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = BuilderResolver.IncreaseConfig(50095);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(47654), squadId);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            try
                            {
                                var sum = new SquadSummary();
                                sum.DbId = reader.GetInt32(reader.GetOrdinal(BuilderResolver.IncreaseConfig(11993)));
                                sum.Guid = Guid.Parse(reader.GetString(reader.GetOrdinal(BuilderResolver.IncreaseConfig(46108))));
                                sum.SquadDbId = reader.GetInt32(reader.GetOrdinal(BuilderResolver.IncreaseConfig(50395)));
                                sum.Description = reader.GetString(reader.GetOrdinal(BuilderResolver.IncreaseConfig(5580)));
                                sum.IsAllTargets = reader.GetInt32(reader.GetOrdinal(BuilderResolver.IncreaseConfig(50410))) == 1;
                                summaries.Add(sum);
                            }
                            catch (Exception ex) { owner.errorHandler(ex); }
                        }
                    }
                    // The entry query reuses the command and its group parameter after the summary
                    // reader is disposed. It must run second, because entries are attached to
                    // summaries that are already loaded.
                    command.CommandText = BuilderResolver.IncreaseConfig(50435);
                    using (var entryReader = command.ExecuteReader())
                    {
                        while (entryReader.Read())
                        {
                            try
                            {
                                SummaryMatcher matcher = new SummaryMatcher();
                                matcher.entry = new SquadSummaryEntry();
                                matcher.entry.DbId = entryReader.GetInt32(entryReader.GetOrdinal(BuilderResolver.IncreaseConfig(11993)));
                                matcher.entry.SummaryDbId = entryReader.GetInt32(entryReader.GetOrdinal(BuilderResolver.IncreaseConfig(50633)));
                                matcher.entry.SquadDbId = entryReader.GetInt32(entryReader.GetOrdinal(BuilderResolver.IncreaseConfig(50395)));
                                matcher.entry.SessionID = entryReader.GetString(entryReader.GetOrdinal(BuilderResolver.IncreaseConfig(37982)));
                                matcher.entry.HostID = entryReader.GetInt32(entryReader.GetOrdinal(BuilderResolver.IncreaseConfig(38001)));

                                // First throws when no loaded summary has this entry's summary id,
                                // for example when that summary's row failed to read. The entry
                                // then goes to errorHandler and is dropped.
                                var sum = summaries.First(matcher.Matches);
                                sum.Entries.Add(matcher.entry);
                            }
                            catch (Exception ex) { owner.errorHandler(ex); }
                        }
                    }
                }
                return summaries;
            }

            /// <summary>
            /// Holds one entry so that First can match on its summary id through an instance
            /// method.
            /// </summary>
            private sealed class SummaryMatcher
            {
                public SummaryMatcher() { }

                internal SquadSummaryEntry entry;
                internal bool Matches(ISquadSummary summary)
                {
                    return summary.DbId == entry.SummaryDbId;
                }
            }
        }

        sealed class DeleteSummaryAction
        {
            internal int summaryId;

            internal void Run(SQLiteConnection connection)
            {
                var command = connection.CreateCommand();
                try
                {
                    command.CommandText = BuilderResolver.IncreaseConfig(50652);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), summaryId);

                    command.ExecuteNonQuery();

                    command.CommandText = BuilderResolver.IncreaseConfig(50735);
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command?.Dispose();
                }
            }
        }

        sealed class SaveSummaryEntryAction
        {
            internal ISquadSummaryEntry entry;

            internal void Run(SQLiteConnection connection)
            {
                using (var command = connection.CreateCommand())
                {
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(50842), entry.SummaryDbId);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(47654), entry.SquadDbId);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35450), entry.SessionID);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35471), entry.HostID);

                    // An entry must belong to a saved summary. A summary id of 0 is rejected
                    // before anything is written.
                    if (entry.SummaryDbId == 0)
                        throw new Exception(BuilderResolver.IncreaseConfig(50863));

                    // A DbId of 0 inserts the entry and stores the returned id. Any other value
                    // updates the existing row.
                    if (entry.DbId == 0)
                    {
                        command.CommandText = string.Format(BuilderResolver.IncreaseConfig(51041), BuilderResolver.IncreaseConfig(26571));
                        entry.DbId = Convert.ToInt32(command.ExecuteScalar());
                    }
                    else
                    {
                        command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), entry.DbId);
                        command.CommandText = BuilderResolver.IncreaseConfig(51477);
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        sealed class DeleteEntriesBySquadIdAction
        {
            internal int squadId;

            internal void Run(SQLiteConnection connection)
            {
                var command = connection.CreateCommand();
                try
                {
                    command.CommandText = BuilderResolver.IncreaseConfig(51901);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), squadId);
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command?.Dispose();
                }
            }
        }

        sealed class DeleteSummaryEntryAction
        {
            internal int summaryId;
            internal string sessionId;
            internal int hostId;

            internal void Run(SQLiteConnection connection)
            {
                var command = connection.CreateCommand();
                try
                {
                    command.CommandText = BuilderResolver.IncreaseConfig(51994);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(50842), summaryId);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35450), sessionId);
                    command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35471), hostId);
                    command.ExecuteNonQuery();
                }
                finally
                {
                    command?.Dispose();
                }
            }
        }
    }
}
