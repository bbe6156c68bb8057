/*
 * Stores latency measurements for a session in SQLite across three tables, latency_client,
 * latency_host and latency_stats_session, and reads them back for one host and time window. Every
 * database call is handed as a delegate over a SQLiteConnection to the injected
 * FunctionSerializer, so WindowStream holds no connection of its own. Writing or deleting a
 * session first drops its entry from an in-memory cache and raises SessionCleared. That event
 * tells each ProjectTree made by CheckPlugin for that session to empty its per-host cache, so its
 * later reads query the database again.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Collections.Concurrent;

namespace IxdaRex
{	
	/// <summary>
	/// Event data naming the session whose cached data was dropped; handlers attached in
	/// CheckPlugin compare it with their own session id.
	/// </summary>
	public sealed class ComponentResolver : EventArgs
	{
		public int SessionDbId { set;get; }
	}

	public sealed class WindowStream : GroupSite, TextFileSettings
	{		
		/// <summary>
		/// Receives every query and write as a delegate over a connection: IncreaseConfig is used
		/// where a result comes back, CopyResource where none does.
		/// </summary>
		readonly FunctionSerializer<SQLiteConnection>	connectionQueue;
		/// <summary>
		/// Called only from the outer catch in EnableFunction; the deletes in IncreaseConfig roll
		/// back and swallow their errors instead.
		/// </summary>
		readonly Action<Exception>							exceptionHandler;
		/// <summary>
		/// Keyed by session database id; ClearSession removes entries and CopyResource reads them.
		/// </summary>
		readonly ConcurrentDictionary<int, ProjectAttribute> sessionCache = new ConcurrentDictionary<int, ProjectAttribute> ();

		public WindowStream (FunctionSerializer<SQLiteConnection> queue, Action<Exception> exception)
		{
			connectionQueue	  = queue;
			exceptionHandler = exception;
		}

		/// <summary>
		/// Private, so only the handlers attached through CheckPlugin receive it.
		/// </summary>
		event EventHandler<ComponentResolver> SessionCleared;

		/// <summary>
		/// The cached entry is removed before handlers are notified, so a handler that reads back
		/// through CopyResource already finds it gone; an absent id is simply ignored by TryRemove.
		/// </summary>
		private void ClearSession (int sessionId) {
			ProjectAttribute session;
			sessionCache.TryRemove (sessionId, out session);

			if (SessionCleared != null) {
				SessionCleared (this, new ComponentResolver { SessionDbId = sessionId });
			}
		}

		/// <summary>
		/// Deletes every stored record of the session in one transaction after clearing the caches;
		/// the work is passed to connectionQueue, so the caller gets no result or error back, and
		/// any exception rolls the transaction back and is swallowed.
		/// </summary>
		public void IncreaseConfig (int sessionId)
		{
			ClearSession (sessionId);

			connectionQueue.CopyResource (c =>  {
				using(var t = c.BeginTransaction ()){
					try {
						using (var command = c.CreateCommand ()) {
							command.Transaction = t;
							var sessionIdParam 			= command.Parameters.AddWithValue ("@sessionId"				, sessionId);

							// Stats rows go first because their ids are found through the
							// session's client and host rows; deleting those rows first would
							// leave the matching stats rows behind.
							const string deleteForSession = @"WITH latency_stats AS 
								(
									SELECT update_id FROM latency_stats_session WHERE session_id = @sessionId
									UNION ALL
									SELECT latency_id FROM latency_client WHERE session_id = @sessionId
									UNION ALL
									SELECT latency_id FROM latency_host   WHERE session_id = @sessionId
								) DELETE FROM latency_stats_session WHERE update_id IN latency_stats;";

							command.CommandText = deleteForSession;
							var stats =	command.ExecuteNonQuery ();

							const string delete_client_latency_for_sessions =
								"DELETE FROM latency_client WHERE session_id = @sessionId;";
							command.CommandText = delete_client_latency_for_sessions;
							var d = command.ExecuteNonQuery ();
							
							const string delete_host_latency_for_sessions =
								"DELETE FROM latency_host WHERE session_id = @sessionId;";
							command.CommandText = delete_host_latency_for_sessions;
							var e = command.ExecuteNonQuery ();

							// Commit comes only after all three deletes succeed, so a failure part
							// way keeps none of them.
							t.Commit ();
						}
					} catch { t.Rollback (); }		
				}
			});
		}
		
		/// <summary>
		/// Maps each reader row into a MenuItemTable; ordinals are looked up by column name on
		/// every row, so column order in the SELECT does not matter, and a reader with no rows
		/// gives an empty list. Integer columns are read as 64-bit and narrowed to int.
		/// </summary>
		List<MenuEditor> ReadDataPoints (System.Data.Common.DbDataReader reader)
		{
			var items = new List<MenuEditor>();

			while (reader.Read()) {
				var latencyAverageIdx	= reader.GetOrdinal("latency_average");
				var latencyMinIdx		= reader.GetOrdinal("latency_minimum");
				var latencyMaxIdx		= reader.GetOrdinal("latency_maximum");
				var sentCountIdx		= reader.GetOrdinal("sent_count");
				var lostCountIdx		= reader.GetOrdinal("lost_count");
				var hostIdIdx			= reader.GetOrdinal("host_dbId");
				var jitterIdx			= reader.GetOrdinal("jitter");
				var hasStartStopIdx		= reader.GetOrdinal("has_start_stop");
				var hasNonParticipatingIdx = reader.GetOrdinal("has_non_participating");
				var timestampIdx		= reader.GetOrdinal("timestamp");
				
				// Timestamps are written through ConnectionConverter.IncreaseConfig and read back
				// here through ConnectionConverter.RebuildControl from the stored 64-bit value.
				var row = new MenuItemTable	{ 	
					LatencyAverage	= reader.GetFloat(latencyAverageIdx),
					LatencyMinimum	= reader.GetFloat(latencyMinIdx),
					LatencyMaximum	= reader.GetFloat(latencyMaxIdx),
					SentCount		= (int)reader.GetInt64(sentCountIdx),
					LostCount		= (int)reader.GetInt64(lostCountIdx),
					HostDbId		= (int)reader.GetInt64(hostIdIdx),
					Jitter			= reader.GetFloat(jitterIdx),
					HasStartStop	= reader.GetBoolean(hasStartStopIdx),
					HasNonParticipating	= reader.GetBoolean(hasNonParticipatingIdx),
					Timestamp		= ConnectionConverter.RebuildControl(reader.GetInt64(timestampIdx))
				};
				
				items.Add(row);
			}
			
			return items;
		}

		/// <summary>
		/// Returns stats rows whose ids appear among client or host rows timestamped between start
		/// and end, both ends inclusive through BETWEEN, ordered by id. Rows where every sent probe
		/// was lost are dropped: sent 10 with lost 10 is excluded, sent 10 with lost 3 is kept. The
		/// list is whatever connectionQueue.IncreaseConfig hands back from the delegate.
		/// </summary>
		public List<MenuEditor> RebuildControl (int sessionId, int hostId, DateTime start, DateTime end)
		{
			return connectionQueue.IncreaseConfig (c => {
				
				using(var command = c.CreateCommand ()){
					
					command.CommandText = @"SELECT latency_average, 
					    sent_count, 
					    lost_count, 
					    latency_minimum, 
					    latency_maximum, 
					    host_dbId, 
					    latency_stats_session.timestamp, 
					    jitter, 
					    has_start_stop, 
					    has_non_participating
					  FROM latency_stats_session 
					  INNER JOIN (
						SELECT latency_id FROM latency_client 
						WHERE timestamp BETWEEN @start AND @end
						UNION ALL
						SELECT latency_id FROM latency_host 
						WHERE timestamp BETWEEN @start AND @end
					  ) x ON latency_id = update_id
					  WHERE latency_stats_session.session_id = @hostId AND lost_count != sent_count
					  ORDER BY latency_id ASC";
						  
					// The bounds go through the same ConnectionConverter.IncreaseConfig used when
					// timestamps are written, so BETWEEN compares like values.
					var startParam 		= command.Parameters.AddWithValue ("@start"			, ConnectionConverter.IncreaseConfig (start));
					var endParam 		= command.Parameters.AddWithValue ("@end"			, ConnectionConverter.IncreaseConfig (end));
					var sIdParam 		= command.Parameters.AddWithValue ("@sessionId"		, sessionId);
					var hIdParam 		= command.Parameters.AddWithValue ("@hostId"		, hostId);
					
					// The reader is disposed only after ReadDataPoints has copied all rows into
					// the list.
					using(var reader = command.ExecuteReader()) {
						return ReadDataPoints (reader);
					}
				}
			});
		}

		public ProjectAttribute CopyResource (int sessionDbId)
		{
			// Nothing is cached until a session's aggregation is known; callers then aggregate
			// the session again.
			ProjectAttribute cached;
			// Gives the cached entry, or the type's default when the id is absent or was cleared.
			sessionCache.TryGetValue (sessionDbId, out cached);
			return cached;
		}

		/// <summary>
		/// Finds, for the host, the smallest absolute gap between latencyMs and the stored latency
		/// values. The TimeSpan is truncated to whole milliseconds, so 12.9 ms becomes 12. Returns
		/// null only when the scalar result is null.
		/// </summary>
		public int? PublishReference (SQLiteConnection c, int hostId, TimeSpan latency)
		{
			var latencyMs = (int)latency.TotalMilliseconds;
			using (var cmd 	= c.CreateCommand()) {
				cmd.CommandText = 	@"SELECT MIN(ABS(@latencyMs - latency))
										FROM latency_stats_session
										WHERE host_dbId = @hostId;";
				
				var hIdParam 		= cmd.Parameters.AddWithValue ("@hostId"		, hostId);
				var lmsParam 		= cmd.Parameters.AddWithValue ("@latencyMs"		, latencyMs);
				var exec 	= cmd.ExecuteScalar();	
				cmd.Parameters.Clear();
				return exec == null ? default(int?) : Convert.ToInt32(exec);	
			}
		}

		/// <summary>
		/// Variant that reuses the caller's command: its CommandText is overwritten and its
		/// parameters are cleared afterwards, so the same command can run the next query. The
		/// format argument adds nothing to the WHERE clause.
		/// </summary>
		public int PublishReference (SQLiteCommand c, int hostId, TimeSpan latency)
		{
			var latencyMs = (int)latency.TotalMilliseconds;
			c.CommandText = string.Format(@"SELECT MIN(ABS(@latencyMs - latency))
									FROM latency_stats_session
									WHERE host_dbId = @hostId {0}
									LIMIT 1;",
									@"");
			var hIdParam 		= c.Parameters.AddWithValue ("@hostId"		, hostId);
			var lmsParam 		= c.Parameters.AddWithValue ("@latencyMs"		, latencyMs);
			var exec 	= Convert.ToInt32( c.ExecuteScalar() );
			c.Parameters.Clear();
			return exec;		
		}

		/// <summary>
		/// Writes each data point as one client row, one host row and one stats row inside a single
		/// transaction, after clearing the session's caches. The three commands are built once and
		/// reused, binding fresh parameters for each row and clearing them after executing. An
		/// exception that escapes the retries rolls the transaction back and goes to
		/// exceptionHandler.
		/// </summary>
		public void EnableFunction(int sessionId, DateTime start, TimeSpan timeSpan, IEnumerable<MenuEditor> dataPoints, IEnumerable<int> hostDbIds)
		{
			ClearSession(sessionId); 
			
			connectionQueue.CopyResource(c => {
	
				using (var t = c.BeginTransaction()) {
					try	{
						using(var clientCommand = c.CreateCommand ()) {
							
							clientCommand.Transaction = t;							
							const string insertClient = @"INSERT INTO latency_client (latency_id, session_id, timestamp, bytes)
														VALUES (@latencyId, @sessionId, @dataTimestamp, @bytes);";

							clientCommand.CommandText = insertClient;
							
							using(var hostCommand = c.CreateCommand ()) {
								
								hostCommand.Transaction = t;
								const string insertHostCommand	= @"INSERT INTO latency_host (latency_id, host_dbId, session_id, timestamp, success, latency)
								VALUES (@latencyId, @hostId, @sessionId, @dataTimestamp, @success, @latency);";
								hostCommand.CommandText = insertHostCommand;
								
								const string insertStatsCommand = @"INSERT INTO latency_stats_session
								(update_id, 
								session_id, 
								host_dbId, 
								latency_average, 
								jitter, 
								sent_count, 
								lost_count, 
								latency_maximum, 
								latency_minimum, 
								has_start_stop, 
								has_non_participating, 
								timestamp)
								VALUES 
								(@updateId, @sessionId, @hostId, @average, @jitter, @sentCount, @lostCount, @maxLat, @minLat, @hasStartStop, @hasNonParticipating, @dataTimestamp);";
								
								using(var statsCommand = c.CreateCommand ()) {
									
									statsCommand.Transaction = t;
									statsCommand.CommandText = insertStatsCommand;
									
									foreach(var dataPoint in dataPoints) {
										
										// The aggregates carry no raw responses, so each one is written as its
										// own single response.
										foreach(var hostResponse in new[] { dataPoint }) {
											
											var clientSessionId 			= clientCommand.Parameters.AddWithValue ("@sessionId"		, sessionId);
											var clientDataTimestamp 		= clientCommand.Parameters.AddWithValue ("@dataTimestamp"	, ConnectionConverter.IncreaseConfig (hostResponse.Timestamp));
											// The client row records no size, so bytes is always
											// 0.
											var clientBytes					= clientCommand.Parameters.AddWithValue ("@bytes"			, 0);												
											clientCommand.ExecuteNonQuery();	
											clientCommand.Parameters.Clear();
											
											var hostHostId 				= hostCommand.Parameters.AddWithValue ("@hostId"			, hostResponse.HostDbId);
											var hostSessionId 			= hostCommand.Parameters.AddWithValue ("@sessionId"			, sessionId);
											var hostDataTimestamp 		= hostCommand.Parameters.AddWithValue ("@dataTimestamp"		, ConnectionConverter.IncreaseConfig (hostResponse.Timestamp));
											// A negative average marks the response as failed, so
											// -1 gives success false; the latency is truncated to
											// int, so 12.7 becomes 12.
											var hostSuccess				= hostCommand.Parameters.AddWithValue ("@success"			, hostResponse.LatencyAverage >= 0);							
											var hostLatency				= hostCommand.Parameters.AddWithValue ("@latency"			, (int)hostResponse.LatencyAverage);
											hostCommand.ExecuteNonQuery();														
											// Up to three tries, 200 ms apart: the connection's
											// last inserted row id is bound as @latencyId and the
											// host insert runs again; when that id is not
											// positive, the closest-latency value from
											// PublishReference is used instead. If all three tries
											// throw, the loop ends and the remaining writes go on.
											for(int i = 0; i < 3; i++) {
												try {
													var rowId 		= c.LastInsertRowId;
													if (rowId > 0)
													{
														var update_id = hostCommand.Parameters.AddWithValue	("@latencyId"		, rowId);
														hostCommand.ExecuteNonQuery ();
													}
													else 
													{
														
														int latencyId = PublishReference (c, hostResponse.HostDbId, TimeSpan.FromMilliseconds (hostResponse.LatencyAverage)).Value;
															
														var update_id = hostCommand.Parameters.AddWithValue	("@latencyId"		, latencyId);
														hostCommand.ExecuteNonQuery ();	
													}
													break;
												} catch { System.Threading.Thread.Sleep(200); }
											}
											hostCommand.Parameters.Clear();
											
											// Each stats row takes its update id from the host row
											// just written and its figures from the data point.
											var statsUpdateId			= statsCommand.Parameters.AddWithValue ("@updateId"			, c.LastInsertRowId);
											var statsSessionId 			= statsCommand.Parameters.AddWithValue ("@sessionId"		, sessionId);
											var statsHostId				= statsCommand.Parameters.AddWithValue ("@hostId"			, dataPoint.HostDbId);
											var statsAverage 			= statsCommand.Parameters.AddWithValue ("@average"			, dataPoint.LatencyAverage);
											var statsJitter 			= statsCommand.Parameters.AddWithValue ("@jitter"			, dataPoint.Jitter);
											var statsSentCount 			= statsCommand.Parameters.AddWithValue ("@sentCount"		, dataPoint.SentCount);
											var statsLostCount			= statsCommand.Parameters.AddWithValue ("@lostCount"		, dataPoint.LostCount);
											var statsMaxLat 			= statsCommand.Parameters.AddWithValue ("@maxLat"			, dataPoint.LatencyMaximum);
											var statsMinLat 			= statsCommand.Parameters.AddWithValue ("@minLat"			, dataPoint.LatencyMinimum);
											var statsHasStartStop 		= statsCommand.Parameters.AddWithValue ("@hasStartStop"		, dataPoint.HasStartStop);
											var statsHasNonParticipating = statsCommand.Parameters.AddWithValue ("@hasNonParticipating", dataPoint.HasNonParticipating);
											var statsDataTimestamp 		= statsCommand.Parameters.AddWithValue ("@dataTimestamp"	, ConnectionConverter.IncreaseConfig (dataPoint.Timestamp));
											
											// The stats insert is tried up to three times, 200 ms
											// apart; a third failure is not rethrown.
											for(int i = 0; i < 3; i++) {
												try {
													statsCommand.ExecuteNonQuery();
													break;
												} catch { System.Threading.Thread.Sleep(200); }
											}
											statsCommand.Parameters.Clear();
										}
									}									
								}
							}
						}
						
						// Commit is tried up to three times, 200 ms apart, with each failure
						// written to debug output; if all three fail, no exception reaches the
						// outer catch.
						for(int i = 0; i < 3; i++) {
							try {
								t.Commit ();
								break;
								
							} catch { 
								Debug.WriteLine("Commit failed");
								System.Threading.Thread.Sleep(200); }
						}

					} catch (Exception x) {
						t.Rollback ();
						exceptionHandler(x);
					}
				}
			});		
		}

		/// <summary>
		/// Returns a ProjectTree for the session and subscribes it to SessionCleared, so clearing
		/// or rewriting that session through IncreaseConfig or EnableFunction empties its per-host
		/// cache; the id check ignores events for other sessions.
		/// </summary>
		public DomainScope CheckPlugin(int sessionDbId)
		{
			var p = new ProjectTree (sessionDbId, this);

			EventHandler<ComponentResolver> connChanged = (s, e) => {
				if(p.SessionDbId == e.SessionDbId) {
					p.IncreaseConfig ();
				}
			};

			SessionCleared += connChanged;

			return p;
		}

		/// <summary>
		/// Holds a list of data points together with the start and end of their time window.
		/// </summary>
		public sealed class DomainSet
		{
			public List<MenuEditor> DataPoints { get; set; }

			public DateTime Start { get; set; }

			public DateTime End { get; set; }
		}
	}
}
