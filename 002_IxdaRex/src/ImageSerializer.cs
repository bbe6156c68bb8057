/*
 * Stores and reloads a monitoring session in SQLite: the Session row, its hosts, its routes with
 * per-hop host links, timestamped samples that carry per-hop latency blobs, and user notes. Most
 * public methods hand a lambda to the database helper (its IncreaseConfig, CopyResource or
 * RebuildControl members), which supplies an open SQLiteConnection; DisablePlugin instead goes
 * through the transactionRunner delegate. DbID ties everything together: 0 means the session has
 * no row yet, and most writes either insert that row first or refuse to run. A named system
 * semaphore per session guid, held in ahj, keeps a second window or process from opening the same
 * session. Samples are loaded lazily by time range, and routes are loaded on demand by id, then
 * added to the caller's ConnectionList. Missing routes found while loading trigger a background
 * cleanup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Seldevel;
using Seldevel.Model;
using Seldevel.Persistence;
using Seldevel.Controller;

namespace IxdaRex
{
	public sealed partial class CommandAttribute : SolutionList
	{
		/// <summary>
		/// When this is null, persistence is off (see IsPersistenceEnabled), and most public
		/// methods return early or return empty results.
		/// </summary>
		private readonly FunctionSerializer<SQLiteConnection> database;
		/// <summary>
		/// DisablePlugin invokes this with a connection, a transaction, a post-persist action list,
		/// this instance and whether a session row was just inserted.
		/// </summary>
		private readonly NodeProvider transactionRunner;
		/// <summary>
		/// Receives each exception collected by the background cleanup in IncreaseClient(int[],
		/// int[]).
		/// </summary>
		private readonly Action<Exception> errorHandler;
		/// <summary>
		/// ViewMenuItem passes the current DbID to its DisposeToolbox before resetting DbID.
		/// </summary>
		private readonly ImageInfo sessionOptions;
		/// <summary>
		/// Used as a concurrent set of ids that background cleanup tasks are currently deleting
		/// (values are always null), so two overlapping tasks do not delete the same id at the same
		/// time.
		/// </summary>
		private readonly ConcurrentDictionary<int, object> hostsBeingDeleted = new ConcurrentDictionary<int, object>();
		/// <summary>
		/// Most recently inserted sample; a synthetic start marker is nudged past its time so the
		/// two never share or invert timestamps.
		/// </summary>
		private ActivityTree lastInsertedSession;

		/// <summary>
		/// Semaphore claimed for the open session; null whenever no claim is held.
		/// </summary>
		public Semaphore ahj;

		/// <summary>
		/// A nonzero d marks the session as already persisted. Passing a null b turns persistence
		/// off for the whole instance.
		/// </summary>
		public CommandAttribute(ImageInfo a, FunctionSerializer<SQLiteConnection> b, NodeProvider c, int d, Action<Exception> e)
		{
			DbID = d;
			sessionOptions = a;
			database = b;
			errorHandler = e;
			transactionRunner = c;
		}

		/// <summary>
		/// Raised by the parameterless ReduceQueue.
		/// </summary>
		public event Action OneTimeActionComplete;

		/// <summary>
		/// Does nothing when there are no subscribers.
		/// </summary>
		public void ReduceQueue()
		{
			if (OneTimeActionComplete == null)
			{
				return;
			}

			OneTimeActionComplete();
		}

		public int DbID { get; private set; }

		public Guid SessionID { get; set; }

		public SessionPersistenceMode PersistenceMode { get; private set; }

		public int AdHocLoadCycles { get; private set; }

		/// <summary>
		/// True once the session row exists, that is, once DbID is positive; many writers check
		/// this before touching the database.
		/// </summary>
		public bool RebuildControl => DbID > 0;

		public string OriginalTarget { get; set; }

		public DynamicDnsMode DynamicDnsMode { get; set; }

		private bool IsPersistenceEnabled
		{
			get
			{
				if (database != null)
					return true;

				return false;
			}
		}

		/// <summary>
		/// When true, inserting the session row also writes every in-memory entity through
		/// LoadToolbox. CheckPlugin sets it and LoadToolbox clears it.
		/// </summary>
		public bool NoEntitiesInserted { get; set; }

		/// <summary>
		/// Returns false only while the list's loaded range still holds its empty sentinels:
		/// get_IncreaseConfig() at DateTime.MaxValue and NewestSampleLoadedTo at DateTime.MinValue.
		/// Any loaded sample moves at least one of them.
		/// </summary>
		private bool ToggleEmulator(ConnectionList a)
		{
			if ((a.get_IncreaseConfig() == DateTime.MaxValue) && (a.NewestSampleLoadedTo == DateTime.MinValue))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Drops the session claim so another window or process can open the same session.
		/// </summary>
		public void EnableFunction()
		{
			BuildDomain();
			ahj = null;
		}

		public void BuildDomain()
		{
			if (ahj != null)
			{
				ahj.Release();
				ahj = null;
			}
		}

		/// <summary>
		/// Opens the session on a connection from the database helper and, by default, claims it.
		/// </summary>
		public bool ReduceQueue(Guid a, bool b = true)
		{
			return database.IncreaseConfig((SQLiteConnection c) => ReduceQueue(a, c, b));
		}

		/// <summary>
		/// When c is true, releases any earlier claim, then opens or creates the count-1 semaphore
		/// named "Session:" plus the guid. Because the semaphore is named, it is shared across
		/// processes on the machine. The claim is kept even when no Session row matches, in which
		/// case the method returns false and DbID keeps its previous value.
		/// </summary>
		public bool ReduceQueue(Guid a, SQLiteConnection b, bool c = true)
		{
			if (c)
			{
				if (ahj != null)
				{
					ahj.Release();
					ahj = null;
				}

				if (!Semaphore.TryOpenExisting(String.Concat("Session:", a.ToString()), out ahj))
				{
					ahj = new Semaphore(initialCount: 1, maximumCount: 1, name: String.Concat("Session:", a.ToString()));
				}

				// Waits only 50 ms. A held semaphore means another owner has the session, so ahj
				// is cleared before throwing, and a later BuildDomain does not release a slot this
				// instance never got.
				if (!ahj.WaitOne(50))
				{
					ahj = null;
					throw new SessionAlreadyInUseException("Session is already in use in another window or processs.");
				}
			}

			// Set even when no row is found, so a later session insert uses this guid.
			SessionID = a;

			bool result = false;
			using (SQLiteCommand sQLiteCommand = b.CreateCommand())
			{
				sQLiteCommand.CommandText = "SELECT Id, PersistenceMode, Target, DynamicDnsMode FROM Session WHERE SessionUID=:SessionUid";
				sQLiteCommand.Parameters.AddWithValue(":SessionUid", SessionID.ToString());
				using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
				{
					if (sQLiteDataReader.Read())
					{
						DbID = sQLiteDataReader.GetInt32(0);
						// A NULL PersistenceMode column comes back as a non-long value, and the ??
						// turns it into 0.
						PersistenceMode = (SessionPersistenceMode)(int)(sQLiteDataReader.GetValue(1) as long? ?? 0);
						OriginalTarget = sQLiteDataReader.GetString(2);
						DynamicDnsMode = (DynamicDnsMode)sQLiteDataReader.GetInt32(3);
						// True only when a row was found and its Id is positive.
						result = DbID > 0;
					}
				}
			}

			return result;
		}

		public void CheckPlugin()
		{
			NoEntitiesInserted = true;
		}

		/// <summary>
		/// Inserts the Session row when the session has none yet, inside one transaction, and
		/// returns true when it did. It returns false if DbID is already nonzero or there is no
		/// database. Steps: insert the row and read its id through last_insert_rowid, write
		/// persistence and DNS modes, insert the target host if it has no DbId and link it from
		/// Session, optionally write all entities, then commit.
		/// </summary>
		private bool ToggleEmulator(ConnectionList a, Hosts b)
		{
			if (DbID != 0 || !IsPersistenceEnabled)
			{
				return false;
			}

			database.CopyResource((SQLiteConnection c) => {
				using (SQLiteCommand sQLiteCommand = c.CreateCommand())
				{
					using (SQLiteTransaction transaction = c.BeginTransaction())
					{
						sQLiteCommand.Transaction = transaction;
						sQLiteCommand.CommandText = String.Format("INSERT INTO Session (SessionUID,PersistenceMode,Target,DynamicDnsMode) VALUES (:SessionUID,:PersistenceMode,:Target,:DynamicDnsMode); {0}", "SELECT last_insert_rowid()");
						// ExecuteScalar returns the result of the trailing SELECT
						// last_insert_rowid(), which is the new Session Id.
						DbID = Convert.ToInt32(sQLiteCommand.ExecuteScalar());
						// The command object is reused for every statement, so earlier parameters
						// are cleared before new ones are added.
						sQLiteCommand.Parameters.Clear();

						sQLiteCommand.CommandText = "UPDATE Session SET PersistenceMode=:PersistenceMode WHERE Id=:Id";
						sQLiteCommand.Parameters.AddWithValue(":PersistenceMode", (int)PersistenceMode);
						sQLiteCommand.Parameters.AddWithValue(":Id", DbID);
						sQLiteCommand.ExecuteNonQuery();

						sQLiteCommand.CommandText = "UPDATE Session SET DynamicDnsMode=:DynamicDnsMode WHERE Id=:Id";
						SQLiteParameter sQLiteParameter = sQLiteCommand.Parameters.AddWithValue(":DynamicDnsMode", (int)DynamicDnsMode);
						SQLiteParameter sQLiteParameter2 = sQLiteCommand.Parameters.AddWithValue(":Id", DbID);
						sQLiteCommand.ExecuteNonQuery();

						// The target host is inserted only when it has no database id yet;
						// otherwise the existing row is used.
						if (b.TargetHost.DbId == 0)
						{
							sQLiteCommand.CommandText = String.Format("INSERT INTO Host (SessionID,IP,HostName,Alias,HostID) VALUES (:SessionID,:IP,:HostName,:Alias,:HostID); {0}", "SELECT last_insert_rowid()");
							SQLiteParameter sQLiteParameter3 = sQLiteCommand.Parameters.AddWithValue(":SessionID", DbID);
							SQLiteParameter sQLiteParameter4 = sQLiteCommand.Parameters.AddWithValue(":IP", b.TargetHost.IPAddress.ToString());
							SQLiteParameter sQLiteParameter5 = sQLiteCommand.Parameters.AddWithValue(":HostName", b.TargetHost.HostName);
							SQLiteParameter sQLiteParameter6 = sQLiteCommand.Parameters.AddWithValue(":Alias", b.TargetHost.AliasName);
							SQLiteParameter sQLiteParameter7 = sQLiteCommand.Parameters.AddWithValue(":HostID", b.TargetHost.HostID);
							int dbId = Convert.ToInt32(sQLiteCommand.ExecuteScalar());
							b.TargetHost.DbId = dbId;
							sQLiteCommand.Parameters.Clear();

							sQLiteCommand.CommandText = "UPDATE Session SET TargetHost=:TargetHost,Target=:Target WHERE Id=:Id";
							sQLiteCommand.Parameters.AddWithValue(":TargetHost", dbId);
							sQLiteCommand.Parameters.AddWithValue(":Target", OriginalTarget);
							SQLiteParameter sQLiteParameter8 = sQLiteCommand.Parameters.AddWithValue(":SessionUid", SessionID.ToString());
							SQLiteParameter sQLiteParameter9 = sQLiteCommand.Parameters.AddWithValue(":Id", DbID);
							sQLiteCommand.ExecuteNonQuery();

							b.TargetHost.DbId = dbId;
						}

						// DbID is already nonzero at this point, so the session-insert step inside
						// LoadToolbox returns false at once instead of recursing.
						if (NoEntitiesInserted)
						{
							LoadToolbox(a, b, null);
						}

						transaction.Commit();
					}
				}
			});
			return true;
		}

		/// <summary>
		/// Requires a target host; PublishReference calls this last, after the host rows have had a
		/// chance to set one.
		/// </summary>
		private void ToggleEmulator(Hosts a)
		{
			if (a.TargetHost == null)
			{
				throw new ArgumentOutOfRangeException("Target Host must be defined and have a valid IP Address");
			}
		}

		/// <summary>
		/// Loads the persisted session into memory and outputs its first (c) and last (d) sample
		/// times. The locals are seeded with UtcNow because the lambda cannot assign out parameters
		/// directly.
		/// </summary>
		public void PublishReference(ConnectionList a, Hosts b, out DateTime c, out DateTime d)
		{
			DateTime c2 = DateTime.UtcNow;
			DateTime d2 = DateTime.UtcNow;
			database.RebuildControl(delegate (SQLiteConnection e)
			{
				PublishReference(a, b, out c2, out d2, e);
			});
			c = c2;
			d = d2;
		}

		/// <summary>
		/// Order: date range, hosts (which also set the target host), notes, then the target-host
		/// check.
		/// </summary>
		public void PublishReference(ConnectionList a, Hosts b, out DateTime c, out DateTime d, SQLiteConnection e)
		{
			ToggleEmulator(out c, out d, e);
			ToggleEmulator(a, b, e);
			ToggleEmulator(a, e);
			ToggleEmulator(b);
		}

		/// <summary>
		/// Earliest sample time of the session.
		/// </summary>
		private void ToggleEmulator(out DateTime a, SQLiteConnection b)
		{
			string eventsBetweenDateRangeFilter = "SELECT MIN(DateTimeOffset) FROM TraceRoute WHERE Id IN (SELECT RouteId From SessionRoute WHERE SessionId=:SessionId)";
			ToggleEmulator(out a, b, eventsBetweenDateRangeFilter);
		}

		/// <summary>
		/// Latest sample time of the session.
		/// </summary>
		private void IncreaseClient(out DateTime a, SQLiteConnection b)
		{
			string endTimestampSql = "SELECT MAX(DateTimeOffset) FROM TraceRoute WHERE Id IN (SELECT RouteId From SessionRoute WHERE SessionId=:SessionId)";
			ToggleEmulator(out a, b, endTimestampSql);
		}

		/// <summary>
		/// Shared runner for the MIN and MAX queries. It throws if there is no database or the
		/// session has no row. An aggregate over no samples returns one row holding NULL, so an
		/// empty session yields DateTime.UtcNow, as does the case of no row at all.
		/// </summary>
		private void ToggleEmulator(out DateTime a, SQLiteConnection b, string c)
		{
			if (!IsPersistenceEnabled)
			{
				throw new PersistenceNotInitializedException("Persistenced database is not in use. LoadBookmarkEmpty() must not be called");
			}

			if (!RebuildControl)
			{
				throw new SessionHasNotBeenPersistedException("Persistenced database is not in use. LoadBookmarkEmpty() must not be called");
			}

			using (SQLiteCommand sQLiteCommand = b.CreateCommand())
			{
				sQLiteCommand.CommandText = c;
				sQLiteCommand.Parameters.Add(":SessionId", DbType.Int32).Value = DbID;
				using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
				{
					while (sQLiteDataReader.Read())
					{
						object obj = sQLiteDataReader.GetValue(0);
						// Stored times are longs; ConnectionConverter.RebuildControl turns them
						// back into DateTime.
						a = ((obj != DBNull.Value) ? ConnectionConverter.RebuildControl((long)obj) : DateTime.UtcNow);
						return;
					}
				}
			}
			a = DateTime.UtcNow;
		}

		public void ToggleEmulator(out DateTime a, out DateTime b, SQLiteConnection c)
		{
			ToggleEmulator(out a, c);
			IncreaseClient(out b, c);
		}

		/// <summary>
		/// Returns the session's route with id c. The first pass reuses an in-memory route with the
		/// same DbId, or else adds an incomplete placeholder carrying the stored popularity to
		/// a.Routes. The second pass fills the hops of any incomplete route from RouteHost and
		/// marks it complete. Without a database the result is an empty list.
		/// </summary>
		public List<ActionInvoker> DeployCommand(ConnectionList a, Hosts b, int c)
		{
			if (!IsPersistenceEnabled)
			{
				return new List<ActionInvoker>();
			}

			return database.IncreaseConfig((SQLiteConnection d) => {
				List<ActionInvoker> result = new List<ActionInvoker>();
				using (SQLiteCommand sQLiteCommand = d.CreateCommand())
				{
					sQLiteCommand.CommandText = "SELECT RouteId,Popularity FROM SessionRoute WHERE SessionId=:SessionId AND RouteId = :RouteId";
					sQLiteCommand.Parameters.AddWithValue(":SessionId", DbID);
					sQLiteCommand.Parameters.AddWithValue(":RouteId", c);
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
					{
						while (sQLiteDataReader.Read())
						{
							int @int = sQLiteDataReader.GetInt32(0);
							ActionInvoker item = null;
							// Linear scan of the in-memory routes by database id.
							foreach (ActionInvoker route in a.Routes.Values)
							{
								if (route.DbId == @int)
								{
									item = route;
									break;
								}
							}
							if (item == null)
							{
								int num = sQLiteDataReader.GetInt32(1);
								ActionInvoker textFileSerializer = new ActionInvoker();
								textFileSerializer.IsComplete = false;
								textFileSerializer.DbId = @int;
								textFileSerializer.set_IncreaseConfig(num);
								item = textFileSerializer;
								a.Routes.Add(item);
							}
							result.Add(item);
						}
					}
					// Runs after the first reader is disposed, because the same command object
					// issues the hop query.
					foreach (ActionInvoker item2 in result)
					{
						if (item2.IsComplete)
						{
							continue;
						}
						sQLiteCommand.CommandText = "SELECT HostId,Hop FROM RouteHost WHERE RouteId=:RouteId";
						sQLiteCommand.Parameters.Clear();
						sQLiteCommand.Parameters.AddWithValue(":RouteId", item2.DbId);
						using SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
						while (sQLiteDataReader.Read())
						{
							int int2 = sQLiteDataReader.GetInt32(0);
							byte b2 = sQLiteDataReader.GetByte(1);
							// Hosts are matched by DbId against a fresh copy of b on every row; a
							// host not in memory is stored as null at that hop.
							item2.Hosts.Set(b2, b.GetHostsCopy().FirstOrDefault((EditorScope h) => h.DbId == int2));
						}
						item2.IsComplete = true;
					}
				}
				return result;
			});
		}

		/// <summary>
		/// Loads the session's hosts into b. Rows with a positive HostID are added as they are. A
		/// row with HostID &lt;= 0 becomes b's empty host if b's empty host has no DbId yet. Any
		/// later such row has its RouteHost references moved to the kept empty host and is deleted,
		/// so the session ends up with one empty host.
		/// </summary>
		private void ToggleEmulator(ConnectionList a, Hosts b, SQLiteConnection c)
		{
			int num = 0;
			using (SQLiteCommand sQLiteCommand = c.CreateCommand())
			{
				sQLiteCommand.CommandText = "SELECT TargetHost FROM Session WHERE Id = :SessionId";
				sQLiteCommand.Parameters.AddWithValue(":SessionId", DbID);
				using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
				{
					if (sQLiteDataReader.Read())
					{
						num = sQLiteDataReader.GetInt32(0);
					}
				}
				// Reuses the command, so the :SessionId parameter added for the previous query
				// still applies.
				sQLiteCommand.CommandText = "SELECT Id,IP,HostName,Alias,HostID FROM Host WHERE SessionId = :SessionId";
				using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
				{
					while (sQLiteDataReader.Read())
					{
						EditorScope viewToken = ToggleEmulator(sQLiteDataReader);
						if (viewToken.HostID > 0)
						{
							b.AddHost(viewToken);
						}
						else if (b.EmptyHost.DbId == 0)
						{
							b.ReplaceEmptyHost(viewToken);
						}
						else
						{
							using (SQLiteCommand sQLiteCommand2 = c.CreateCommand())
							{
								sQLiteCommand2.CommandText = "UPDATE RouteHost SET HostId = :EmptyHostId WHERE HostId = :HostId";
								sQLiteCommand2.Parameters.AddWithValue(":EmptyHostId", b.EmptyHost.DbId);
								sQLiteCommand2.Parameters.AddWithValue(":HostId", viewToken.DbId);
								sQLiteCommand2.ExecuteNonQuery();
								sQLiteCommand2.Parameters.Clear();
								sQLiteCommand2.CommandText = "DELETE FROM Host WHERE Id = :HostId";
								sQLiteCommand2.Parameters.AddWithValue(":HostId", viewToken.DbId);
								sQLiteCommand2.ExecuteNonQuery();
							}
							viewToken = b.EmptyHost;
						}
						// Compared with the id of the host actually kept, which after a merge is
						// the empty host's.
						if (viewToken.DbId == num)
						{
							b.SetTargetHost(viewToken);
						}
					}
				}
			}
		}

		/// <summary>
		/// Loads every note of the session into a.Comments while holding its lock, so other threads
		/// that lock the same list don't see it half-filled.
		/// </summary>
		private void ToggleEmulator(ConnectionList a, SQLiteConnection b)
		{
			lock (a.Comments)
			{
				using SQLiteCommand sQLiteCommand = b.CreateCommand();
				sQLiteCommand.CommandText = "SELECT Id, Timestamp, Note FROM UserNote WHERE SessionId = :SessionId";
				sQLiteCommand.Parameters.AddWithValue(":SessionId", DbID);
				using SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
				while (sQLiteDataReader.Read())
				{
					a.Comments.Add(new IconList
					{
						ID = sQLiteDataReader.GetInt32(0),
						Date = ConnectionConverter.RebuildControl(sQLiteDataReader.GetInt64(sQLiteDataReader.GetOrdinal("Timestamp"))),
						Contents = sQLiteDataReader.GetString(2)
					});
				}
			}
		}

		/// <summary>
		/// Eager loader that reads every route of the session, with its hops, into memory.
		/// </summary>
		[Obsolete("Sometimes with oscillating routes, loading all can exhaust memory. Lazy load routes as needed with LoadRoute(..)")]
		private void IncreaseClient(ConnectionList a, Hosts b, SQLiteConnection c)
		{
			using (SQLiteCommand sQLiteCommand = c.CreateCommand())
			{
				sQLiteCommand.CommandText = "SELECT Id,Popularity FROM SessionRoute WHERE SessionId = :SessionId";
				sQLiteCommand.Parameters.AddWithValue(":SessionId", DbID);
				using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
				{
					while (sQLiteDataReader.Read())
					{
						ActionInvoker textFileSerializer = new ActionInvoker
						{
							IsComplete = true
						};
						a.Routes.Add(textFileSerializer);
						textFileSerializer.DbId = sQLiteDataReader.GetInt32(0);
						textFileSerializer.set_IncreaseConfig(sQLiteDataReader.GetInt32(1));
					}
				}
				foreach (ActionInvoker value in a.Routes.Values)
				{
					sQLiteCommand.CommandText = "SELECT HostId,Hop FROM RouteHost WHERE RouteId=:RouteId";
					sQLiteCommand.Parameters.Clear();
					sQLiteCommand.Parameters.AddWithValue(":RouteId", value.DbId);
					using SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader();
					while (sQLiteDataReader.Read())
					{
						int hostId = sQLiteDataReader.GetInt32(0);
						byte hop = sQLiteDataReader.GetByte(1);
						value.Hosts.Set(hop, b.GetHostsCopy().FirstOrDefault((EditorScope h) => h.DbId == hostId));
					}
				}
			}
		}

		/// <summary>
		/// Loads one route by id. The route is created only if at least one RouteHost row exists,
		/// so a route without hops returns null and is not added to a.Routes. Hosts are resolved
		/// with b.GetByDbID.
		/// </summary>
		private ActionInvoker ToggleEmulator(ConnectionList a, Hosts b, int c, SQLiteConnection d)
		{
			using SQLiteCommand sQLiteCommand = d.CreateCommand();
			ActionInvoker textFileSerializer = null;
			sQLiteCommand.CommandText = "SELECT HostId,Hop FROM RouteHost WHERE RouteId=:RouteId";
			sQLiteCommand.Parameters.AddWithValue(":RouteId", c);
			using (SQLiteDataReader sQLiteDataReader = sQLiteCommand.ExecuteReader())
			{
				while (sQLiteDataReader.Read())
				{
					if (textFileSerializer == null)
					{
						textFileSerializer = new ActionInvoker
						{
							DbId = c,
							IsComplete = true
						};
					}
					int hostId = sQLiteDataReader.GetInt32(0);
					byte hop = sQLiteDataReader.GetByte(1);
					textFileSerializer.Hosts.Set(hop, b.GetByDbID(hostId));
				}
			}
			if (textFileSerializer != null)
			{
				// The :RouteId parameter is still attached from the hop query and now selects the
				// SessionRoute row.
				sQLiteCommand.CommandText = "SELECT Popularity FROM SessionRoute WHERE Id = :RouteId";
				textFileSerializer.set_IncreaseConfig(Convert.ToInt32(sQLiteCommand.ExecuteScalar()));
				a.Routes.Add(textFileSerializer);
			}
			return textFileSerializer;
		}

		/// <summary>
		/// Returns the stored samples with times in [c, d) as a segment of one array; the loader is
		/// asked for 2 extra samples before c. For example, times 10, 20, 30, 40 with c=15 and d=40
		/// give start index 1 and end index 2, so the segment holds 20 and 30.
		/// </summary>
		public ArraySegment<ActivityTree> CloseTextFile(ConnectionList a, Hosts b, DateTime c, DateTime d)
		{
			// Without a database the samples are only those already in memory.
			if (!IsPersistenceEnabled)
			{
				return new ArraySegment<ActivityTree>(new ActivityTree[0]);
			}

			return database.IncreaseConfig((SQLiteConnection e) => {
				List<ActivityTree> list = ToggleEmulator(a, b, c, d, 2, e);
				ActivityTree[] array = list.ToArray();
				int num = -1;
				for (int i = 0; i < array.Length; i++)
				{
					if ((array[i].TraceDatime >= c))
					{
						num = i;
						break;
					}
				}
				int num2 = -1;
				for (int num3 = array.Length - 1; num3 >= 0; num3--)
				{
					if ((array[num3].TraceDatime < d))
					{
						num2 = num3;
						break;
					}
				}
				// Empty when no sample reaches c or none is earlier than d.
				if (num == -1 || num2 == -1)
				{
					return new ArraySegment<ActivityTree>(new ActivityTree[0]);
				}

				return new ArraySegment<ActivityTree>(array, num, num2 - num + 1);
			});
		}

		/// <summary>
		/// Core sample loader. PaneProvider's reader yields sample id, route id, time and latency
		/// blob for the session between c and d, plus e extra samples before c. Routes are cached
		/// per call, looked up in memory first and then in the database. A sample whose route
		/// cannot be found is skipped and its ids are queued for background cleanup.
		/// </summary>
		private List<ActivityTree> ToggleEmulator(ConnectionList a, Hosts b, DateTime c, DateTime d, int e, SQLiteConnection h)
		{
			List<ActivityTree> list = new List<ActivityTree>();
			List<int> missingRouteIds = null;
			List<int> orphanSampleIds = null;
			using (PaneProvider serverLayout = new PaneProvider(h, null))
			{
				serverLayout.SessionParam.Value = DbID;
				serverLayout.StartTimeParam.Value = ConnectionConverter.IncreaseConfig(c);
				serverLayout.EndTimeParam.Value = ConnectionConverter.IncreaseConfig(d);
				serverLayout.ExtraSamplesBeforeParam.Value = e;
								using (SQLiteDataReader sQLiteDataReader = serverLayout.dwn())
				{
					bool isStartTrace = false;
					DateTime previousTime = DateTime.MinValue;
					Dictionary<int, ActionInvoker> loadedRoutes = new Dictionary<int, ActionInvoker>();
					while (sQLiteDataReader.Read())
					{
						int sampleId = sQLiteDataReader.GetInt32(0);
						int routeId = sQLiteDataReader.GetInt32(1);
						ActionInvoker route;
						if (!loadedRoutes.TryGetValue(routeId, out route))
						{
							route = a.Routes.GetByDbId(routeId);
							if (route == null)
							{
								route = ToggleEmulator(a, b, routeId, h);
							}
							if (route != null)
							{
								loadedRoutes.Add(route.DbId, route);
							}
							if (route == null)
							{
								if (missingRouteIds == null)
								{
									missingRouteIds = new List<int>();
								}
								missingRouteIds.Add(routeId);
								if (orphanSampleIds == null)
								{
									orphanSampleIds = new List<int>();
								}
								orphanSampleIds.Add(sampleId);
								continue;
							}
						}
						DateTime traceTime = ConnectionConverter.RebuildControl(sQLiteDataReader.GetInt64(2));
						ActivityTree solutionSite = new ActivityTree(route)
						{
							TraceDatime = traceTime,
							DbId = sampleId,
							IsStartTrace = isStartTrace,
							TraceInterval = (traceTime - previousTime),
							IsComplete = true
						};
						// The first row only sets previousTime and is never added, because its
						// interval would be measured from DateTime.MinValue.
						bool isFirstSample = (previousTime == DateTime.MinValue);
						previousTime = traceTime;
						// The blob is read as 4 bytes per hop, with the hop count taken from the
						// route's LastHopNumber.
						float[] latencies = new float[route.Hosts.LastHopNumber];
						byte[] buffer = new byte[latencies.Length * 4];
						sQLiteDataReader.GetBytes(3, 0L, buffer, 0, buffer.Length);
						Buffer.BlockCopy(buffer, 0, latencies, 0, buffer.Length);
						// A first latency equal to GroupLoader.captionHandle marks a synthetic
						// start marker, which is not returned as a sample.
						if (latencies[0] == GroupLoader.captionHandle)
						{
							isStartTrace = true;
						}
						else if (isFirstSample)
						{
							isStartTrace = false;
						}
						else
						{
							isStartTrace = false;
							try
							{
								// The sample is added before its latencies are filled, so if the
								// fill throws ArgumentException the sample is still returned with
								// only the latencies set so far.
								list.Add(solutionSite);
								int index = 0;
								solutionSite.HostLatencies.Capacity = solutionSite.Route.Hosts.LastHopNumber;
								foreach (KeyValuePair<ushort, EditorScope> host in solutionSite.Route.Hosts)
								{
									solutionSite.HostLatencies[host.Key] = latencies[index];
									index++;
								}
							}
							catch (ArgumentException)
							{
							}
						}
					}
				}
			}
			if (missingRouteIds != null)
			{
				// Cleanup runs on the thread pool; the caller gets the list without waiting for
				// it.
				Task.Run(() => IncreaseClient(missingRouteIds.Distinct().ToArray(), orphanSampleIds.Distinct().ToArray()));
			}
			return list;
		}

		/// <summary>
		/// For each id in a, deletes the matching row through the database helper. An id already
		/// claimed in hostsBeingDeleted by another task is skipped, and each id is released in
		/// finally even when its delete fails. A failure on one id is collected and does not stop
		/// the rest of the ids.
		/// </summary>
		private void IncreaseClient(int[] a, int[] b)
		{
			List<Exception> list = new List<Exception>();
			int num = 0;
			try
			{
				int[] array = a;
				int i = 0;
				for (; i < array.Length; i++)
				{
					int[] indices = array;
					int num2 = indices[i];
					if (!hostsBeingDeleted.TryAdd(num2, null))
					{
						continue;
					}
					try
					{
						database.CopyResource(delegate(SQLiteConnection c)
						{
							using (SQLiteCommand sQLiteCommand = c.CreateCommand())
							{
								sQLiteCommand.CommandText = "DELETE FROM Host WHERE Id=:HostId";
								SQLiteParameter sQLiteParameter = sQLiteCommand.Parameters.AddWithValue(":SessionID", DbID);
								SQLiteParameter sQLiteParameter2 = sQLiteCommand.Parameters.AddWithValue(":HostId", num2);
								num += sQLiteCommand.ExecuteNonQuery();
							}
						});
					}
					catch (Exception item)
					{
						list.Add(item);
					}
					finally
					{
						object result;
						bool flag = hostsBeingDeleted.TryRemove(num2, out result);
					}
				}
			}
			catch (Exception item2)
			{
				list.Add(item2);
			}
			// Errors of the cleanup go to the error handler; the cleanup itself is not retried.
			foreach (Exception error in list)
			{
				errorHandler(error);
			}
		}

		/// <summary>
		/// Makes sure a.SampleSets covers [c, d], querying the database only when needed, all under
		/// a lock on a. When samples are already loaded, the request is first widened to touch the
		/// loaded range, so no gap is left between old and new data.
		/// </summary>
		public void BatchBuildMenuItem(ConnectionList a, Hosts b, DateTime c, DateTime d, int e)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}

			lock (a)
			{
				DateTime startTime = c;
				DateTime endTime = d;
				if (ToggleEmulator(a))
				{
					if ((endTime < a.get_IncreaseConfig()))
					{
						endTime = a.get_IncreaseConfig();
					}
					if ((startTime > a.NewestSampleLoadedTo))
					{
						startTime = a.NewestSampleLoadedTo;
					}
				}
				// A load is needed if nothing is loaded yet or if the request reaches outside the
				// range from get_IncreaseConfig() to NewestSampleLoadedTo.
				bool flag = !ToggleEmulator(a) || (startTime < a.get_IncreaseConfig()) || (endTime > a.NewestSampleLoadedTo);
				if (!flag)
				{
					// A negative result is treated as a bitwise complement of an insertion point,
					// and ~num - 1 gives the last index before d. For example, -4 gives ~(-4) = 3,
					// so num = 2 and three samples precede d. With e = 5 that is too few, so a
					// load is forced.
					int num = a.SampleSets.PrintOptions(d);
					if (num < 0)
					{
						num = ~num - 1;
					}
					if (num + 1 < e)
					{
						flag = true;
					}
				}
				if (flag)
				{
					// Caps the query end at get_IncreaseConfig() when that value is set, so the
					// fetch runs from startTime up to that point.
					if ((a.get_IncreaseConfig() != DateTime.MaxValue) && (endTime > a.get_IncreaseConfig()))
					{
						endTime = a.get_IncreaseConfig();
					}
					List<ActivityTree> sessions = database.IncreaseConfig((SQLiteConnection g) => {
						return ToggleEmulator(a, b, startTime, endTime, e, g);
					});
					a.SampleSets.PrintOptions(sessions);
				}
			}
		}

		/// <summary>
		/// Maps a Host row (Id, IP, HostName, Alias, HostID) to an EditorScope; a NULL Alias
		/// becomes null.
		/// </summary>
		private EditorScope ToggleEmulator(SQLiteDataReader a)
		{
			int @int = a.GetInt32(0);
			string ipAddress = a.GetString(1);
			string hostname = a.GetString(2);
			string alias = a.GetValue(3) as string;
			int int2 = a.GetInt32(4);
			return new EditorScope(hostname, ipAddress, alias)
			{
				DbId = @int,
				HostID = int2
			};
		}

		/// <summary>
		/// Inserts host b through the PcitureList command and stores the returned id in b.DbId, so
		/// routes inserted later can reference it.
		/// </summary>
		private void ToggleEmulator(PcitureList a, EditorScope b)
		{
			a.SessionParam.Value = DbID;
			a.IPParam.Value = b.IPAddress.ToString();
			a.DNSParam.Value = b.HostName;
			a.DescriptionParam.Value = b.AliasName;
			a.HostIDParam.Value = b.HostID;
			b.DbId = a.RebuildControl();
		}

		/// <summary>
		/// Inserts route c and its hop rows inside transaction b. c.DbId is set from
		/// last_insert_rowid before the hop rows are written, because they reference it. Parameters
		/// are cleared after each hop so the next one starts from an empty set.
		/// </summary>
		private void ToggleEmulator(SQLiteConnection a, SQLiteTransaction b, ActionInvoker c)
		{
			using (SQLiteCommand sQLiteCommand = a.CreateCommand())
			{
				sQLiteCommand.Transaction = b;
				sQLiteCommand.CommandText = "INSERT INTO SessionRoute (SessionId,Popularity) VALUES (:SessionId,:Popularity); SELECT last_insert_rowid()";
				sQLiteCommand.Parameters.AddWithValue(":SessionId", DbID);
				sQLiteCommand.Parameters.AddWithValue(":Popularity", c.get_IncreaseConfig());
				c.DbId = Convert.ToInt32(sQLiteCommand.ExecuteScalar());
				sQLiteCommand.Parameters.Clear();
				sQLiteCommand.CommandText = "INSERT INTO RouteHost (RouteId,HostId,Hop) VALUES (:RouteId,:HostId,:Hop)";
				foreach (KeyValuePair<ushort, EditorScope> host in c.Hosts)
				{
					sQLiteCommand.Parameters.AddWithValue(":RouteId", c.DbId);
					sQLiteCommand.Parameters.AddWithValue(":HostId", host.Value.DbId);
					sQLiteCommand.Parameters.AddWithValue(":Hop", (int)host.Key);
					sQLiteCommand.ExecuteNonQuery();
					sQLiteCommand.Parameters.Clear();
				}
			}
		}

		/// <summary>
		/// Writes only the popularity of an already stored route and clears its PopularityUpdated
		/// flag; popularityOnly serves only to select this overload.
		/// </summary>
		private void ToggleEmulator(SQLiteConnection a, SQLiteTransaction b, ActionInvoker c, bool popularityOnly)
		{
			using (SQLiteCommand sQLiteCommand = a.CreateCommand())
			{
				sQLiteCommand.Transaction = b;
				sQLiteCommand.CommandText = "UPDATE SessionRoute SET Popularity=:Popularity WHERE Id=:Id";
				sQLiteCommand.Parameters.AddWithValue(":Popularity", c.get_IncreaseConfig());
				sQLiteCommand.Parameters.AddWithValue(":Id", c.DbId);
				sQLiteCommand.ExecuteNonQuery();
			}
			c.PopularityUpdated = false;
		}

		/// <summary>
		/// Inserts sample d through b and returns its new id. If d starts a trace, a synthetic
		/// marker one interval earlier is inserted first, with every hop latency set to
		/// GroupLoader.captionHandle, which is the value the loader treats as a start marker.
		/// </summary>
		private long ToggleEmulator(ConnectionList a, Assembly b, SQLiteCommand c, ActivityTree d)
		{
			if (d.IsStartTrace)
			{
				ActivityTree solutionSite = new ActivityTree(d.Route)
				{
					TraceDatime = d.TraceDatime.Subtract(d.TraceInterval),
					TraceInterval = d.TraceInterval,
					IsComplete = true
				};
				// If the marker would land at or before the last inserted sample while that sample
				// is still earlier than d, it is moved to 1 ms after it. For example, with d at
				// 10:00:05, an interval of 5 s and the last insert at 10:00:02, the marker becomes
				// 10:00:02.001.
				if (lastInsertedSession != null && (solutionSite.TraceDatime <= lastInsertedSession.TraceDatime) && (lastInsertedSession.TraceDatime < d.TraceDatime))
				{
					solutionSite.TraceDatime = lastInsertedSession.TraceDatime.AddMilliseconds(1.0);
				}
				foreach (KeyValuePair<ushort, EditorScope> host in solutionSite.Route.Hosts)
				{
					solutionSite.HostLatencies[host.Key] = GroupLoader.captionHandle;
				}
				long num = ToggleEmulator(a, b, c, solutionSite);
			}
			b.SessionParam.Value = DbID;
			ToggleEmulator(d.Route, "BUG: Processed DatabaseEventArgs passed into bookmark persistence. Only save Routes not yet loaded since they will maintain their original Popularity. SessionRoute.Popularity must correspond with database value");
			b.RouteParam.Value = d.Route.DbId;
			b.DateTimeParam.Value = ConnectionConverter.IncreaseConfig(d.TraceDatime);
			int count = d.HostLatencies.Count;
			byte[] array = new byte[count * 4];
			// Latencies are stored as a blob of 4-byte floats in HostLatencies order.
			Buffer.BlockCopy(d.HostLatencies.Values.ToArray(), 0, array, 0, count * 4);
			b.LatenciesParam.Value = array;
			d.DbId = b.RebuildControl();
			lastInsertedSession = d;
			return d.DbId;
		}

		/// <summary>
		/// Throws when route a has no database id yet; b names the calling context in the message.
		/// </summary>
		private void ToggleEmulator(ActionInvoker a, string b)
		{
			if (a.DbId == 0)
			{
				throw new Exception(string.Format("Route must be inserted into database first from {0}. Route.IsComplete={1} Route.RouteId={2}", b, a.IsComplete, a.RouteId));
			}
		}

		/// <summary>
		/// Writes every in-memory entity that lacks a database id in one transaction: hosts, then
		/// routes, then complete samples. This order matters because routes refer to host ids and
		/// samples refer to route ids. Cancellation commits what was written so far and returns.
		/// Progress is reported each time the finished fraction grows by at least 1%. For example,
		/// with 250 items a report goes out every 3 items.
		/// </summary>
		public void LoadToolbox(ConnectionList a, Hosts b, ProgressInfo c)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}

			// Cleared before the session insert, because that insert calls LoadToolbox again while
			// this flag is true.
			NoEntitiesInserted = false;
			bool sessionInserted = ToggleEmulator(a, b);
			// Without a ProgressInfo, cancellation is never requested.
			CancellationToken cancellationToken = c?.CancelTokenSource.Token ?? CancellationToken.None;
			float totalItemsToBeInserted = 0f;
			totalItemsToBeInserted += (float)b.Count;
			totalItemsToBeInserted += (float)a.Routes.Values.Count;
			totalItemsToBeInserted += (float)a.SampleSets.Count;
			float insertionCount = 0f;
			float progressReported = 0f;
			database.CopyResource(delegate(SQLiteConnection raw) {
				SQLiteTransaction transaction = raw.BeginTransaction();
				try
				{
					using (SQLiteCommand command = raw.CreateCommand())
					{
						using PcitureList pluginList = new PcitureList(raw, transaction);
						EditorScope[] hostsCopy = b.GetHostsCopy();

						foreach (EditorScope viewToken in hostsCopy)
						{
							if (viewToken.DbId == 0)
							{
								ToggleEmulator(pluginList, viewToken);
							}

							if (cancellationToken.IsCancellationRequested)
							{
								// A commit failure during cancellation is swallowed, and the
								// method returns either way.
								try
								{
									transaction.Commit();
								}
								catch
								{
								}

								return;
							}
							insertionCount += 1f;
							if (insertionCount / totalItemsToBeInserted - progressReported >= 0.01f)
							{
								progressReported = insertionCount / totalItemsToBeInserted;
								c?.UpdateProgress(progressReported * 100f, null);
							}
						}
					}
					using (SQLiteCommand sQLiteCommand = raw.CreateCommand())
					{
						{
							foreach (ActionInvoker textFileSerializer in a.Routes.Values)
							{
								if (textFileSerializer.DbId == 0)
								{
									ToggleEmulator(raw, transaction, textFileSerializer);
								}

								if (cancellationToken.IsCancellationRequested)
								{
									try
									{
										transaction.Commit();
									}
									catch { }
									return;
								}
								insertionCount += 1f;
								if (insertionCount / totalItemsToBeInserted - progressReported >= 0.01f)
								{
									progressReported = insertionCount / totalItemsToBeInserted;
									c?.UpdateProgress(progressReported * 100f, null);
								}
							}
						}
					}
					using (SQLiteCommand sQLiteCommand2 = raw.CreateCommand())
					{
						using Assembly bookmarkConverter = new Assembly(raw, transaction);
						foreach (ActivityTree solutionSite in a.SampleSets.Values)
						{
							// Only complete samples without an id are written; marker samples are
							// added inside the sample insert.
							if (solutionSite.IsComplete && solutionSite.DbId == 0)
							{
								ToggleEmulator(a, bookmarkConverter, sQLiteCommand2, solutionSite);
							}

							if (cancellationToken.IsCancellationRequested)
							{
								try
								{
									transaction.Commit();
								}
								catch { }
								return;
							}
							insertionCount += 1f;
							if (insertionCount / totalItemsToBeInserted - progressReported >= 0.01f)
							{
								progressReported = insertionCount / totalItemsToBeInserted;
								c?.UpdateProgress(progressReported * 100f, null);
							}
						}
					}
					transaction.Commit();
				}
				finally
				{
					transaction.Dispose();
				}
			});
		}

		/// <summary>
		/// Saves note a: a positive ID updates its contents, otherwise a new row is inserted and
		/// the new id stored in a.ID. Does nothing when there is no database or no session row.
		/// </summary>
		public void ExtractBitmap(IconList a)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}

			if (!RebuildControl)
			{
				return;
			}

			database.CopyResource(delegate(SQLiteConnection c)
			{
				if (a.ID > 0)
				{
					using DirectorySet builderAttribute = new DirectorySet(c, null);
					builderAttribute.IDParam.Value = a.ID;
					builderAttribute.ContentsParam.Value = a.Contents;
					builderAttribute.RebuildControl();
				}
				else
				{
					using EditorEventArgs textFileFactory = new EditorEventArgs(c, null);
					textFileFactory.DateParam.Value = ConnectionConverter.IncreaseConfig(a.Date);
					textFileFactory.SessionIDParam.Value = DbID;
					textFileFactory.ContentsParam.Value = a.Contents;
					a.ID = textFileFactory.RebuildControl();
				}
			});
		}

		/// <summary>
		/// Deletes the note whose id is a; throws if the session has no row yet.
		/// </summary>
		public void DisposeToolbox(int a)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}

			if (!RebuildControl)
			{
				throw new SessionHasNotBeenPersistedException("Session must be persisted into the database before NoteRemove() can be called.");
			}

			database.CopyResource(delegate (SQLiteConnection c)
			{
				using (SQLiteCommand sQLiteCommand = c.CreateCommand())
				{
					sQLiteCommand.CommandText = "DELETE FROM UserNote WHERE Id = :SessionId";
					sQLiteCommand.Parameters.Add(":SessionId", DbType.Int32).Value = a;
					int num = sQLiteCommand.ExecuteNonQuery();
				}
			});
		}

		/// <summary>
		/// Stores the session's start and end times. If a row was updated, it reads the first
		/// matching sample row at or before d. If that row is not a marker, it inserts a synthetic
		/// start marker 2.5 s earlier, with every hop latency set to GroupLoader.captionHandle. No
		/// rows, or a row that is already a marker, means nothing more is written.
		/// </summary>
		public void ProcessTextFile(ConnectionList a, Hosts b, DateTime c, DateTime d)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}

			if (!RebuildControl)
			{
				throw new SessionHasNotBeenPersistedException("Session must be persisted into the database before SessionUpdateRange() can be called.");
			}

			database.CopyResource(delegate(SQLiteConnection e)
			{
				int num = 0;
				using (SQLiteCommand sQLiteCommand = e.CreateCommand())
				{
					sQLiteCommand.CommandText = "UPDATE Session SET Start = :Start, End = :End WHERE Id = :SessionId";
					SQLiteParameterCollection parameters = sQLiteCommand.Parameters;
					string name = ":SessionID";
					parameters.AddWithValue(name, DbID);
					SQLiteParameterCollection parameters2 = sQLiteCommand.Parameters;
					string name2 = ":Start";
					long value = ConnectionConverter.IncreaseConfig(c);
					SQLiteParameter sQLiteParameter = parameters2.AddWithValue(name2, value);
					SQLiteParameterCollection parameters3 = sQLiteCommand.Parameters;
					string name3 = ":End";
					value = ConnectionConverter.IncreaseConfig(d);
					SQLiteParameter sQLiteParameter2 = parameters3.AddWithValue(name3, value);
					num = sQLiteCommand.ExecuteNonQuery();
				}
				if (num <= 0)
				{
					return;
				}

				ActionInvoker textFileSerializer = null;
				DateTime timeStamp;
				using (SQLiteCommand sQLiteCommand2 = e.CreateCommand())
				{
					sQLiteCommand2.CommandText = "SELECT tr.Id, tr.DateTimeOffset, rh.HostId, rh.Hop FROM TraceRoute tr INNER JOIN RouteHost rh ON rh.RouteId = tr.Id WHERE tr.Id IN (SELECT RouteId FROM SessionRoute WHERE SessionId = :SessionId AND DateTimeOffset <= :End) ORDER BY tr.Id ASC, tr.DateTimeOffset ASC";
					SQLiteParameterCollection parameters4 = sQLiteCommand2.Parameters;
					string name4 = ":SessionID";
					parameters4.AddWithValue(name4, DbID);
					SQLiteParameterCollection parameters6 = sQLiteCommand2.Parameters;
					string name6 = ":End";
					long value2 = ConnectionConverter.IncreaseConfig(d);
					parameters6.AddWithValue(name6, value2);
					using (SQLiteDataReader sQLiteDataReader = sQLiteCommand2.ExecuteReader())
					{
						if (!sQLiteDataReader.Read())
						{
							return;
						}
						long num2 = sQLiteDataReader.GetInt64(1);
						timeStamp = ConnectionConverter.RebuildControl(num2);
						int num3 = sQLiteDataReader.GetInt32(3);
						ActionInvoker textFileSerializer2 = a.Routes.GetByDbId(num3);
						if (textFileSerializer2 != null)
						{
							textFileSerializer = textFileSerializer2;
							ToggleEmulator(textFileSerializer, "Get Tuples within datetime range");
						}
						else
						{
							textFileSerializer2 = ToggleEmulator(a, b, num3, e);
							if (textFileSerializer2 == null)
							{
								throw new Exception($"Tried to load Route from database but could not find Route.Id:{num3}");
							}
							ToggleEmulator(textFileSerializer2, "Route Loading from Database");
							textFileSerializer = textFileSerializer2;
						}
						if (textFileSerializer == null || textFileSerializer.Hosts.LastHopNumber == 0)
						{
							throw new Exception("Hops should not be empty while loading routes");
						}
						ToggleEmulator(textFileSerializer, "Route Load by database");

						float[] array = new float[textFileSerializer.Hosts.LastHopNumber];
						int count = array.Length;
						byte[] array2 = new byte[count * 4];
						sQLiteDataReader.GetBytes(2, 0L, array2, 0, array2.Length);
						Buffer.BlockCopy(array2, 0, array, 0, array2.Length);
						if (array[0] == GroupLoader.captionHandle)
						{
							return;
						}
					}
				}
				// For example, a first sample at 12:00:10.0 gives a marker at 12:00:07.5.
				DateTime dateTime = timeStamp - TimeSpan.FromSeconds(2.5);
				ActivityTree solutionSite = new ActivityTree(textFileSerializer)
				{
					TraceDatime = dateTime
				};
				foreach (KeyValuePair<ushort, EditorScope> host in solutionSite.Route.Hosts)
				{
					solutionSite.HostLatencies[host.Key] = GroupLoader.captionHandle;
				}
				using Assembly bookmarkConverter = new Assembly(e, null);
				bookmarkConverter.SessionParam.Value = DbID;
				ToggleEmulator(textFileSerializer, "BUG: Db Route reloaded but still missing");
				bookmarkConverter.RouteParam.Value = textFileSerializer.DbId;
				bookmarkConverter.DateTimeParam.Value = ConnectionConverter.IncreaseConfig(dateTime);
				int count2 = solutionSite.HostLatencies.Count;
				byte[] array3 = new byte[count2 * 4];
				Buffer.BlockCopy(solutionSite.HostLatencies.Values.ToArray(), 0, array3, 0, count2 * 4);
				bookmarkConverter.LatenciesParam.Value = array3;
				solutionSite.DbId = bookmarkConverter.RebuildControl();
			});
		}

		/// <summary>
		/// Saves one sample a through transactionRunner, inserting the session row first if needed.
		/// Inside the transaction, unsaved hosts of the route are inserted, the route is inserted
		/// if new or has only its popularity updated if flagged, and then the sample (with its
		/// start marker when flagged) is written.
		/// </summary>
		public void DisablePlugin(ActivityTree a, ConnectionList b, Hosts c)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}

			bool sessionInserted = ToggleEmulator(b, c);
			transactionRunner(delegate(SQLiteConnection d, SQLiteTransaction e, IList<Action> postPersistActions)
			{
				using (SQLiteCommand sQLiteCommand = d.CreateCommand())
				{
					using (PcitureList pluginList = new PcitureList(d, e))
					{
						foreach (KeyValuePair<ushort, EditorScope> host in a.Route.Hosts)
						{
							if (host.Value.DbId == 0)
							{
								ToggleEmulator(pluginList, host.Value);
							}
						}
					}
					if (a.Route.DbId == 0)
					{
						ToggleEmulator(d, e, a.Route);
					}
					else if (a.Route.PopularityUpdated)
					{
						ToggleEmulator(d, e, a.Route, true);
					}
					using Assembly a4 = new Assembly(d, e);
					long num = ToggleEmulator(b, a4, sQLiteCommand, a);
				}
			}, this, sessionInserted);
		}

		/// <summary>
		/// Rewrites the stored fields of host a, found by its DbId; throws if the session has no
		/// row.
		/// </summary>
		public void ConnectBookmark(EditorScope a)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}

			if (!RebuildControl)
			{
				throw new SessionHasNotBeenPersistedException("Session must be persisted into the database before SessionSaveAdHoc can be called.");
			}

			database.CopyResource(delegate(SQLiteConnection c)
			{
				using TreeNodeProvider pageTree = new TreeNodeProvider(c, null);
				pageTree.IDParam.Value = a.DbId;
				pageTree.IPParam.Value = a.IPAddress.ToString();
				pageTree.DNSParam.Value = a.HostName;
				pageTree.DescriptionParam.Value = a.AliasName;
				pageTree.HostIDParam.Value = a.HostID;
				pageTree.RebuildControl();
			});
		}

		/// <summary>
		/// After sessionOptions handles the current id, DbID returns to 0, so RebuildControl is
		/// false and writers treat the session as unsaved.
		/// </summary>
		public void ViewMenuItem()
		{
			sessionOptions.DisposeToolbox(DbID);
			DbID = 0;
		}

		/// <summary>
		/// The mode is always kept in memory, and written to the database only when the session has
		/// a row.
		/// </summary>
		public void SortWindow(SessionPersistenceMode mode)
		{
			PersistenceMode = mode;
			if(!IsPersistenceEnabled || !RebuildControl)
            {
				return;
            }

			database.CopyResource(IncreaseClient);
		}

		/// <summary>
		/// Same pattern as SortWindow, for the dynamic DNS mode.
		/// </summary>
		public void RebuildAction(DynamicDnsMode mode)
		{
			DynamicDnsMode = mode;
			if (!IsPersistenceEnabled)
			{
				return;
			}

			if (!RebuildControl)
			{
				return;
			}

			database.CopyResource(ReplaceFunction);
		}

		/// <summary>
		/// Inserts the target host if it has no id, then points Session.TargetHost at it. Does
		/// nothing without a database or session row.
		/// </summary>
		public void TestReference(Hosts a)
		{
			if (!IsPersistenceEnabled || !RebuildControl)
			{
				return;
			}

			database.CopyResource(delegate(SQLiteConnection c)
			{
				if (a.TargetHost.DbId == 0)
				{
					using PcitureList a2 = new PcitureList(c, null);
					ToggleEmulator(a2, a.TargetHost);
				}
				using SQLiteCommand sQLiteCommand = c.CreateCommand();
				sQLiteCommand.CommandText = "UPDATE Session SET TargetHost=:TargetHost WHERE session.Id = :Id";
				SQLiteParameter sQLiteParameter = sQLiteCommand.Parameters.AddWithValue(":TargetHost", a.TargetHost.DbId);
				sQLiteCommand.Parameters.AddWithValue(":Id", DbID);
				sQLiteCommand.ExecuteNonQuery();
			});
		}

		/// <summary>
		/// Asks DiskManager for the route id matching timestamp c and returns that route from
		/// memory, or loads it. Null means no database or no matching row.
		/// </summary>
		public ActionInvoker ExitPane(ConnectionList a, Hosts b, DateTime c)
		{
			if (!IsPersistenceEnabled)
			{
				return null;
			}

			return database.IncreaseConfig(delegate (SQLiteConnection d)
			{
				using DiskManager componentManager = new DiskManager(d, null);
				componentManager.SessionParam.Value = DbID;
				componentManager.Timestamp.Value = ConnectionConverter.IncreaseConfig(c);
				object obj = componentManager.dwo();
				if (obj == null)
				{
					return null;
				}

				int num = Convert.ToInt32(obj);
				ActionInvoker textFileSerializer = a.Routes.GetByDbId(num);
				if (textFileSerializer != null)
				{
					return textFileSerializer;
				}
				return ToggleEmulator(a, b, num, d);
			});
		}

		/// <summary>
		/// Orders samples by TraceDatime, earliest first.
		/// </summary>
		private static int ToggleEmulator(ActivityTree a, ActivityTree b)
		{
			return a.TraceDatime.CompareTo(b.TraceDatime);
		}

		/// <summary>
		/// Writes the in-memory PersistenceMode to the session row; SortWindow passes this to
		/// CopyResource.
		/// </summary>
		private void IncreaseClient(SQLiteConnection a)
		{
			using SQLiteCommand sQLiteCommand = a.CreateCommand();
			sQLiteCommand.CommandText = "UPDATE Session SET PersistenceMode=:PersistenceMode WHERE Id=:Id";
			SQLiteParameter sQLiteParameter = sQLiteCommand.Parameters.AddWithValue(":PersistenceMode", (int)PersistenceMode);
			sQLiteCommand.Parameters.AddWithValue(":Id", DbID);
			sQLiteCommand.ExecuteNonQuery();
		}

		/// <summary>
		/// Writes the in-memory DynamicDnsMode to the session row; RebuildAction passes this to
		/// CopyResource.
		/// </summary>
		private void ReplaceFunction(SQLiteConnection a)
		{
			using SQLiteCommand sQLiteCommand = a.CreateCommand();
			sQLiteCommand.CommandText = "UPDATE Session SET DynamicDnsMode=:DynamicDnsMode WHERE Id=:Id";
			SQLiteParameter sQLiteParameter = sQLiteCommand.Parameters.AddWithValue(":DynamicDnsMode", (int)DynamicDnsMode);
			SQLiteParameter sQLiteParameter2 = sQLiteCommand.Parameters.AddWithValue(":Id", DbID);
			int num = sQLiteCommand.ExecuteNonQuery();
		}
	}
}
