/*
 * Stores and loads squads, their sessions, summaries and summary entries in SQLite tables. Each
 * public method builds one nested query or command object, whose Run method takes a
 * SQLiteConnection, and hands that delegate to the WindowSerializer: reads go through its
 * ReplaceRegistry and writes through its ExitOptions. The row-reading loops catch failures one row
 * at a time and pass them to the onError callback, so a bad row is skipped and the rest still
 * load. Squad, summary and entry saves write the new row id back into the passed object on insert.
 * A summary must therefore be saved before its entries, whose SummaryDbId must be non-zero.
 */
namespace IxdaRex
{
  using System;
  using System.Collections.Generic;
  using System.Data.SQLite;
  using System.Linq;
  using Seldevel.Persistence;

  internal sealed class PackageInfo : EditorSet
  {
    /// <summary>
    /// Runs each read or write delegate against its SQLiteConnection; every public method goes
    /// through it.
    /// </summary>
    private WindowSerializer<SQLiteConnection> database;
    /// <summary>
    /// Receives the exceptions raised while parsing rows in every load path, including the nested
    /// queries, which reach it through their owner field. It is invoked without a null check, so it
    /// must be non-null whenever a load runs.
    /// </summary>
    private Action<Exception> onError;

    public PackageInfo(WindowSerializer<SQLiteConnection> database, Action<Exception> onError)
    {
      this.database = database;
      this.onError = onError;
    }

    /// <summary>
    /// Loads all squads in id order, then re-sorts them with CompareByCreated, so the SQL ordering
    /// is replaced.
    /// </summary>
    public ISquad[] ReplaceRegistry()
    {
      List<ISquad> squads;

      squads = database.ReplaceRegistry<List<ISquad>>(
        new Func<SQLiteConnection, List<ISquad>>(
          this.LoadSquads));

      // List.Sort is not stable, so squads whose timestamps compare equal may come back in any
      // relative order.
      squads.Sort(CompareByCreated);

      return squads.ToArray();
    }

    /// <summary>
    /// Deletes a squad together with its sessions, summaries and summary entries.
    /// </summary>
    public void JoinNode(int squadId)
    {
      database.ExitOptions(
        new Action<SQLiteConnection>(
          new DeleteSquadCommand { squadId = squadId }.Run));
    }

    /// <summary>
    /// Inserts the squad when its DbId is 0; otherwise updates the row with that id.
    /// </summary>
    public void ExitOptions(ISquad squad)
    {
      database.ExitOptions(
        new Action<SQLiteConnection>(
          new SaveSquadCommand { squad = squad }.Run));
    }

    /// <summary>
    /// Returns the squad's sessions in row-id order; rows that fail to read are reported and left
    /// out.
    /// </summary>
    public ISquadSession[] OrderXmlFile(int squadId)
    {
      List<ISquadSession> scanDatas = database.ReplaceRegistry(
        new Func<SQLiteConnection, List<ISquadSession>>(
          new LoadSessionsQuery { squadId = squadId, owner = this }.Run));

      return scanDatas.ToArray();
    }

    /// <summary>
    /// Updates the matching session row, or inserts one if none matches; see SaveSessionCommand for
    /// the match key.
    /// </summary>
    public void BuildDomain(ISquadSession session)
    {
      database.ExitOptions(
        new Action<SQLiteConnection>(
          new SaveSessionCommand { session = session }.Run));
    }

    /// <summary>
    /// Returns the squad whose stored guid equals the argument, or DockingPaneContext.addressHandle
    /// when none does.
    /// </summary>
    public ISquad RebuildDatabase(string guid)
    {
      return database.ReplaceRegistry<Squad>(
        new Func<SQLiteConnection, Squad>(
          new FindSquadQuery { guid = guid }.Run));
    }

    /// <summary>
    /// Only sets the squad's stored createtime to 0; unlike the two-argument overload, nothing is
    /// deleted.
    /// </summary>
    public void HideBookmark(int squadId)
    {
      database.ExitOptions(new Action<SQLiteConnection>(
        new ResetSquadTimeCommand { squadId = squadId }.Run));
    }

    /// <summary>
    /// Deletes one session of a squad and clears its SessionID in that squad's summary entries.
    /// </summary>
    public void HideBookmark(string sessionId, int squadId)
    {
      database.ExitOptions(
        new Action<SQLiteConnection>(
          new DeleteSessionCommand { sessionId = sessionId, squadId = squadId }.Run));
    }

    /// <summary>
    /// Inserts or updates a summary row; its entries are not written here.
    /// </summary>
    public void ReplaceSolution(ISquadSummary summary)
    {
      database.ExitOptions(new Action<SQLiteConnection>(
        new SaveSummaryCommand { summary = summary }.Run));
    }

    /// <summary>
    /// Returns the squad's summaries with their entries already attached.
    /// </summary>
    public ISquadSummary[] PrintEmulator(int squadId)
    {
      List<ISquadSummary> scanDatas = database.ReplaceRegistry(
        new Func<SQLiteConnection, List<ISquadSummary>>(
          new LoadSummariesQuery { squadId = squadId, owner = this }.Run));

      return scanDatas.ToArray();
    }

    /// <summary>
    /// Deletes a summary and all its entries.
    /// </summary>
    public void IncreaseQueue(int summaryId)
    {
      database.ExitOptions(new Action<SQLiteConnection>(
        new DeleteSummaryCommand { summaryId = summaryId }.Run));
    }

    /// <summary>
    /// Inserts or updates one summary entry; throws before touching the database if its SummaryDbId
    /// is 0.
    /// </summary>
    public void HideOptions(ISquadSummaryEntry entry)
    {
      database.ExitOptions(new Action<SQLiteConnection>(
        new SaveSummaryEntryCommand { entry = entry }.Run));
    }

    /// <summary>
    /// Deletes every summary entry for the host, across all summaries and squads.
    /// </summary>
    public void ConnectToolbox(int hostId)
    {
      database.ExitOptions(new Action<SQLiteConnection>(
        new DeleteHostEntriesCommand { hostId = hostId }.Run));
    }

    /// <summary>
    /// Deletes only the entries that match all three of summary id, session id and host id.
    /// </summary>
    public void ConnectToolbox(int summaryId, string sessionId, int hostId)
    {
      database.ExitOptions(new Action<SQLiteConnection>(
        new DeleteEntryCommand { summaryId = summaryId, sessionId = sessionId, hostId = hostId }.Run));
    }

    /// <summary>
    /// The reader is advanced outside the try, so only failures while reading a row's columns are
    /// caught; those go to onError and the loop moves on. Failures in ExecuteReader or Read
    /// propagate to the caller.
    /// </summary>
    private List<ISquad> LoadSquads(SQLiteConnection connection)
    {
      List<ISquad> squads = new List<ISquad>();

      using (var command = connection.CreateCommand())
      {
        command.CommandText =
          "SELECT id, guid, desc, createtime FROM squad" +
            " ORDER BY id";

        using (var reader = command.ExecuteReader())
        {
          while (reader.Read())
          {
            try
            {
              Squad cfg = new Squad();

              cfg.DbId = reader.GetInt32(
                reader.GetOrdinal("id"));

              cfg.Guid = reader.GetGuid(
                reader.GetOrdinal("guid"));

              cfg.Description = reader.GetString(
                reader.GetOrdinal("desc"));

              // The stored createtime is an Int64 converted by MenuItemHelper.JoinNode;
              // SaveSquadCommand writes it through MenuItemHelper.ReplaceRegistry.
              cfg.CreatedTimestamp = MenuItemHelper.JoinNode(
                reader.GetInt64(reader.GetOrdinal("createtime")));

              squads.Add(cfg);
            }
            catch (Exception ex)
            {
              onError.Invoke(ex);
            }
          }
        }
      }

      return squads;
    }

    /// <summary>
    /// Comparison used by List.Sort: the sign of TotalSeconds from
    /// PathTable.ReplaceRegistry(second, first) sets the order. The cast to int truncates toward
    /// zero, so a 0.7-second result yields 0 and the two squads count as equal.
    /// </summary>
    private static int CompareByCreated(ISquad first, ISquad second)
    {
      return (int)PathTable.ReplaceRegistry(second.CreatedTimestamp, first.CreatedTimestamp).TotalSeconds;
    }

    /// <summary>
    /// Deletes the child rows before the squad row itself: first sessions, then summary entries,
    /// then summaries, and finally the squad.
    /// </summary>
    private sealed class DeleteSquadCommand
    {
      internal int squadId;

      internal void Run(SQLiteConnection connection)
      {
        SQLiteCommand command = connection.CreateCommand();

        try {
          // The @id parameter is added once and stays on the command while CommandText changes, so
          // all four statements use the same squad id.
          command.Parameters.AddWithValue("@id", squadId);

          command.CommandText = "DELETE FROM squadsession WHERE squadid = @id";
          command.ExecuteNonQuery();

          command.CommandText = "DELETE FROM squadsummaryentry WHERE squadid = @id";
          command.ExecuteNonQuery();

          command.CommandText = "DELETE FROM squadsummary WHERE squadid = @id";
          command.ExecuteNonQuery();

          command.CommandText = "DELETE FROM squad WHERE id = @id";
          command.ExecuteNonQuery();
        } finally {
          // Disposing in finally releases the command even when a DELETE throws; statements that
          // already ran are not undone here.
          if (command != null) { command.Dispose(); }
        }
      }
    }

    private sealed class SaveSquadCommand
    {
      internal ISquad squad;

      internal void Run(SQLiteConnection connection)
      {
        using (var command = connection.CreateCommand())
        {
          command.Parameters.AddWithValue("@guid", squad.Guid.ToString());
          command.Parameters.AddWithValue("@createtime", MenuItemHelper.ReplaceRegistry(squad.CreatedTimestamp));
          command.Parameters.AddWithValue("@desc", squad.Description);

          // A DbId of 0 marks a squad that has not been stored yet.
          if (squad.DbId == 0)
          {
            // The INSERT and SELECT last_insert_rowid() run as one batch, so ExecuteScalar returns
            // the new row id. If the row becomes id 7, squad.DbId is set to 7 and the next save
            // takes the UPDATE branch.
            command.CommandText = string.Format("INSERT INTO squad (guid, createtime, desc) VALUES (@guid, @createtime, @desc);{0}", "SELECT last_insert_rowid()");

            squad.DbId = Convert.ToInt32(command.ExecuteScalar());
          }
          else
          {
            // @id is needed only by the UPDATE, so it is bound only on this branch.
            command.Parameters.AddWithValue("@id", squad.DbId);

            command.CommandText = "UPDATE squad SET guid = @guid, createtime = @createtime, desc = @desc WHERE id = @id";
            command.ExecuteNonQuery();
          }
        }
      }
    }

    private sealed class LoadSessionsQuery
    {
      internal int squadId;
      internal PackageInfo owner;

      internal List<ISquadSession> Run(SQLiteConnection connection)
      {
        List<ISquadSession> sessions = new List<ISquadSession>();

        using (var command = connection.CreateCommand())
        {
          command.CommandText =
            "SELECT * FROM squadsession" +
              " WHERE squadid = @squadid" +
                " ORDER BY id";

          // Columns are read by name through GetOrdinal, so column order does not matter; a
          // missing column throws inside the try and drops that row.
          command.Parameters.AddWithValue("@squadid", squadId);

          using (var reader = command.ExecuteReader())
          {
            while (reader.Read())
            {
              try
              {
                SquadSession session = new SquadSession();

                session.DbId = reader.GetInt32(
                  reader.GetOrdinal("id"));

                session.SessionID = reader.GetString(
                  reader.GetOrdinal("SessionID"));

                session.ConfigID = reader.GetString(
                  reader.GetOrdinal("ConfigID"));

                session.TraceInterval = reader.GetInt32(
                  reader.GetOrdinal("TraceInterval"));

                session.RunningState = reader.GetInt32(
                  reader.GetOrdinal("RunningState"));

                sessions.Add(session);
              }
              catch (Exception ex)
              {
                // The nested class reaches the outer instance's private onError through owner,
                // which the caller must set.
                owner.onError.Invoke(ex);
              }
            }
          }
        }

        return sessions;
      }
    }

    /// <summary>
    /// An upsert done as update-then-insert, keyed on SessionID, squadid and RunningState together.
    /// </summary>
    private sealed class SaveSessionCommand
    {
      internal ISquadSession session;

      internal void Run(SQLiteConnection connection)
      {
        using (var command = connection.CreateCommand())
        {
          // RunningState is part of the WHERE clause and is never updated. If the stored row has
          // state 0 and the save has state 1, the UPDATE matches nothing and a second row is
          // inserted.
          command.CommandText = "UPDATE squadsession" +
            " SET ConfigID = @ConfigID" +
              ",TraceInterval = @TraceInterval" +
                " WHERE SessionID = @SessionID AND squadid = @squadid AND RunningState = @RunningState";

          command.Parameters.AddWithValue("@ConfigID", session.ConfigID);
          command.Parameters.AddWithValue("@TraceInterval", session.TraceInterval);
          command.Parameters.AddWithValue("@SessionID", session.SessionID);
          command.Parameters.AddWithValue("@squadid", session.SquadDbId);
          command.Parameters.AddWithValue("@RunningState", session.RunningState);

          // ExecuteNonQuery returns the number of rows changed; 0 means no row matched, and the
          // INSERT reuses the parameters already bound.
          if (command.ExecuteNonQuery() == 0)
          {
            command.CommandText = "INSERT INTO squadsession (squadid,SessionID,ConfigID,TraceInterval,RunningState) " +
              "VALUES (@squadid,@SessionID,@ConfigID,@TraceInterval,@RunningState)";
            command.ExecuteNonQuery();
          }
        }
      }
    }

    private sealed class FindSquadQuery
    {
      internal string guid;

      internal Squad Run(SQLiteConnection connection)
      {
        // Returned unchanged when no row matches the guid.
        Squad notFound = DockingPaneContext.addressHandle;

        using (var command = connection.CreateCommand())
        {
          command.CommandText =
              "SELECT * FROM squad WHERE guid = @guid";

          command.Parameters.AddWithValue("@guid", guid);

          using (var reader = command.ExecuteReader())
          {
            // Only the first matching row is read; any further rows with the same guid are
            // ignored.
            if (!reader.Read()) {
              return notFound;
            }

            // The Guid comes from parsing the argument, not the row. Text that matched the column
            // but is not a valid GUID makes Guid.Parse throw a FormatException, which is not
            // caught here.
            Squad squad = new Squad {
              Guid = Guid.Parse(guid),
              DbId = reader.GetInt32(reader.GetOrdinal("id")),
              Description = reader.GetString(reader.GetOrdinal("desc")),
              CreatedTimestamp = MenuItemHelper.JoinNode(reader.GetInt64(reader.GetOrdinal("createtime"))),
            };

            return squad;
          }
        }
      }
    }

    private sealed class ResetSquadTimeCommand
    {
      internal int squadId;

      internal void Run(SQLiteConnection connection)
      {
        SQLiteCommand command = connection.CreateCommand();

        try {
          // The raw 0 is what LoadSquads later passes through MenuItemHelper.JoinNode.
          command.CommandText = "UPDATE squad SET createtime = 0 WHERE id = @id";
          command.Parameters.AddWithValue("@id", squadId);

          command.ExecuteNonQuery();
        } finally {
          if (command != null) { command.Dispose(); }
        }
      }
    }

    private sealed class DeleteSessionCommand
    {
      internal string sessionId;
      internal int squadId;

      internal void Run(SQLiteConnection connection)
      {
        SQLiteCommand command = connection.CreateCommand();

        try {
          // The delete is scoped by squad as well as session id, so the same SessionID under
          // another squad is kept.
          command.CommandText = "DELETE FROM squadsession WHERE SessionID = @SessionID AND squadid = @squadid";
          command.Parameters.AddWithValue("@SessionID", sessionId);
          command.Parameters.AddWithValue("@squadid", this.squadId);

          command.ExecuteNonQuery();

          // Entries that refer to the session are kept, but their SessionID is set to an empty
          // string; the parameters bound for the DELETE are reused.
          command.CommandText = "UPDATE squadsummaryentry SET SessionID = '' WHERE SessionID = @SessionID AND squadid = @squadid";

          command.ExecuteNonQuery();
        } finally {
          if (command != null) { command.Dispose(); }
        }
      }
    }

    private sealed class SaveSummaryCommand
    {
      internal ISquadSummary summary;

      internal void Run(SQLiteConnection connection)
      {
        using (var command = connection.CreateCommand())
        {
          command.Parameters.AddWithValue("@guid", summary.Guid.ToString());
          command.Parameters.AddWithValue("@desc", summary.Description);
          command.Parameters.AddWithValue("@squadid", summary.SquadDbId);
          // Stored as the integer 1 or 0; LoadSummariesQuery treats only 1 as true.
          command.Parameters.AddWithValue("@isAllTargets", summary.IsAllTargets ? 1 : 0);

          if (summary.DbId == 0)
          {
            command.CommandText = string.Format("INSERT INTO squadsummary (guid, desc, squadid, isAllTargets) VALUES (@guid, @desc, @squadid, @isAllTargets);{0}", "SELECT last_insert_rowid()");

            summary.DbId = Convert.ToInt32(command.ExecuteScalar());
          }
          else
          {
            command.Parameters.AddWithValue("@id", summary.DbId);

            // The UPDATE does not set squadid, so saving an existing summary never moves it to
            // another squad, even though @squadid is bound.
            command.CommandText = "UPDATE squadsummary SET guid = @guid, desc = @desc, isAllTargets = @isAllTargets WHERE id = @id";
            command.ExecuteNonQuery();
          }
        }
      }
    }

    private sealed class LoadSummariesQuery
    {
      internal int squadId;
      internal PackageInfo owner;

      internal List<ISquadSummary> Run(SQLiteConnection connection)
      {
        List<ISquadSummary> summaries = new List<ISquadSummary>();

        using (var command = connection.CreateCommand())
        {
          command.CommandText =
            "SELECT * FROM squadsummary" +
              " WHERE squadid = @squadid" +
                " ORDER BY id";

          // This parameter stays bound for the second query on squadsummaryentry below.
          command.Parameters.AddWithValue("@squadid", squadId);

          using (var reader = command.ExecuteReader())
          {
            while (reader.Read())
            {
              try
              {
                SquadSummary cfg = new SquadSummary();

                cfg.DbId = reader.GetInt32(
                  reader.GetOrdinal("id"));

                cfg.Guid = Guid.Parse(reader.GetString(
                  reader.GetOrdinal("guid")));

                cfg.SquadDbId = reader.GetInt32(
                  reader.GetOrdinal("squadid"));

                cfg.Description = reader.GetString(
                  reader.GetOrdinal("desc"));

                // Any value other than 1, such as 2, reads as false.
                cfg.IsAllTargets = reader.GetInt32(
                  reader.GetOrdinal("isAllTargets")) == 1 ? true : false;

                summaries.Add(cfg);
              }
              catch (Exception ex)
              {
                owner.onError.Invoke(ex);
              }
            }
          }

          // Entries are read only after the summaries reader has been disposed, reusing the same
          // command and @squadid.
          command.CommandText =
            "SELECT * FROM squadsummaryentry" +
              " WHERE squadid = @squadid" +
                " ORDER BY id";

          using (var reader = command.ExecuteReader())
          {
            while (reader.Read())
            {
              try
              {
                SquadSummaryEntry entry = new SquadSummaryEntry();

                entry.DbId = reader.GetInt32(
                  reader.GetOrdinal("id"));

                entry.SummaryDbId = reader.GetInt32(
                  reader.GetOrdinal("summaryid"));

                entry.SquadDbId = reader.GetInt32(
                  reader.GetOrdinal("squadid"));

                entry.SessionID = reader.GetString(
                  reader.GetOrdinal("SessionID"));

                entry.HostID = reader.GetInt32(
                  reader.GetOrdinal("HostID"));

                // First throws InvalidOperationException when no loaded summary has this id, for
                // example when that summary's row failed to parse. The catch reports it and the
                // entry is dropped.
                var summary = summaries.First(x => x.DbId == entry.SummaryDbId);

                // Entries are attached in row-id order to each summary's Entries list.
                summary.Entries.Add(entry);
              }
              catch (Exception ex)
              {
                owner.onError.Invoke(ex);
              }
            }
          }
        }

        return summaries;
      }
    }

    private sealed class DeleteSummaryCommand
    {
      internal int summaryId;

      internal void Run(SQLiteConnection connection)
      {
        SQLiteCommand command = connection.CreateCommand();

        try {
          command.CommandText = "DELETE FROM squadsummaryentry WHERE summaryid = @id";

          command.Parameters.AddWithValue("@id", summaryId);

          command.ExecuteNonQuery();

          command.CommandText = "DELETE FROM squadsummary WHERE id = @id";
          command.ExecuteNonQuery();
        } finally {
          if (command != null) { command.Dispose(); }
        }
      }
    }

    private sealed class SaveSummaryEntryCommand
    {
      internal ISquadSummaryEntry entry;

      internal void Run(SQLiteConnection connection)
      {
        using (SQLiteCommand command = connection.CreateCommand())
        {
          command.Parameters.AddWithValue("@summaryid", entry.SummaryDbId);
          command.Parameters.AddWithValue("@squadid", entry.SquadDbId);
          command.Parameters.AddWithValue("@SessionID", entry.SessionID);
          command.Parameters.AddWithValue("@HostID", entry.HostID);

          // A zero SummaryDbId means the parent summary has not been saved; save it first and copy
          // its assigned DbId into the entry.
          if (entry.SummaryDbId == 0)
          {
            throw new System.Exception("SummaryDbId was set to 0.");
          }

          if (entry.DbId == 0)
          {
            // As in the other inserts, the new row id comes back from ExecuteScalar and is stored
            // in entry.DbId.
            command.CommandText = string.Format("INSERT INTO squadsummaryentry (summaryid, squadid, SessionID, HostID) VALUES (@summaryid, @squadid, @SessionID, @HostID);{0}", "SELECT last_insert_rowid()");

            entry.DbId = Convert.ToInt32(command.ExecuteScalar());
          }
          else
          {
            command.Parameters.AddWithValue("@id", entry.DbId);

            // All four columns are overwritten, so an update can move the entry to another summary
            // or host.
            command.CommandText = "UPDATE squadsummaryentry SET summaryid = @summaryid, squadid = @squadid, SessionID = @SessionID, HostID = @HostID WHERE id = @id";
            command.ExecuteNonQuery();
          }
        }
      }
    }

    private sealed class DeleteHostEntriesCommand
    {
      internal int hostId;

      internal void Run(SQLiteConnection connection)
      {
        SQLiteCommand command = connection.CreateCommand();

        try {
          // Filters on HostID alone, so entries of every summary and squad for that host are
          // removed.
          command.CommandText = "DELETE FROM squadsummaryentry WHERE HostID = @id";

          command.Parameters.AddWithValue("@id", hostId);

          command.ExecuteNonQuery();
        } finally {
          if (command != null) { command.Dispose(); }
        }
      }
    }

    private sealed class DeleteEntryCommand
    {
      internal int summaryId;
      internal string sessionId;
      internal int hostId;

      internal void Run(SQLiteConnection connection)
      {
        SQLiteCommand command = connection.CreateCommand();

        try {
          // squadid is not part of the filter, so a match in any squad is removed.
          command.CommandText = "DELETE FROM squadsummaryentry WHERE summaryid = @summaryid AND SessionID = @SessionID AND HostID = @HostID";
          command.Parameters.AddWithValue("@summaryid", summaryId);
          command.Parameters.AddWithValue("@SessionID", this.sessionId);
          command.Parameters.AddWithValue("@HostID", this.hostId);

          command.ExecuteNonQuery();
        } finally {
          if (command != null) { command.Dispose(); }
        }
      }
    }
  }
}
