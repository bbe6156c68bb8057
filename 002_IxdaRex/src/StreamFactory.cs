/*
 * Keeps one monitoring session's in-memory model (hosts, routes, timed latency samples and
 * comments) in step with a SQLite store, reached only through the `database` wrapper and the
 * `sampleWriter` delegate. Opening a session goes through ReduceNetwork(Guid), which can take a
 * named cross-process semaphore and then reads the session row into DbID and the mode properties.
 * SearchDatabase then loads the time range, hosts and comments. Samples load on demand through
 * GenerateActivity or CloneCondition, and routes are fetched lazily as samples refer to them.
 * Writes go the other way: InsertSession creates the session row once, DisconnectNetwork saves
 * hosts, then routes, then samples in one transaction, and DisconnectXmlFile saves a single new
 * sample. DbID is the shared state: zero means no session row yet, and the single-row writers
 * throw or silently skip until it is positive.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using Seldevel.Model;
using Seldevel.Persistence;

namespace IxdaRex
{
	public sealed partial class StreamFactory : ConnectionInfo
	{
		/// <summary>
		/// Every read and write runs as a callback on this wrapper, which hands it an open
		/// SQLiteConnection. OrderAssistant&lt;T&gt; returns the callback's value, while
		/// AllocateOutline and ProcessNetwork run void callbacks. IsPersistenceEnabled compares
		/// this field with ProcessConverter.filterAvailable.
		/// </summary>
		private StreamSerializer<SQLiteConnection> database;

		/// <summary>
		/// Invoked by DisconnectXmlFile with a callback that takes a connection and a transaction,
		/// plus this factory and whether the session row was just created.
		/// </summary>
		private EmulatorSettings sampleWriter;

		/// <summary>
		/// The named semaphore held while this instance has the session locked. It is reset to
		/// DockingPaneInvoker.filterAvailable after every release, so the same handle is never
		/// released twice.
		/// </summary>
		public Semaphore agn;

		private readonly Action<Exception> errorHandler;

		/// <summary>
		/// Told through RemoveOptions after a session row is inserted or a bulk save finishes, and
		/// through ListForm(DbID) from EnableDialog.
		/// </summary>
		private BuilderResolver owner;

		/// <summary>
		/// The sample most recently written by InsertSample. It keeps a synthetic start marker from
		/// being written at or before a time that is already saved.
		/// </summary>
		private ClientDictionary lastSavedSample;

		/// <summary>
		/// dbId may be zero, which makes ProcessNetwork false until InsertSession or
		/// ReduceNetwork(Guid) assigns a row id.
		/// </summary>
		public StreamFactory(BuilderResolver owner, StreamSerializer<SQLiteConnection> database, EmulatorSettings sampleWriter, int dbId, Action<Exception> errorHandler)
		{
			DbID = dbId;
			this.owner = owner;
			this.database = database;
			this.errorHandler = errorHandler;
			this.sampleWriter = sampleWriter;
		}

		/// <summary>
		/// Raised only by the parameterless ReduceNetwork. The null check there makes that call a
		/// no-op when nothing is subscribed.
		/// </summary>
		public event Action OrderAssistant;

		public void ReduceNetwork()
		{
			if (OrderAssistant != null)
			{
				OrderAssistant();
			}
		}

		/// <summary>
		/// Row id of the session. It is written by the constructor, ReduceNetwork(Guid, ...) and
		/// InsertSession, and EnableDialog sets it back to 0.
		/// </summary>
		public int DbID { get; private set; }

		public Guid SessionID { get; set; }

		/// <summary>
		/// Read from the session row in ReduceNetwork, and written back by RemoveOptions and by
		/// InsertSession.
		/// </summary>
		public SessionPersistenceMode PersistenceMode { get; private set; }

		public int AdHocLoadCycles { get; private set; }

		/// <summary>
		/// True once the session has a positive row id. TestResource, SelectAddin, ListForm,
		/// ExitXmlFile and LoadSampleTime throw when it is false, and the mode and host setters
		/// skip their write.
		/// </summary>
		public bool ProcessNetwork => DbID > 0;

		public string OriginalTarget { get; set; }

		public Seldevel.Controller.DynamicDnsMode DynamicDnsMode { get; set; }

		private bool IsPersistenceEnabled => database != ProcessConverter.filterAvailable;

		/// <summary>
		/// Set by ListXmlFile. When it is true, InsertSession also saves every entity through
		/// DisconnectNetwork, which sets it back to false.
		/// </summary>
		public bool NoEntitiesInserted { get; set; }

		/// <summary>
		/// Returns false only when the DiskContext.OrderAssistant test holds for both
		/// template.OrderAssistant against DateTime.MaxValue and NewestSampleLoadedTo against
		/// DateTime.MinValue. That sentinel pair marks a template with no loaded range.
		/// </summary>
		private bool HasSamplesLoaded(TemplateDesigner template)
		{
			bool isEmpty;
			if (DiskContext.OrderAssistant(template.OrderAssistant, DateTime.MaxValue))
			{
				isEmpty = DiskContext.OrderAssistant(template.NewestSampleLoadedTo, DateTime.MinValue);
			}
			else
			{
				isEmpty = false;
			}
			return !isEmpty;
		}

		/// <summary>
		/// Resets agn again after RegisterPartition, so the field ends up as
		/// DockingPaneInvoker.filterAvailable even when no semaphore was held.
		/// </summary>
		public void AllocateOutline()
		{
			RegisterPartition();
			agn = DockingPaneInvoker.filterAvailable;
		}

		/// <summary>
		/// Releases only a held handle and then drops it. Releasing a count-1 Semaphore a second
		/// time would throw SemaphoreFullException.
		/// </summary>
		public void RegisterPartition()
		{
			if (agn != null)
			{
				agn.Release();
				agn = DockingPaneInvoker.filterAvailable;
			}
		}

		/// <summary>
		/// Runs the connection overload inside database.OrderAssistant&lt;bool&gt;. It returns true
		/// only when the session row exists and has a positive id.
		/// </summary>
		public bool ReduceNetwork(Guid sessionId, bool lockSession = true)
		{
			return database.OrderAssistant<bool>((SQLiteConnection connection) => ReduceNetwork(sessionId, connection, lockSession));
		}

		public bool ReduceNetwork(Guid sessionId, SQLiteConnection connection, bool lockSession = true)
		{
			// With lockSession false, the row is read without any cross-process locking.
			if (lockSession)
			{
				// Gives up any lock from an earlier session before trying for the new one.
				if (agn != null)
				{
					agn.Release();
					agn = DockingPaneInvoker.filterAvailable;
				}
				// The semaphore name is built from a fixed format and the session Guid, so every
				// process opening the same session finds the same OS object. If none exists yet,
				// one is created with initial and maximum count 1.
				if (!Semaphore.TryOpenExisting(AssemblyTable.OrderAssistant(PluginSet.OrderAssistant(25755), sessionId), out agn))
				{
					agn = new Semaphore(1, 1, AssemblyTable.OrderAssistant(PluginSet.OrderAssistant(25755), sessionId));
				}
				// Waits at most 50 ms. On timeout the handle is dropped without Release, because
				// this instance never acquired it, and SessionAlreadyInUseException is thrown.
				if (!agn.WaitOne(50))
				{
					agn = DockingPaneInvoker.filterAvailable;
					throw new SessionAlreadyInUseException(PluginSet.OrderAssistant(25788));
				}
			}
			// Assigned before the lookup. When no row matches, SessionID still changes, DbID and
			// the modes keep their old values, and the method returns false.
			SessionID = sessionId;
			bool result = false;
			using (SQLiteCommand command = connection.CreateCommand())
			{
				command.CommandText = PluginSet.OrderAssistant(25893);
				command.Parameters.AddWithValue(PluginSet.OrderAssistant(20064), SessionID.ToString());
				using (SQLiteDataReader reader = command.ExecuteReader())
				{
					if (reader.Read())
					{
						DbID = reader.GetInt32(0);
						// Column 1 may be NULL, and the nullable cast turns that into mode 0.
						long? mode = (long?)ResourceCollection.OrderAssistant(reader.GetValue(1));
						PersistenceMode = (SessionPersistenceMode)(int)(mode ?? 0L);
						OriginalTarget = reader.GetString(2);
						DynamicDnsMode = (Seldevel.Controller.DynamicDnsMode)reader.GetInt32(3);
						result = DbID > 0;
					}
				}
			}
			return result;
		}

		public void ListXmlFile()
		{
			NoEntitiesInserted = true;
		}

		/// <summary>
		/// Does nothing and returns false when the session already has a row id or persistence is
		/// off. Otherwise it creates the session row and its related rows in one transaction and
		/// returns true.
		/// </summary>
		private bool InsertSession(TemplateDesigner template, Hosts hosts)
		{
			if (DbID != 0 || !IsPersistenceEnabled)
			{
				return false;
			}
			database.AllocateOutline(delegate(SQLiteConnection connection)
			{
				using (SQLiteCommand command = connection.CreateCommand())
				using (SQLiteTransaction transaction = connection.BeginTransaction())
				{
					command.Transaction = transaction;
					// ExecuteScalar yields the new session row id. DbID is set at once because
					// every later statement binds it.
					command.CommandText = string.Format(PluginSet.OrderAssistant(110748), PluginSet.OrderAssistant(19135));
					DbID = Convert.ToInt32(command.ExecuteScalar());
					// The next statement uses a different parameter set, so the parameters bound
					// for the insert are removed first.
					command.Parameters.Clear();
					command.CommandText = PluginSet.OrderAssistant(27806);
					command.Parameters.AddWithValue(PluginSet.OrderAssistant(27950), (int)PersistenceMode);
					command.Parameters.AddWithValue(PluginSet.OrderAssistant(27983), DbID);
					command.ExecuteNonQuery();
					command.CommandText = PluginSet.OrderAssistant(27994);
					command.Parameters.AddWithValue(PluginSet.OrderAssistant(28134), (int)DynamicDnsMode);
					command.Parameters.AddWithValue(PluginSet.OrderAssistant(27983), DbID);
					command.ExecuteNonQuery();
					// The target host is written only if it has no row id yet. Its new id is
					// stored on the host object and then linked to the session together with
					// OriginalTarget and the session Guid.
					if (hosts.TargetHost.DbId == 0)
					{
						command.CommandText = string.Format(PluginSet.OrderAssistant(24461), PluginSet.OrderAssistant(19135));
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(22241), DbID);
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(24705), hosts.TargetHost.IPAddress.ToString());
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(24712), hosts.TargetHost.HostName);
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(24721), hosts.TargetHost.AliasName);
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(20085), hosts.TargetHost.HostID);
						int hostDbId = Convert.ToInt32(command.ExecuteScalar());
						hosts.TargetHost.DbId = hostDbId;
						command.Parameters.Clear();
						command.CommandText = PluginSet.OrderAssistant(110843);
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(111095), hostDbId);
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(111118), OriginalTarget);
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(20064), SessionID.ToString());
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(27983), DbID);
						command.ExecuteNonQuery();
						hosts.TargetHost.DbId = hostDbId;
					}
					// DbID is already non-zero here, so the InsertSession call inside
					// DisconnectNetwork returns at once instead of recursing.
					if (NoEntitiesInserted)
					{
						DisconnectNetwork(template, hosts, null);
					}
					transaction.Commit();
				}
			});
			// Reached only after a session row was actually created, so owner is not notified on
			// the early-return path.
			owner.RemoveOptions();
			return true;
		}

		/// <summary>
		/// Called after LoadHosts. A session whose stored target id matched none of the loaded
		/// hosts fails here.
		/// </summary>
		private void ValidateTargetHost(Hosts hosts)
		{
			if (hosts.TargetHost == null)
			{
				throw new ArgumentOutOfRangeException(PluginSet.OrderAssistant(26103));
			}
		}

		/// <summary>
		/// Lambdas cannot capture out parameters, so results travel through locals that start at
		/// DateTime.UtcNow and are copied out after database.ProcessNetwork returns.
		/// </summary>
		public void SearchDatabase(TemplateDesigner template, Hosts hosts, out DateTime startTime, out DateTime endTime)
		{
			DateTime loadedStart = DateTime.UtcNow;
			DateTime loadedEnd = DateTime.UtcNow;
			database.ProcessNetwork(delegate(SQLiteConnection connection)
			{
				SearchDatabase(template, hosts, out loadedStart, out loadedEnd, connection);
			});
			startTime = loadedStart;
			endTime = loadedEnd;
		}

		/// <summary>
		/// Order matters: the time range is read first and throws if the session is not persisted.
		/// Hosts must be loaded before ValidateTargetHost can check the target.
		/// </summary>
		public void SearchDatabase(TemplateDesigner template, Hosts hosts, out DateTime startTime, out DateTime endTime, SQLiteConnection connection)
		{
			ReduceNetwork(out startTime, out endTime, connection);
			LoadHosts(template, hosts, connection);
			LoadComments(template, connection);
			ValidateTargetHost(hosts);
		}

		private void LoadStartTime(out DateTime time, SQLiteConnection connection)
		{
			string commandText = PluginSet.OrderAssistant(26166);
			LoadSampleTime(out time, connection, commandText);
		}

		private void LoadEndTime(out DateTime time, SQLiteConnection connection)
		{
			string commandText = PluginSet.OrderAssistant(26314);
			LoadSampleTime(out time, connection, commandText);
		}

		/// <summary>
		/// Both the start and end queries share this path. Each binds DbID and reads the first
		/// column of the first row, converting the stored long through EditorLayout.ProcessNetwork.
		/// No row or a NULL value, such as a session with no samples, yields DateTime.UtcNow.
		/// </summary>
		private void LoadSampleTime(out DateTime time, SQLiteConnection connection, string query)
		{
			if (!IsPersistenceEnabled)
			{
				throw new PersistenceNotInitializedException(PluginSet.OrderAssistant(26462));
			}
			if (!ProcessNetwork)
			{
				throw new SessionHasNotBeenPersistedException(PluginSet.OrderAssistant(26462));
			}
			using (SQLiteCommand command = connection.CreateCommand())
			{
				command.CommandText = query;
				command.Parameters.Add(PluginSet.OrderAssistant(19598), DbType.Int32).Value = DbID;
				using (SQLiteDataReader reader = command.ExecuteReader())
				{
					if (reader.Read())
					{
						object value = reader.GetValue(0);
						time = (value == DBNull.Value) ? DateTime.UtcNow : EditorLayout.ProcessNetwork((long)value);
						return;
					}
				}
			}
			time = DateTime.UtcNow;
		}

		public void ReduceNetwork(out DateTime startTime, out DateTime endTime, SQLiteConnection connection)
		{
			LoadStartTime(out startTime, connection);
			LoadEndTime(out endTime, connection);
		}

		/// <summary>
		/// Returns routes for the session from a query formatted with DbID and count, filling in
		/// hops only where needed. A route already in template.Routes (matched by a linear scan on
		/// DbId) is reused. Otherwise a new incomplete route with its popularity is created and
		/// added to the template.
		/// </summary>
		public List<ResourceLayout> UpdateSelection(TemplateDesigner template, Hosts hosts, int count)
		{
			return database.OrderAssistant<List<ResourceLayout>>(delegate(SQLiteConnection connection)
			{
				List<ResourceLayout> routes = new List<ResourceLayout>();
				using (SQLiteCommand command = connection.CreateCommand())
				{
					command.CommandText = string.Format(PluginSet.OrderAssistant(111155), DbID, count);
					using (SQLiteDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							int routeDbId = reader.GetInt32(0);
							ResourceLayout route = null;
							foreach (ResourceLayout known in template.Routes.Values)
							{
								if (known.DbId == routeDbId)
								{
									route = known;
									break;
								}
							}
							if (route == null)
							{
								int popularity = reader.GetInt32(1);
								route = new ResourceLayout
								{
									IsComplete = false,
									DbId = routeDbId,
									OrderAssistant = popularity
								};
								template.Routes.ProcessNetwork(route);
							}
							routes.Add(route);
						}
					}
					// The hop pass starts only after the route reader has been disposed, because
					// the same command object is reused for each hop query.
					foreach (ResourceLayout route in routes)
					{
						if (route.IsComplete)
						{
							continue;
						}
						command.CommandText = string.Format(PluginSet.OrderAssistant(27162), route.DbId);
						using (SQLiteDataReader reader = command.ExecuteReader())
						{
							while (reader.Read())
							{
								int hostDbId = reader.GetInt32(0);
								byte hop = reader.GetByte(1);
								// Each hop row looks its host up in a fresh copy of the host list
								// by DbId. A host id with no match stores null for that hop.
								route.Hosts.Set(hop, hosts.GetHostsCopy().FirstOrDefault((VectorList host) => host.DbId == hostDbId));
							}
						}
						// Marked complete so later calls skip the hop query for this route.
						route.IsComplete = true;
					}
				}
				return routes;
			});
		}

		/// <summary>
		/// Reads the session's target host id first, then every host row. Rows with a positive
		/// HostID are added as ordinary hosts. Rows with HostID of zero or less all fold into the
		/// single empty host.
		/// </summary>
		private void LoadHosts(TemplateDesigner template, Hosts hosts, SQLiteConnection connection)
		{
			int targetHostDbId = 0;
			using (SQLiteCommand command = connection.CreateCommand())
			{
				command.CommandText = string.Format(PluginSet.OrderAssistant(26485), DbID);
				using (SQLiteDataReader reader = command.ExecuteReader())
				{
					if (reader.Read())
					{
						targetHostDbId = reader.GetInt32(0);
					}
				}
				command.CommandText = string.Format(PluginSet.OrderAssistant(26617), DbID);
				using SQLiteDataReader hostReader = command.ExecuteReader();
				while (hostReader.Read())
				{
					VectorList host = ReadHost(hostReader);
					if (host.HostID > 0)
					{
						hosts.AddHost(host);
					}
					else if (hosts.EmptyHost.DbId == 0)
					{
						hosts.ReplaceEmptyHost(host);
					}
					else
					{
						// Every later such row runs two statements formatted with the kept empty
						// host's DbId and this row's DbId, and one with this row's DbId alone.
						// From then on it is treated as the kept empty host.
						using (SQLiteCommand mergeCommand = connection.CreateCommand())
						{
							mergeCommand.CommandText = string.Format(PluginSet.OrderAssistant(26759), hosts.EmptyHost.DbId, host.DbId);
							mergeCommand.ExecuteNonQuery();
							mergeCommand.CommandText = string.Format(PluginSet.OrderAssistant(26858), host.DbId);
							mergeCommand.ExecuteNonQuery();
						}
						host = hosts.EmptyHost;
					}
					// Target selection compares row ids, so it happens at most once unless the
					// stored id repeats.
					if (host.DbId == targetHostDbId)
					{
						hosts.SetTargetHost(host);
					}
				}
			}
		}

		/// <summary>
		/// Adds one StoreQueue per comment row of the session. Id and contents come from columns 0
		/// and 2, and the date is found by column name and converted from a long.
		/// </summary>
		private void LoadComments(TemplateDesigner template, SQLiteConnection connection)
		{
			using SQLiteCommand command = connection.CreateCommand();
			command.CommandText = string.Format(PluginSet.OrderAssistant(26923), DbID);
			using SQLiteDataReader reader = command.ExecuteReader();
			while (reader.Read())
			{
				StoreQueue item = new StoreQueue
				{
					ID = reader.GetInt32(0),
					Date = EditorLayout.ProcessNetwork(reader.GetInt64(reader.GetOrdinal(PluginSet.OrderAssistant(27046)))),
					Contents = reader.GetString(2)
				};
				template.Comments.Add(item);
			}
		}

		[Obsolete("Sometimes with oscillating routes, loading all can exhaust memory. Lazy load routes as needed with LoadRoute(..)")]
		private void LoadAllRoutes(TemplateDesigner template, Hosts hosts, SQLiteConnection connection)
		{
			using (SQLiteCommand command = connection.CreateCommand())
			{
				command.CommandText = string.Format(PluginSet.OrderAssistant(27055), DbID);
				using (SQLiteDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						ResourceLayout route = new ResourceLayout
						{
							IsComplete = true
						};
						template.Routes.ProcessNetwork(route);
						route.DbId = reader.GetInt32(0);
						route.OrderAssistant = reader.GetInt32(1);
					}
				}
				foreach (ResourceLayout current in template.Routes.Values)
				{
					command.CommandText = string.Format(PluginSet.OrderAssistant(27162), current.DbId);
					using SQLiteDataReader hopReader = command.ExecuteReader();
					while (hopReader.Read())
					{
						int hostDbId = hopReader.GetInt32(0);
						byte hop = hopReader.GetByte(1);
						current.Hosts.Set(hop, hosts.GetHostsCopy().FirstOrDefault((VectorList host) => host.DbId == hostDbId));
					}
				}
			}
		}

		/// <summary>
		/// Builds one route from its hop rows, resolving hosts with GetByDbID. It returns null and
		/// leaves template.Routes untouched when the route has no hop rows. Otherwise it reads the
		/// popularity by scalar query and adds the route to the template.
		/// </summary>
		private ResourceLayout LoadRoute(TemplateDesigner template, Hosts hosts, int routeDbId, SQLiteConnection connection)
		{
			using SQLiteCommand command = connection.CreateCommand();
			ResourceLayout route = null;
			command.CommandText = string.Format(PluginSet.OrderAssistant(27162), routeDbId);
			using (SQLiteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					if (route == null)
					{
						route = new ResourceLayout
						{
							DbId = routeDbId,
							IsComplete = true
						};
					}
					int hostDbId = reader.GetInt32(0);
					byte hop = reader.GetByte(1);
					route.Hosts.Set(hop, hosts.GetByDbID(hostDbId));
				}
			}
			if (route != null)
			{
				command.CommandText = string.Format(PluginSet.OrderAssistant(27263), routeDbId);
				route.OrderAssistant = Convert.ToInt32(command.ExecuteScalar());
				template.Routes.ProcessNetwork(route);
			}
			return route;
		}

		/// <summary>
		/// Loads samples around [start, end] with 2 extra rows requested before start. It trims
		/// them to the first index passing the MemoryService test against start and the last
		/// passing the EditorEditor test against end. For example, with 5 samples, first = 1 and
		/// last = 3 give a segment at offset 1 with count 3. If either search fails, the segment is
		/// empty.
		/// </summary>
		public ArraySegment<ClientDictionary> CloneCondition(TemplateDesigner template, Hosts hosts, DateTime start, DateTime end)
		{
			return database.OrderAssistant<ArraySegment<ClientDictionary>>(delegate(SQLiteConnection connection)
			{
				ClientDictionary[] samples = LoadSamples(template, hosts, start, end, 2, -1, connection).ToArray();
				int first = -1;
				for (int i = 0; i < samples.Length; i++)
				{
					if (MemoryService.OrderAssistant(samples[i].TraceDatime, start))
					{
						first = i;
						break;
					}
				}
				int last = -1;
				for (int i = samples.Length - 1; i >= 0; i--)
				{
					if (EditorEditor.OrderAssistant(samples[i].TraceDatime, end))
					{
						last = i;
						break;
					}
				}
				if (first == -1 || last == -1)
				{
					return new ArraySegment<ClientDictionary>(Array.Empty<ClientDictionary>());
				}
				return new ArraySegment<ClientDictionary>(samples, first, last - first + 1);
			});
		}

		/// <summary>
		/// Reads sample rows in query order and resolves each row's route through a local cache,
		/// then template.Routes, then LoadRoute. A route that cannot be found throws with an extra
		/// Data entry. Marker rows and the first row are consumed but not returned.
		/// </summary>
		private List<ClientDictionary> LoadSamples(TemplateDesigner template, Hosts hosts, DateTime start, DateTime end, int extraSamplesBefore, int maxSamples, SQLiteConnection connection)
		{
			using LineQueue query = new LineQueue(connection, DeviceHelper.filterAvailable);
			query.SessionParam.Value = DbID;
			query.StartTimeParam.Value = EditorLayout.OrderAssistant(start);
			query.EndTimeParam.Value = EditorLayout.OrderAssistant(end);
			query.ExtraSamplesBeforeParam.Value = extraSamplesBefore;
			query.MaxSamplesToLoad.Value = maxSamples;
			using SQLiteDataReader reader = query.ess();
			bool isStartTrace = false;
			DateTime previousTime = DateTime.MinValue;
			List<ClientDictionary> list = new List<ClientDictionary>();
			Dictionary<int, ResourceLayout> routes = new Dictionary<int, ResourceLayout>();
			while (reader.Read())
			{
				int dbId = reader.GetInt32(0);
				int routeDbId = reader.GetInt32(1);
				if (!routes.TryGetValue(routeDbId, out var route))
				{
					route = template.Routes.OrderAssistant(routeDbId);
					if (route == null)
					{
						route = LoadRoute(template, hosts, routeDbId, connection);
					}
					if (route != null)
					{
						routes.Add(route.DbId, route);
					}
					if (route == null)
					{
						string message = string.Format(PluginSet.OrderAssistant(27352), routeDbId);
						Exception ex = new Exception(message);
						ex.Data.Add(PluginSet.OrderAssistant(27439), PluginSet.OrderAssistant(27468));
						throw ex;
					}
				}
				DateTime traceTime = EditorLayout.ProcessNetwork(reader.GetInt64(2));
				ClientDictionary sample = new ClientDictionary(route)
				{
					TraceDatime = traceTime,
					DbId = dbId,
					IsStartTrace = isStartTrace
				};
				// For the very first row previousTime is DateTime.MinValue, so this interval is
				// meaningless. That row is skipped below and only serves as the baseline for the
				// next row's interval.
				sample.TraceInterval = traceTime - previousTime;
				sample.IsComplete = true;
				bool isFirst = DiskContext.OrderAssistant(previousTime, DateTime.MinValue);
				previousTime = traceTime;
				// The float array is sized from the route's last hop number, and the byte buffer
				// is four bytes per float. The blob in column 3 is copied straight into the
				// floats, so its layout must match what InsertSample writes.
				float[] latencies = ToolbarScope.OrderAssistant(route.Hosts.LastHopNumber);
				byte[] buffer = PluginDictionary.OrderAssistant((int)MemoryContext.OrderAssistant(latencies) * 4);
				reader.GetBytes(3, 0L, buffer, 0, (int)ReferenceStream.OrderAssistant(buffer));
				Buffer.BlockCopy(buffer, 0, latencies, 0, (int)ReferenceStream.OrderAssistant(buffer));
				// A first latency equal to AssemblySettings.previousCaption marks a row written as
				// a start marker. It is not returned, and the next sample gets IsStartTrace.
				// previousTime has already moved to the marker's time.
				if (latencies[0] == AssemblySettings.previousCaption)
				{
					isStartTrace = true;
					continue;
				}
				if (isFirst)
				{
					isStartTrace = false;
					continue;
				}
				isStartTrace = false;
				try
				{
					list.Add(sample);
					// Blob entries are assigned to hops in the enumeration order of the route's
					// Hosts. This works because InsertSample writes HostLatencies.Values in that
					// same order.
					int index = 0;
					sample.HostLatencies.Capacity = (int)sample.OrderAssistant.Hosts.LastHopNumber;
					foreach (KeyValuePair<ushort, VectorList> current in sample.OrderAssistant.Hosts)
					{
						sample.HostLatencies[current.Key] = latencies[index];
						index++;
					}
				}
				catch (ArgumentException)
				{
				}
			}
			return list;
		}

		/// <summary>
		/// Loads samples for [start, end] into the template under a lock on it, reading from the
		/// database only what the already-loaded range does not cover. It does nothing when
		/// persistence is off.
		/// </summary>
		public void GenerateActivity(TemplateDesigner template, Hosts hosts, DateTime start, DateTime end, int extraSamplesBefore, int maxSamples)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}
			lock (template)
			{
				DateTime loadStart = start;
				DateTime loadEnd = end;
				// With a loaded range present, the request is clamped toward the loaded bounds:
				// loadEnd moves to template.OrderAssistant, and loadStart moves to
				// NewestSampleLoadedTo, when the EditorEditor and DriveStack tests hold.
				if (HasSamplesLoaded(template))
				{
					if (EditorEditor.OrderAssistant(loadEnd, template.OrderAssistant))
					{
						loadEnd = template.OrderAssistant;
					}
					if (DriveStack.OrderAssistant(loadStart, template.NewestSampleLoadedTo))
					{
						loadStart = template.NewestSampleLoadedTo;
					}
				}
				bool needsLoad = !HasSamplesLoaded(template) || EditorEditor.OrderAssistant(loadStart, template.OrderAssistant) || DriveStack.OrderAssistant(loadEnd, template.NewestSampleLoadedTo);
				if (!needsLoad)
				{
					// A negative search result is treated as the complement of an insertion point,
					// and minus one gives the last sample before end. For example, -2 gives index
					// 0, which means one sample up to end. With extraSamplesBefore = 2 that is too
					// few, so a load is forced.
					int index = template.SampleSets.ListProject(end);
					if (index < 0)
					{
						index = ~index - 1;
					}
					if (index + 1 < extraSamplesBefore)
					{
						needsLoad = true;
					}
				}
				if (needsLoad)
				{
					// When the template's loaded bound is not the MaxValue sentinel (per
					// AssemblyToken), loadEnd is also clamped to it before loading.
					if (AssemblyToken.OrderAssistant(template.OrderAssistant, DateTime.MaxValue))
					{
						if (DriveStack.OrderAssistant(loadEnd, template.OrderAssistant))
						{
							loadEnd = template.OrderAssistant;
						}
					}
					// Samples are read on a connection from the wrapper and then handed to
					// ReduceNetwork(template, samples) while the template lock is still held.
					List<ClientDictionary> samples = database.OrderAssistant<List<ClientDictionary>>((SQLiteConnection connection) => LoadSamples(template, hosts, loadStart, loadEnd, extraSamplesBefore, maxSamples, connection));
					ReduceNetwork(template, samples);
				}
			}
		}

		/// <summary>
		/// Expects columns in the order row id, address, host name, alias, HostID. The alias goes
		/// through ToolboxQueue.OrderAssistant on the raw value instead of GetString.
		/// </summary>
		private VectorList ReadHost(SQLiteDataReader reader)
		{
			int dbId = reader.GetInt32(0);
			string ipAddress = reader.GetString(1);
			string hostName = reader.GetString(2);
			string aliasName = ToolboxQueue.OrderAssistant(reader.GetValue(3));
			int hostId = reader.GetInt32(4);
			return new VectorList(hostName, ipAddress, aliasName)
			{
				DbId = dbId,
				HostID = hostId
			};
		}

		/// <summary>
		/// Writes the new row id back to the host. InsertRoute binds host.DbId, so hosts must be
		/// inserted before the routes that use them.
		/// </summary>
		private void InsertHost(Context insert, VectorList host)
		{
			insert.SessionParam.Value = DbID;
			insert.IPParam.Value = host.IPAddress.ToString();
			insert.DNSParam.Value = host.HostName;
			insert.DescriptionParam.Value = host.AliasName;
			insert.HostIDParam.Value = host.HostID;
			host.DbId = insert.ProcessNetwork();
		}

		/// <summary>
		/// Inserts the route row, stores its new id, then writes one route-host row per hop. A hop
		/// whose host was never saved would be linked to id 0.
		/// </summary>
		private void InsertRoute(ClientConverter insertRoute, QueueCollection insertRouteHost, ResourceLayout route)
		{
			insertRoute.SessionParam.Value = DbID;
			insertRoute.PopularityParam.Value = route.OrderAssistant;
			route.DbId = insertRoute.ProcessNetwork();
			foreach (KeyValuePair<ushort, VectorList> item in route.Hosts)
			{
				ushort hop = item.Key;
				VectorList host = item.Value;
				insertRouteHost.RouteParam.Value = route.DbId;
				insertRouteHost.HostParam.Value = host.DbId;
				insertRouteHost.HopParam.Value = (int)hop;
				insertRouteHost.ProcessNetwork();
			}
		}

		/// <summary>
		/// Clears PopularityUpdated so DisconnectXmlFile does not write the same popularity again.
		/// </summary>
		private void UpdateRoutePopularity(StreamType update, ResourceLayout route)
		{
			update.IDParam.Value = route.DbId;
			update.PopularityParam.Value = route.OrderAssistant;
			update.ProcessNetwork();
			route.PopularityUpdated = false;
		}

		/// <summary>
		/// Writes one sample and returns its new row id. When the sample starts a trace, a marker
		/// row is written first, one TraceInterval earlier, with every latency set to
		/// AssemblySettings.previousCaption. For example, a sample at 65 s with a 5 s interval gets
		/// a marker at 60 s. If the TreeNodeConverter and EditorEditor tests place that marker
		/// against lastSavedSample, the marker moves to 1 ms after lastSavedSample.
		/// </summary>
		private long InsertSample(TemplateDesigner template, FunctionDesigner insert, SQLiteCommand command, ClientDictionary sample)
		{
			if (sample.IsStartTrace)
			{
				ClientDictionary startSample = new ClientDictionary(sample.OrderAssistant)
				{
					TraceDatime = sample.TraceDatime.Subtract(sample.TraceInterval),
					TraceInterval = sample.TraceInterval,
					IsComplete = true
				};
				if (lastSavedSample != null && TreeNodeConverter.OrderAssistant(startSample.TraceDatime, lastSavedSample.TraceDatime) && EditorEditor.OrderAssistant(lastSavedSample.TraceDatime, sample.TraceDatime))
				{
					startSample.TraceDatime = lastSavedSample.TraceDatime.AddMilliseconds(1.0);
				}
				foreach (KeyValuePair<ushort, VectorList> host in startSample.OrderAssistant.Hosts)
				{
					startSample.HostLatencies[host.Key] = AssemblySettings.previousCaption;
				}
				InsertSample(template, insert, command, startSample);
			}
			insert.SessionParam.Value = DbID;
			// The route must already have a row id. EnsureRouteSaved throws with this context
			// otherwise.
			EnsureRouteSaved(sample.OrderAssistant, PluginSet.OrderAssistant(27485));
			insert.RouteParam.Value = sample.OrderAssistant.DbId;
			insert.DateTimeParam.Value = EditorLayout.OrderAssistant(sample.TraceDatime);
			// The blob is four bytes per latency, in HostLatencies.Values order, which LoadSamples
			// reads back hop by hop.
			int count = sample.HostLatencies.Count;
			byte[] bytes = PluginDictionary.OrderAssistant(count * 4);
			Buffer.BlockCopy(sample.HostLatencies.Values.ToArray(), 0, bytes, 0, count * 4);
			insert.LatenciesParam.Value = bytes;
			sample.DbId = insert.ProcessNetwork();
			// Updated for markers too, since they go through this same method.
			lastSavedSample = sample;
			return sample.DbId;
		}

		/// <summary>
		/// Throws when the route has no row id. The message carries the caller's context,
		/// IsComplete and RouteId.
		/// </summary>
		private void EnsureRouteSaved(ResourceLayout route, string context)
		{
			if (route.DbId == 0)
			{
				throw new Exception(string.Format(PluginSet.OrderAssistant(27526), context, route.IsComplete, route.RouteId));
			}
		}

		/// <summary>
		/// Saves every unsaved host, then route, then complete sample, in one transaction,
		/// reporting progress over all three lists. A null progressInfo gives a default token that
		/// is never cancelled. On cancellation, the work done so far is committed, any commit error
		/// is ignored, and the callback returns. owner.RemoveOptions still runs afterwards.
		/// </summary>
		public void DisconnectNetwork(TemplateDesigner template, Hosts hosts, ProgressInfo progressInfo)
		{
			NoEntitiesInserted = false;
			InsertSession(template, hosts);
			CancellationToken cancelToken = (progressInfo?.CancelTokenSource.Token).GetValueOrDefault();
			// Progress runs over hosts plus routes plus samples. For example, with a total of 250,
			// each item adds 0.4%, so a report (1.2%) goes out after every third item.
			float total = 0f;
			total += (float)hosts.Count;
			total += (float)template.Routes.Values.Count;
			total += (float)template.SampleSets.Count;
			float done = 0f;
			float reported = 0f;
			database.AllocateOutline(delegate(SQLiteConnection connection)
			{
				SQLiteTransaction transaction = connection.BeginTransaction();
				try
				{
					using (Context insertHost = new Context(connection, transaction))
					{
						VectorList[] hostList = hosts.GetHostsCopy();
						for (int i = 0; i < hostList.Length; i++)
						{
							VectorList host = hostList[i];
							if (host.DbId == 0)
							{
								InsertHost(insertHost, host);
							}
							if (cancelToken.IsCancellationRequested)
							{
								try
								{
									transaction.Commit();
								}
								catch
								{
								}
								return;
							}
							done += 1f;
							if (done / total - reported >= 0.01f)
							{
								reported = done / total;
								progressInfo?.UpdateProgress(reported * 100f, ActionQueue.filterAvailable);
							}
						}
					}
					using (ClientConverter insertRoute = new ClientConverter(connection, transaction))
					using (QueueCollection insertRouteHost = new QueueCollection(connection, transaction))
					{
						foreach (ResourceLayout route in template.Routes.Values)
						{
							if (route.DbId == 0)
							{
								InsertRoute(insertRoute, insertRouteHost, route);
							}
							if (cancelToken.IsCancellationRequested)
							{
								try
								{
									transaction.Commit();
								}
								catch
								{
								}
								return;
							}
							done += 1f;
							if (done / total - reported >= 0.01f)
							{
								reported = done / total;
								progressInfo?.UpdateProgress(reported * 100f, ActionQueue.filterAvailable);
							}
						}
					}
					using (SQLiteCommand command = connection.CreateCommand())
					using (FunctionDesigner insertSample = new FunctionDesigner(connection, transaction))
					{
						// Only samples that are complete and have no row id are written.
						// Already-saved samples still count toward progress.
						IList<ClientDictionary> samples = ((NetworkResolver<DateTime, ClientDictionary>)template.SampleSets).ListProject;
						foreach (ClientDictionary sample in samples)
						{
							if (sample.IsComplete && sample.DbId == 0)
							{
								InsertSample(template, insertSample, command, sample);
							}
							if (cancelToken.IsCancellationRequested)
							{
								try
								{
									transaction.Commit();
								}
								catch
								{
								}
								return;
							}
							done += 1f;
							if (done / total - reported >= 0.01f)
							{
								reported = done / total;
								progressInfo?.UpdateProgress(reported * 100f, ActionQueue.filterAvailable);
							}
						}
					}
					transaction.Commit();
				}
				finally
				{
					// Disposing a transaction that was never committed, as when an insert throws,
					// rolls back everything written in this callback.
					if (transaction != null)
					{
						((IDisposable)transaction).Dispose();
					}
				}
			});
			owner.RemoveOptions();
		}

		/// <summary>
		/// Updates a saved comment (ID &gt; 0) or inserts a new one and stores its row id. It does
		/// nothing when persistence is off and throws when the session has no row.
		/// </summary>
		public void TestResource(StoreQueue comment)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}
			if (!ProcessNetwork)
			{
				throw new SessionHasNotBeenPersistedException(PluginSet.OrderAssistant(27694));
			}
			database.AllocateOutline(delegate(SQLiteConnection connection)
			{
				if (comment.ID > 0)
				{
					using AssistantScope update = new AssistantScope(connection, DeviceHelper.filterAvailable);
					update.IDParam.Value = comment.ID;
					update.ContentsParam.Value = comment.Contents;
					update.ProcessNetwork();
				}
				else
				{
					using DialogSerializer insert = new DialogSerializer(connection, DeviceHelper.filterAvailable);
					insert.DateParam.Value = EditorLayout.OrderAssistant(comment.Date);
					insert.SessionIDParam.Value = DbID;
					insert.ContentsParam.Value = comment.Contents;
					comment.ID = insert.ProcessNetwork();
				}
			});
		}

		/// <summary>
		/// Runs a single statement with id bound as its only parameter. It does nothing when
		/// persistence is off and throws when the session has no row.
		/// </summary>
		public void SelectAddin(int id)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}
			if (!ProcessNetwork)
			{
				throw new SessionHasNotBeenPersistedException(PluginSet.OrderAssistant(27723));
			}
			database.AllocateOutline(delegate(SQLiteConnection connection)
			{
				using SQLiteCommand command = connection.CreateCommand();
				command.CommandText = PluginSet.OrderAssistant(111333);
				command.Parameters.Add(PluginSet.OrderAssistant(19598), DbType.Int32).Value = id;
				command.ExecuteNonQuery();
			});
		}

		/// <summary>
		/// Deletes the session's samples between start and end. If any rows went, it writes a
		/// marker sample after the row found for end, unless that row is itself a marker. The
		/// marker makes LoadSamples flag the following sample as a trace start.
		/// </summary>
		public void ListForm(TemplateDesigner template, Hosts hosts, DateTime start, DateTime end)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}
			if (!ProcessNetwork)
			{
				throw new SessionHasNotBeenPersistedException(PluginSet.OrderAssistant(27750));
			}
			database.AllocateOutline(delegate(SQLiteConnection connection)
			{
				int deleted = 0;
				using (SQLiteCommand command = connection.CreateCommand())
				{
					command.CommandText = PluginSet.OrderAssistant(111404);
					command.Parameters.AddWithValue(PluginSet.OrderAssistant(22241), DbID);
					command.Parameters.AddWithValue(PluginSet.OrderAssistant(24012), EditorLayout.OrderAssistant(start));
					command.Parameters.AddWithValue(PluginSet.OrderAssistant(24033), EditorLayout.OrderAssistant(end));
					deleted = command.ExecuteNonQuery();
				}
				if (deleted > 0)
				{
					ResourceLayout route = ImageInvoker.filterAvailable;
					DateTime sampleTime;
					using (SQLiteCommand command = connection.CreateCommand())
					{
						command.CommandText = PluginSet.OrderAssistant(111590);
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(22241), DbID);
						command.Parameters.AddWithValue(PluginSet.OrderAssistant(111850), EditorLayout.OrderAssistant(end));
						using (SQLiteDataReader reader = command.ExecuteReader())
						{
							if (!reader.Read())
							{
								// No row after the deletion means no marker is written, but the
								// deletion stays.
								return;
							}
							sampleTime = EditorLayout.ProcessNetwork(reader.GetInt64(1));
							int routeDbId = reader.GetInt32(3);
							ResourceLayout knownRoute = template.Routes.OrderAssistant(routeDbId);
							if (knownRoute != null)
							{
								route = knownRoute;
								EnsureRouteSaved(route, PluginSet.OrderAssistant(111869));
							}
							else
							{
								ResourceLayout loadedRoute = LoadRoute(template, hosts, routeDbId, connection);
								if (loadedRoute == null)
								{
									throw new Exception(string.Format(PluginSet.OrderAssistant(111906), routeDbId));
								}
								EnsureRouteSaved(loadedRoute, PluginSet.OrderAssistant(112017));
								route = loadedRoute;
							}
							if (route == null || route.Hosts.LastHopNumber == 0)
							{
								throw new Exception(PluginSet.OrderAssistant(112054));
							}
							EnsureRouteSaved(route, PluginSet.OrderAssistant(112165));
							float[] latencies = ToolbarScope.OrderAssistant(route.Hosts.LastHopNumber);
							byte[] buffer = PluginDictionary.OrderAssistant((int)MemoryContext.OrderAssistant(latencies) * 4);
							reader.GetBytes(2, 0L, buffer, 0, (int)ReferenceStream.OrderAssistant(buffer));
							Buffer.BlockCopy(buffer, 0, latencies, 0, (int)ReferenceStream.OrderAssistant(buffer));
							if (latencies[0] == AssemblySettings.previousCaption)
							{
								return;
							}
						}
					}
					// The marker time comes from EditorHelper.OrderAssistant applied to the found
					// row's time and 2.5 seconds. Every hop of the row's route gets the marker
					// latency value.
					DateTime markerTime = EditorHelper.OrderAssistant(sampleTime, TimeSpan.FromSeconds(2.5));
					ClientDictionary marker = new ClientDictionary(route)
					{
						TraceDatime = markerTime
					};
					foreach (KeyValuePair<ushort, VectorList> host in marker.OrderAssistant.Hosts)
					{
						marker.HostLatencies[host.Key] = AssemblySettings.previousCaption;
					}
					using (FunctionDesigner insert = new FunctionDesigner(connection, DeviceHelper.filterAvailable))
					{
						insert.SessionParam.Value = DbID;
						EnsureRouteSaved(route, PluginSet.OrderAssistant(112202));
						insert.RouteParam.Value = route.DbId;
						insert.DateTimeParam.Value = EditorLayout.OrderAssistant(markerTime);
						int count = marker.HostLatencies.Count;
						byte[] bytes = PluginDictionary.OrderAssistant(count * 4);
						Buffer.BlockCopy(marker.HostLatencies.Values.ToArray(), 0, bytes, 0, count * 4);
						insert.LatenciesParam.Value = bytes;
						marker.DbId = insert.ProcessNetwork();
					}
				}
			});
		}

		/// <summary>
		/// Saves one new sample. The session row is created first if needed, then sampleWriter runs
		/// the callback: unsaved hosts on the sample's route, then the route itself (or just its
		/// popularity if it changed), then the sample through InsertSample. This order makes the
		/// host and route ids exist before they are bound.
		/// </summary>
		public void DisconnectXmlFile(ClientDictionary sample, TemplateDesigner template, Hosts hosts)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}
			bool sessionInserted = InsertSession(template, hosts);
			sampleWriter(delegate(SQLiteConnection connection, SQLiteTransaction transaction)
			{
				using SQLiteCommand command = connection.CreateCommand();
				using (Context insertHost = new Context(connection, transaction))
				{
					foreach (KeyValuePair<ushort, VectorList> host in sample.OrderAssistant.Hosts)
					{
						if (host.Value.DbId == 0)
						{
							InsertHost(insertHost, host.Value);
						}
					}
				}
				if (sample.OrderAssistant.DbId == 0)
				{
					using ClientConverter insertRoute = new ClientConverter(connection, transaction);
					using QueueCollection insertRouteHost = new QueueCollection(connection, transaction);
					InsertRoute(insertRoute, insertRouteHost, sample.OrderAssistant);
				}
				else if (sample.OrderAssistant.PopularityUpdated)
				{
					using StreamType update = new StreamType(connection, transaction);
					UpdateRoutePopularity(update, sample.OrderAssistant);
				}
				using FunctionDesigner insertSample = new FunctionDesigner(connection, transaction);
				InsertSample(template, insertSample, command, sample);
			}, this, sessionInserted);
		}

		/// <summary>
		/// Rewrites the host row matching host.DbId with its current address, names and HostID.
		/// </summary>
		public void ExitXmlFile(VectorList host)
		{
			if (!IsPersistenceEnabled)
			{
				return;
			}
			if (!ProcessNetwork)
			{
				throw new SessionHasNotBeenPersistedException(PluginSet.OrderAssistant(27785));
			}
			database.AllocateOutline(delegate(SQLiteConnection connection)
			{
				using Drive update = new Drive(connection, DeviceHelper.filterAvailable);
				update.IDParam.Value = host.DbId;
				update.IPParam.Value = host.IPAddress.ToString();
				update.DNSParam.Value = host.HostName;
				update.DescriptionParam.Value = host.AliasName;
				update.HostIDParam.Value = host.HostID;
				update.ProcessNetwork();
			});
		}

		/// <summary>
		/// The owner receives the id before it is cleared. Afterwards ProcessNetwork is false and
		/// InsertSession may create a new row.
		/// </summary>
		public void EnableDialog()
		{
			owner.ListForm(DbID);
			DbID = 0;
		}

		/// <summary>
		/// The mode is kept in memory even when nothing is written. The database row is updated
		/// only for a persisted session.
		/// </summary>
		public void RemoveOptions(SessionPersistenceMode mode)
		{
			PersistenceMode = mode;
			if (IsPersistenceEnabled && ProcessNetwork)
			{
				database.AllocateOutline(SavePersistenceMode);
			}
		}

		/// <summary>
		/// Same pattern as RemoveOptions, for the DNS mode.
		/// </summary>
		public void LoadPciture(Seldevel.Controller.DynamicDnsMode mode)
		{
			DynamicDnsMode = mode;
			if (IsPersistenceEnabled && ProcessNetwork)
			{
				database.AllocateOutline(SaveDynamicDnsMode);
			}
		}

		/// <summary>
		/// Updates only the stored address, and only for a host that already has a row id.
		/// </summary>
		public void CloseToolbar(VectorList host)
		{
			if (IsPersistenceEnabled && ProcessNetwork)
			{
				database.AllocateOutline(delegate(SQLiteConnection connection)
				{
					if (host.DbId != 0)
					{
						using PartitionEventArgs update = new PartitionEventArgs(connection, DeviceHelper.filterAvailable);
						update.IDParam.Value = host.DbId;
						update.IPParam.Value = host.IPAddress.ToString();
						update.ProcessNetwork();
					}
				});
			}
		}

		/// <summary>
		/// Saves the current target host if it has no row id, then writes its id onto the session
		/// row.
		/// </summary>
		public void CheckBuilder(Hosts hosts)
		{
			if (IsPersistenceEnabled && ProcessNetwork)
			{
				database.AllocateOutline(delegate(SQLiteConnection connection)
				{
					if (hosts.TargetHost.DbId == 0)
					{
						using Context insertHost = new Context(connection, DeviceHelper.filterAvailable);
						InsertHost(insertHost, hosts.TargetHost);
					}
					using SQLiteCommand command = connection.CreateCommand();
					command.CommandText = PluginSet.OrderAssistant(112239);
					command.Parameters.AddWithValue(PluginSet.OrderAssistant(112366), hosts.TargetHost.DbId);
					command.Parameters.AddWithValue(PluginSet.OrderAssistant(27983), DbID);
					command.ExecuteNonQuery();
				});
			}
		}

		/// <summary>
		/// Returns the route of the session's sample found for time. The scalar query yields null
		/// when there is none, and ImageInvoker.filterAvailable is returned then. Otherwise the
		/// route comes from template.Routes or LoadRoute, and LoadRoute may return null. The method
		/// returns null outright when persistence is off.
		/// </summary>
		public ResourceLayout FormatIcon(TemplateDesigner template, Hosts hosts, DateTime time)
		{
			if (!IsPersistenceEnabled)
			{
				return null;
			}
			return database.OrderAssistant<ResourceLayout>(delegate(SQLiteConnection connection)
			{
				using DockingPaneEventArgs query = new DockingPaneEventArgs(connection, DeviceHelper.filterAvailable);
				query.SessionParam.Value = DbID;
				query.Timestamp.Value = EditorLayout.OrderAssistant(time);
				object result = query.est();
				if (result == null)
				{
					return ImageInvoker.filterAvailable;
				}
				int routeDbId = Convert.ToInt32(result);
				ResourceLayout route = template.Routes.OrderAssistant(routeDbId);
				if (route != null)
				{
					return route;
				}
				return LoadRoute(template, hosts, routeDbId, connection);
			});
		}

		private static int CompareByTraceTime(ClientDictionary first, ClientDictionary second)
		{
			return first.TraceDatime.CompareTo(second.TraceDatime);
		}

		/// <summary>
		/// Same statement and parameters InsertSession uses for the persistence mode, run here for
		/// an existing row.
		/// </summary>
		private void SavePersistenceMode(SQLiteConnection connection)
		{
			using SQLiteCommand command = connection.CreateCommand();
			command.CommandText = PluginSet.OrderAssistant(27806);
			command.Parameters.AddWithValue(PluginSet.OrderAssistant(27950), (int)PersistenceMode);
			command.Parameters.AddWithValue(PluginSet.OrderAssistant(27983), DbID);
			command.ExecuteNonQuery();
		}

		/// <summary>
		/// Same statement InsertSession uses for the DNS mode, run here for an existing row.
		/// </summary>
		private void SaveDynamicDnsMode(SQLiteConnection connection)
		{
			using SQLiteCommand command = connection.CreateCommand();
			command.CommandText = PluginSet.OrderAssistant(27994);
			command.Parameters.AddWithValue(PluginSet.OrderAssistant(28134), (int)DynamicDnsMode);
			command.Parameters.AddWithValue(PluginSet.OrderAssistant(27983), DbID);
			command.ExecuteNonQuery();
		}
	}
}
