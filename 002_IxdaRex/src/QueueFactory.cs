/*
 * Stores and loads alert settings through SQLite: conditions, actions, alerts, host-mask and
 * session-host bindings, and alert log entries. Each public method passes a callback to the
 * FunctionSerializer in managerMap, which supplies the SQLiteConnection. The overloads that take a
 * connection run the same statements on one the caller already holds, so several writes can share
 * it. Save methods insert when an object's ID is 0 and update otherwise, then write back the ID
 * returned by a follow-up scalar query. Loaders are iterators that map reader rows to objects by
 * column position, and every command text and parameter name comes from
 * BuilderResolver.IncreaseConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Seldevel.Alerts;
using System.Net.NetworkInformation;
using System.Data.SQLite;
using Newtonsoft.Json.Linq;

namespace IxdaRex
{
	public sealed partial class QueueFactory : DomainList
	{
		/// <summary>
		/// Source of connections: methods that return nothing hand it a callback through
		/// CopyResource, and methods that return data use IncreaseConfig with a callback that
		/// produces the result.
		/// </summary>
		private FunctionSerializer<SQLiteConnection> managerMap;
		private Action<System.Exception> onDatabaseError;

		/// <summary>
		/// Both arguments are stored as given with no null check, so a null managerMap only fails
		/// at the first database call.
		/// </summary>
		public QueueFactory(FunctionSerializer<SQLiteConnection> managerMap, Action<System.Exception> onDatabaseError)
		{
			this.managerMap = managerMap;
			this.onDatabaseError = onDatabaseError;
		}

		#region Save Configuration

		/// <summary>
		/// Insert or update the condition, actions and alert of a bundle
		/// </summary>
		/// <param name="bundle"></param>
		public void IncreaseConfig(AlertComponentConfigBundle bundle)
		{
			// All writes run in one callback, so the condition, actions and alert go through the
			// same connection, in the order the alert needs: the alert stores the IDs of the
			// condition and actions, and a new one only has its ID once it is saved.
			managerMap.CopyResource(connection =>
			{
				PublishReference(bundle.ConditionConfig, connection);
				foreach (var actionConfig in bundle.ActionConfigs)
					CheckPlugin(actionConfig, connection);

				// For a new condition, PublishReference has just set ID from the scalar query; an
				// existing one keeps its ID. Example: a new condition saved as 12 and actions
				// saved as 4 and 9 give ConditionID 12 and ActionIDs [4, 9].
				bundle.AlertConfig.ConditionID = bundle.ConditionConfig.ID;
				// ActionIDs is rebuilt from the bundle every time, so any IDs already on the alert
				// are replaced, and an empty ActionConfigs gives an empty list.
				bundle.AlertConfig.ActionIDs = bundle.ActionConfigs.Select(actionConfig => actionConfig.ID).ToList();
				EnableFunction(bundle.AlertConfig, connection);
			});
		}

		/// <summary>
		/// Insert or update HostMaskAlertBinding object
		/// </summary>
		/// <param name="HostMaskAlertBinding"></param>
		public void RebuildControl(
			HostMaskAlertBinding HostMaskAlertBinding)
		{
			// Opens its own callback. The body matches the overload that takes a connection, so
			// any change to command texts or parameters must be made in both.
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					// An ID of 0 marks an object that was never saved and selects the insert text
					// with no ID bound. Any other value selects the update text and binds the ID
					// under the name from key 34984, which every save and delete method here
					// shares.
					if (HostMaskAlertBinding.ID == 0)
						command.CommandText = BuilderResolver.IncreaseConfig(34560);
					else
					{
						command.CommandText = BuilderResolver.IncreaseConfig(34784);
						SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), HostMaskAlertBinding.ID);
					}

					SQLiteParameter alertIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34991), HostMaskAlertBinding.AlertID);
					// IPMask is stored as its ToString text, and GetHostMaskAlertBindingFromReader
					// turns column 2 back into a StoreTable, so the two forms must round-trip.
					SQLiteParameter ipMaskParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35008), HostMaskAlertBinding.IPMask.ToString());

					// Execute command to insert data or update data into database
					var r = command.ExecuteNonQuery();

					// Get the values of auto generated columns for new insert
					if (HostMaskAlertBinding.ID == 0)
					{
						// Clearing removes the bound values so the follow-up query runs with no
						// parameters.
						command.Parameters.Clear();

						command.CommandText = string.Format(BuilderResolver.IncreaseConfig(35023), BuilderResolver.IncreaseConfig(26571));
						// Convert.ToInt32 throws OverflowException for a scalar above
						// Int32.MaxValue, which leaves ID at 0 even though the row was written.
						// The two ID checks agree because nothing between them changes ID.
						HostMaskAlertBinding.ID = Convert.ToInt32(command.ExecuteScalar());
					}
				}
			});
		}
		/// <summary>
		/// Same insert-or-update on a connection the caller owns. Only the command is created and
		/// disposed here; the connection is neither closed nor disposed.
		/// </summary>
		public void RebuildControl(HostMaskAlertBinding HostMaskAlertBinding, SQLiteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				if (HostMaskAlertBinding.ID == 0)
					command.CommandText = BuilderResolver.IncreaseConfig(34560);
				else
				{
					command.CommandText = BuilderResolver.IncreaseConfig(34784);
					SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), HostMaskAlertBinding.ID);
				}

				SQLiteParameter alertIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34991), HostMaskAlertBinding.AlertID);
				SQLiteParameter ipMaskParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35008), HostMaskAlertBinding.IPMask.ToString());

				// Execute command to insert data or update data into database
				var r = command.ExecuteNonQuery();

				// Get the values of auto generated columns for new insert
				if (HostMaskAlertBinding.ID == 0)
				{
					command.Parameters.Clear();

					command.CommandText = string.Format(BuilderResolver.IncreaseConfig(35023), BuilderResolver.IncreaseConfig(26571));
					// Example: if the scalar query returns 17, ID becomes 17, so a second call
					// with the same object takes the update path instead of inserting again.
					HostMaskAlertBinding.ID = Convert.ToInt32(command.ExecuteScalar());
				}
			}
		}

		/// <summary>
		/// Insert or update SessionHostAlertBinding object 
		/// </summary>
		/// <param name="SessionHostAlertBinding"></param>
		public void CopyResource(
			SessionHostAlertBinding SessionHostAlertBinding)
		{
			// Opens its own callback and repeats the body of the connection overload below, so the
			// two must be kept in step.
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					if (SessionHostAlertBinding.ID == 0)
						command.CommandText = BuilderResolver.IncreaseConfig(35044);
					else
					{
						command.CommandText = BuilderResolver.IncreaseConfig(35240);
						// On the update path the ID is bound first, under the same parameter name
						// the other save methods use.
						command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), SessionHostAlertBinding.ID);
					}

					SQLiteParameter alertIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34991), SessionHostAlertBinding.AlertID);
					SQLiteParameter sessionIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35450), SessionHostAlertBinding.SessionID);
					// These values match the positional order used by
					// GetSessionHostAlertBindingFromReader: AlertID, SessionID as text, then
					// HostID.
					SQLiteParameter hostIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35471), SessionHostAlertBinding.HostID);

					// Execute command to insert data or update data into database
					var r = command.ExecuteNonQuery();

					// Get the values of auto generated columns for new insert
					if (SessionHostAlertBinding.ID == 0)
					{
						command.Parameters.Clear();

						command.CommandText = string.Format(BuilderResolver.IncreaseConfig(35023), BuilderResolver.IncreaseConfig(26571));
						SessionHostAlertBinding.ID = Convert.ToInt32(command.ExecuteScalar());
					}
				}
			});
		}
		/// <summary>
		/// Connection-sharing form, meant for calls made inside another callback, in the same way
		/// IncreaseConfig(bundle) uses the condition, action and alert overloads.
		/// </summary>
		public void CopyResource(SessionHostAlertBinding SessionHostAlertBinding, SQLiteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				if (SessionHostAlertBinding.ID == 0)
					command.CommandText = BuilderResolver.IncreaseConfig(35044);
				else
				{
					command.CommandText = BuilderResolver.IncreaseConfig(35240);
					command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), SessionHostAlertBinding.ID);
				}

				SQLiteParameter alertIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34991), SessionHostAlertBinding.AlertID);
				SQLiteParameter sessionIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35450), SessionHostAlertBinding.SessionID);
				SQLiteParameter hostIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35471), SessionHostAlertBinding.HostID);

				// Execute command to insert data or update data into database
				var r = command.ExecuteNonQuery();

				// Get the values of auto generated columns for new insert
				if (SessionHostAlertBinding.ID == 0)
				{
					command.Parameters.Clear();

					command.CommandText = string.Format(BuilderResolver.IncreaseConfig(35023), BuilderResolver.IncreaseConfig(26571));
					// After this assignment the object carries its row ID, and later saves with it
					// update the row.
					SessionHostAlertBinding.ID = Convert.ToInt32(command.ExecuteScalar());
				}
			}
		}

		/// <summary>
		/// Insert or update AlertConfig object
		/// </summary>
		/// <param name="AlertConfig"></param>
		public void EnableFunction(AlertConfig AlertConfig)
		{
			// Opens its own callback; the body is duplicated in the overload that
			// IncreaseConfig(bundle) uses.
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					if (AlertConfig.ID == 0)
						command.CommandText = BuilderResolver.IncreaseConfig(35486);
					else
					{
						command.CommandText = BuilderResolver.IncreaseConfig(35716);
						SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), AlertConfig.ID);
					}

					SQLiteParameter nameParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35996), AlertConfig.Name);
					SQLiteParameter conditionIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36007), AlertConfig.ConditionID);
					// ActionIDs is stored as one string joined with the separator from key 2661.
					// Example: [4, 9] becomes "4" + sep + "9", and an empty list becomes an empty
					// string. GetAlertConfigFromReader splits on the same key. A null ActionIDs
					// makes string.Join throw ArgumentNullException.
					SQLiteParameter actionIDsParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36032), string.Join(BuilderResolver.IncreaseConfig(2661), AlertConfig.ActionIDs));

					// Execute command to insert data or update data into database
					var r = command.ExecuteNonQuery();

					// Get the values of auto generated columns for new insert
					if (AlertConfig.ID == 0)
					{
						command.Parameters.Clear();

						command.CommandText = string.Format(BuilderResolver.IncreaseConfig(35023), BuilderResolver.IncreaseConfig(26571));
						AlertConfig.ID = Convert.ToInt32(command.ExecuteScalar());
					}
				}
			});
		}
		/// <summary>
		/// Called by IncreaseConfig(bundle) only after the condition and actions are saved, so
		/// ConditionID and ActionIDs already hold their row IDs.
		/// </summary>
		public void EnableFunction(AlertConfig AlertConfig, SQLiteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				if (AlertConfig.ID == 0)
					command.CommandText = BuilderResolver.IncreaseConfig(35486);
				else
				{
					command.CommandText = BuilderResolver.IncreaseConfig(35716);
					SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), AlertConfig.ID);
				}

				SQLiteParameter nameParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35996), AlertConfig.Name);
				SQLiteParameter conditionIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36007), AlertConfig.ConditionID);
				SQLiteParameter actionIDsParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36032), string.Join(BuilderResolver.IncreaseConfig(2661), AlertConfig.ActionIDs));

				// Execute command to insert data or update data into database
				var r = command.ExecuteNonQuery();

				// Get the values of auto generated columns for new insert
				if (AlertConfig.ID == 0)
				{
					command.Parameters.Clear();

					command.CommandText = string.Format(BuilderResolver.IncreaseConfig(35023), BuilderResolver.IncreaseConfig(26571));
					AlertConfig.ID = Convert.ToInt32(command.ExecuteScalar());
				}
			}
		}


		/// <summary>
		/// Insert or update AlertActionConfig object
		/// </summary>
		/// <param name="AlertActionConfig"></param>
		public void CheckPlugin(AlertActionConfig AlertActionConfig)
		{
			// Opens its own callback and mirrors the connection overload below.
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					if (AlertActionConfig.ID == 0)
						command.CommandText = BuilderResolver.IncreaseConfig(36053);
					else
					{
						command.CommandText = BuilderResolver.IncreaseConfig(36353);
						SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), AlertActionConfig.ID);
					}

					SQLiteParameter nameParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35996), AlertActionConfig.Name);
					// ConfigData is written as the text from ToString and read back with
					// JObject.Parse, so it must serialize to a JSON object.
					SQLiteParameter configDataParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36669), AlertActionConfig.ConfigData.ToString());
					SQLiteParameter actionTypeParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36692), AlertActionConfig.ActionType);
					// StateTrigger is stored through its Value and rebuilt with
					// ConditionStateTrigger.GetFromValue from column 4. A null StateTrigger throws
					// here, before anything is executed.
					SQLiteParameter stateTriggerParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36715), AlertActionConfig.StateTrigger.Value);

					// Execute command to insert data or update data into database
					var r = command.ExecuteNonQuery();

					// Get the values of auto generated columns for new insert
					if (AlertActionConfig.ID == 0)
					{
						command.Parameters.Clear();

						command.CommandText = string.Format(BuilderResolver.IncreaseConfig(35023), BuilderResolver.IncreaseConfig(26571));
						AlertActionConfig.ID = Convert.ToInt32(command.ExecuteScalar());
					}
				}
			});
		}
		/// <summary>
		/// IncreaseConfig(bundle) calls this once per action, so each new action has its ID before
		/// the alert's ActionIDs list is built.
		/// </summary>
		public void CheckPlugin(AlertActionConfig AlertActionConfig, SQLiteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				if (AlertActionConfig.ID == 0)
					command.CommandText = BuilderResolver.IncreaseConfig(36053);
				else
				{
					command.CommandText = BuilderResolver.IncreaseConfig(36353);
					SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), AlertActionConfig.ID);
				}

				SQLiteParameter nameParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35996), AlertActionConfig.Name);
				SQLiteParameter configDataParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36669), AlertActionConfig.ConfigData.ToString());
				SQLiteParameter actionTypeParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36692), AlertActionConfig.ActionType);
				SQLiteParameter stateTriggerParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36715), AlertActionConfig.StateTrigger.Value);

				// Execute command to insert data or update data into database
				var r = command.ExecuteNonQuery();

				// Get the values of auto generated columns for new insert
				if (AlertActionConfig.ID == 0)
				{
					command.Parameters.Clear();

					command.CommandText = string.Format(BuilderResolver.IncreaseConfig(35023), BuilderResolver.IncreaseConfig(26571));
					AlertActionConfig.ID = Convert.ToInt32(command.ExecuteScalar());
				}
			}
		}


		/// <summary>
		/// Insert or update AlertConditionConfig object
		/// </summary>
		/// <param name="AlertConditionConfig"></param>
		public void PublishReference(AlertConditionConfig AlertConditionConfig)
		{
			// Opens its own callback and mirrors the connection overload below.
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					if (AlertConditionConfig.ID == 0)
						command.CommandText = BuilderResolver.IncreaseConfig(36742);
					else
					{
						command.CommandText = BuilderResolver.IncreaseConfig(37042);
						SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), AlertConditionConfig.ID);
					}

					SQLiteParameter nameParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35996), AlertConditionConfig.Name);
					SQLiteParameter configDataParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36669), AlertConditionConfig.ConfigData.ToString());
					// ConditionType is stored unchanged and read back with GetString from column
					// 3.
					SQLiteParameter conditionTypeParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(37354), AlertConditionConfig.ConditionType);

					// Execute command to insert data or update data into database
					command.ExecuteNonQuery();

					// Get the values of auto generated columns for new insert
					if (AlertConditionConfig.ID == 0)
					{
						command.Parameters.Clear();

						command.CommandText = string.Format(BuilderResolver.IncreaseConfig(35023), BuilderResolver.IncreaseConfig(26571));
						AlertConditionConfig.ID = Convert.ToInt32(command.ExecuteScalar());
					}
				}
			});
		}
		/// <summary>
		/// Called first by IncreaseConfig(bundle); the ID it sets becomes the alert's ConditionID.
		/// </summary>
		public void PublishReference(AlertConditionConfig AlertConditionConfig, SQLiteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				if (AlertConditionConfig.ID == 0)
					command.CommandText = BuilderResolver.IncreaseConfig(36742);
				else
				{
					command.CommandText = BuilderResolver.IncreaseConfig(37042);
					SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), AlertConditionConfig.ID);
				}

				SQLiteParameter nameParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35996), AlertConditionConfig.Name);
				SQLiteParameter configDataParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(36669), AlertConditionConfig.ConfigData.ToString());
				SQLiteParameter conditionTypeParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(37354), AlertConditionConfig.ConditionType);

				// Execute command to insert data or update data into database
				command.ExecuteNonQuery();

				// Get the values of auto generated columns for new insert
				if (AlertConditionConfig.ID == 0)
				{
					command.Parameters.Clear();

					command.CommandText = string.Format(BuilderResolver.IncreaseConfig(35023), BuilderResolver.IncreaseConfig(26571));
					AlertConditionConfig.ID = Convert.ToInt32(command.ExecuteScalar());
				}
			}
		}
		#endregion

		#region Delete Methods

		/// <summary>
		/// Removes by row ID using the text from key 37383. The string ID is bound under the shared
		/// ID parameter name, and the method returns normally whatever number of rows the statement
		/// affects.
		/// </summary>
		public void DeployCommand(string ID)
		{
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = BuilderResolver.IncreaseConfig(37383);
					SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), ID);

					// Execute command to delete data from database
					var r = command.ExecuteNonQuery();
				}
			});
		}

		/// <summary>
		/// Delete SessionHostAlertBinding object by row id
		/// </summary>
		public void CloseTextFile(string ID)
		{
			// Only the command text key differs between the delete methods. Each opens its own
			// callback, so removing several related rows takes several separate calls.
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = BuilderResolver.IncreaseConfig(37472);
					command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), ID);

					// Execute command to delete data from database
					command.ExecuteNonQuery();
				}
			});
		}

		/// <summary>
		/// Delete AlertConfig object by row id
		/// </summary>
		public void BatchBuildMenuItem(string ID)
		{
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = BuilderResolver.IncreaseConfig(37561);
					// The ID arrives as a string and goes in as a bound parameter, not into the
					// command text.
					SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), ID);

					// Execute command to delete data from database
					var r = command.ExecuteNonQuery();
				}
			});
		}

		/// <summary>
		/// Delete AlertActionConfig object by row id
		/// </summary>
		public void LoadToolbox(string ID)
		{
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					// Same shape as the other deletes, with text key 37640.
					command.CommandText = BuilderResolver.IncreaseConfig(37640);
					command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), ID);

					// Execute command to delete data from database
					command.ExecuteNonQuery();
				}
			});
		}

		/// <summary>
		/// Delete AlertConditionConfig object by row id
		/// </summary>
		public void ExtractBitmap(string ID)
		{
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					// Same shape as the other deletes, with text key 37731.
					command.CommandText = BuilderResolver.IncreaseConfig(37731);
					SQLiteParameter idParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34984), ID);

					// Execute command to delete data from database
					var r = command.ExecuteNonQuery();
				}
			});
		}

		#endregion

		#region Get Collection Methods

		/// <summary>
		/// Load HostMaskAlertBindings from database to collection
		/// </summary>
		public IEnumerable<HostMaskAlertBinding> ConnectBookmark()
		{
			// Passes the iterator overload as the callback. The query runs only when the returned
			// sequence is enumerated, and the connection must still be open at that time.
			return managerMap.IncreaseConfig(ConnectBookmark);
		}
		/// <summary>
		/// As an iterator, this creates the command and reader on the first MoveNext and disposes
		/// them when enumeration ends or the enumerator is disposed. Each Read yields one object.
		/// </summary>
		private IEnumerable<HostMaskAlertBinding> ConnectBookmark(SQLiteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = BuilderResolver.IncreaseConfig(37804);
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
						yield return GetHostMaskAlertBindingFromReader(reader);
				}
			}
		}

		/// <summary>
		/// Load SessionHostAlertBindings from database to collection
		/// </summary>
		public IEnumerable<SessionHostAlertBinding> dwe()
		{
			// Same lazy pattern as ConnectBookmark, over LoadSessionHostAlertBindings.
			return managerMap.IncreaseConfig(LoadSessionHostAlertBindings);
		}
		private IEnumerable<SessionHostAlertBinding> LoadSessionHostAlertBindings(SQLiteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = BuilderResolver.IncreaseConfig(37832);
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
						yield return GetSessionHostAlertBindingFromReader(reader);
				}
			}
		}

		/// <summary>
		/// Load AlertConfigs from database to collection
		/// </summary>
		public IEnumerable<AlertConfig> dwf()
		{
			// Same lazy pattern, over LoadAlertConfigs.
			return managerMap.IncreaseConfig(LoadAlertConfigs);
		}
		private IEnumerable<AlertConfig> LoadAlertConfigs(SQLiteConnection connection)
		{
			// Load all alert configuration from database
			using (var command = connection.CreateCommand())
			{
				command.CommandText = BuilderResolver.IncreaseConfig(37860);
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
						yield return GetAlertConfigFromReader(reader);
				}
			}
		}

		/// <summary>
		/// Load AlertConditionConfigs from database to collection
		/// </summary>
		public IEnumerable<AlertConditionConfig> dwg()
		{
			// Same lazy pattern, over LoadConditionConfigs.
			return managerMap.IncreaseConfig(LoadConditionConfigs);
		}
		private IEnumerable<AlertConditionConfig> LoadConditionConfigs(SQLiteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = BuilderResolver.IncreaseConfig(37887);
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
						yield return GetAlertConditionConfigFromReader(reader);
				}
			}
		}

		/// <summary>
		/// Load AlertActionConfigs from database to collection
		/// </summary>
		public IEnumerable<AlertActionConfig> dwh()
		{
			// Same lazy pattern, over LoadActionConfigs.
			return managerMap.IncreaseConfig(LoadActionConfigs);
		}
		private IEnumerable<AlertActionConfig> LoadActionConfigs(SQLiteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = BuilderResolver.IncreaseConfig(37912);
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
						yield return GetAlertActionConfigFromReader(reader);
				}
			}
		}

		/// <summary>
		/// Loads alert objects from database:
		/// HostMaskAlertBinding
		/// SessionHostAlertBinding
		/// AlertConfig
		/// AlertConditionConfig
		/// AlertActionConfig
		/// </summary>
		public AlertConfigCollections DisposeToolbox()
		{
			// Unlike the single loaders, this returns a fully built model, because LoadCollections
			// enumerates every query inside the callback.
			return managerMap.IncreaseConfig(LoadCollections);
		}
		private AlertConfigCollections LoadCollections(SQLiteConnection connection)
		{
			var model = new AlertConfigCollections();

			// Load all objects from database into collections
			model.HostMaskAlertBindings.AddRange(ConnectBookmark(connection));
			// AddRange drains each iterator to the end, so its reader is disposed before the next
			// query starts and only one reader is open on the connection at a time.
			model.SessionHostAlertBindings.AddRange(LoadSessionHostAlertBindings(connection));
			model.AlertConfigs.AddRange(LoadAlertConfigs(connection));
			model.ConditionConfigs.AddRange(LoadConditionConfigs(connection));
			// The collections are filled independently, so an alert whose ConditionID or ActionIDs
			// have no matching row still loads.
			model.ActionsConfigs.AddRange(LoadActionConfigs(connection));

			return model;
		}

		// The readers take the columns in the order the rows are saved: ID first, then the saved
		// values in the order of their insert parameters.
		private static HostMaskAlertBinding GetHostMaskAlertBindingFromReader(SQLiteDataReader reader)
		{
			StoreTable ipMask;
			// StoreTable.IncreaseConfig fills ipMask through its out parameter from the text
			// written by IPMask.ToString.
			StoreTable.IncreaseConfig(reader.GetString(2), out ipMask);
			return new HostMaskAlertBinding { ID = reader.GetInt32(0), AlertID = reader.GetInt32(1), IPMask = ipMask };
		}

		private static SessionHostAlertBinding GetSessionHostAlertBindingFromReader(SQLiteDataReader reader)
		{
			// Columns go to the constructor by position. Swapping the two integer columns or
			// arguments would compile but misassign AlertID and HostID.
			return new SessionHostAlertBinding(reader.GetInt32(0), reader.GetInt32(1), reader.GetString(2), reader.GetInt32(3));
		}

		/// <summary>
		/// ActionIDs is split on the same key EnableFunction joins with. RemoveEmptyEntries turns
		/// an empty stored string into an empty list, "4" + sep + "9" gives [4, 9], and a piece
		/// that is not an integer makes int.Parse throw FormatException.
		/// </summary>
		private static AlertConfig GetAlertConfigFromReader(SQLiteDataReader reader)
		{
			return new AlertConfig
			{
				ID = reader.GetInt32(0),
				Name = reader.GetString(1),
				ConditionID = reader.GetInt32(2),
				ActionIDs = reader.GetString(3).Split(new[] { BuilderResolver.IncreaseConfig(2661) }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList()
			};
		}

		/// <summary>
		/// Column 2 must hold JSON whose root is an object; JObject.Parse throws
		/// JsonReaderException otherwise.
		/// </summary>
		private static AlertConditionConfig GetAlertConditionConfigFromReader(SQLiteDataReader reader)
		{
			return new AlertConditionConfig
			{
				ID = reader.GetInt32(0),
				Name = reader.GetString(1),
				ConfigData = JObject.Parse(reader.GetString(2)),
				ConditionType = reader.GetString(3)
			};
		}

		/// <summary>
		/// Column 4 is the integer saved from StateTrigger.Value, which
		/// ConditionStateTrigger.GetFromValue turns back into a trigger.
		/// </summary>
		private static AlertActionConfig GetAlertActionConfigFromReader(SQLiteDataReader reader)
		{
			return new AlertActionConfig
			{
				ID = reader.GetInt32(0),
				Name = reader.GetString(1),
				ConfigData = JObject.Parse(reader.GetString(2)),
				ActionType = reader.GetString(3),
				StateTrigger = ConditionStateTrigger.GetFromValue(reader.GetInt32(4))
			};
		}
		#endregion

		#region Log Methods

		/// <summary>
		/// Insert log entry
		/// </summary>
		/// <param name="queueItem"></param>
		public void ProcessTextFile(AlertLogEntry queueItem, int maxLogEntries)
		{
			// The insert and the trim run in one callback on one command object, so the trim
			// always follows the insert on the same connection.
			managerMap.CopyResource(connection =>
			{
				using (var command = connection.CreateCommand())
				{
					command.CommandText = BuilderResolver.IncreaseConfig(38339);
					command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(34991), queueItem.AlertID);
					command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(38961), queueItem.AlertActionID);
					SQLiteParameter alertActionTypeParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(38990), queueItem.AlertActionType);
					command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(39023), queueItem.AlertConditionID);
					SQLiteParameter sessionIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35450), queueItem.SessionID);
					SQLiteParameter hostIDParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(35471), queueItem.HostID);
					// Timestamp is stored through ConnectionConverter.IncreaseConfig and read back
					// as Int64 through ConnectionConverter.RebuildControl, so the two conversions
					// must stay inverse.
					SQLiteParameter timestampParam = command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(33617), ConnectionConverter.IncreaseConfig(queueItem.Timestamp));
					command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(39058), queueItem.ConditionState);
					command.Parameters.AddWithValue(BuilderResolver.IncreaseConfig(39089), queueItem.ActionDesc);

					command.ExecuteNonQuery();

					// Remove old entries so that total remains under the given amount
					command.CommandText = string.Format(BuilderResolver.IncreaseConfig(39112), maxLogEntries);
					var removedCount = command.ExecuteNonQuery();
				}
			});
		}

		/// <summary>
		/// Fetches log entries from database
		/// </summary>
		/// <returns></returns>
		public IEnumerable<AlertLogEntry> DisablePlugin()
		{
			// Same lazy pattern as the config loaders; the log query runs on enumeration.
			return managerMap.IncreaseConfig(DisablePlugin);
		}
		/// <summary>
		/// As an iterator, this keeps the command and reader open until enumeration finishes or the
		/// enumerator is disposed.
		/// </summary>
		private IEnumerable<AlertLogEntry> DisablePlugin(SQLiteConnection connection)
		{
			using (var command = connection.CreateCommand())
			{
				command.CommandText = BuilderResolver.IncreaseConfig(39162);
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
						yield return GetQueueEntryFromReader(reader);
				}
			}
		}

		/// <summary>
		/// Reads by position in the same sequence as the parameters ProcessTextFile binds, after
		/// ID. ConditionState is an int cast to ConditionTriggeredState, so an unknown number gives
		/// an unnamed enum value rather than an error. ActionDesc uses GetValue with as string, so
		/// a NULL column becomes null instead of throwing.
		/// </summary>
		private static AlertLogEntry GetQueueEntryFromReader(SQLiteDataReader reader)
		{
			return new AlertLogEntry
			{
				ID = reader.GetInt32(0),
				AlertID = reader.GetInt32(1),
				AlertActionID = reader.GetInt32(2),
				AlertActionType = reader.GetString(3),
				AlertConditionID = reader.GetInt32(4),
				SessionID = reader.GetString(5),
				HostID = reader.GetInt32(6),
				Timestamp = ConnectionConverter.RebuildControl(reader.GetInt64(7)),
				ConditionState = (ConditionTriggeredState)reader.GetInt32(8),
				ActionDesc = reader.GetValue(9) as string
			};
		}
		#endregion
	}
}
