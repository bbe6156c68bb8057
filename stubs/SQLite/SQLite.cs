// Stand-in for System.Data.SQLite (its net48 package can't be had here): thin wrappers that hand on to Mono's Mono.Data.Sqlite.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SQLite {
	public enum SQLiteJournalModeEnum { Wal }

	public enum SynchronizationModes { Normal }

	public sealed class SQLiteConnectionStringBuilder : DbConnectionStringBuilder {
		public string DataSource { set { this["Data Source"] = value; } }
		public bool Pooling { set { this["Pooling"] = value; } }
		public SQLiteJournalModeEnum JournalMode { set { this["Journal Mode"] = value.ToString(); } }
		public SynchronizationModes SyncMode { set { this["Synchronous"] = value.ToString(); } }
	}

	public sealed class SQLiteConnection : DbConnection {
		internal readonly SqliteConnection Inner;

		public SQLiteConnection(string connectionString) { Inner = new SqliteConnection(connectionString); }
		public SQLiteConnection(string connectionString, bool parseViaFramework) : this(connectionString) { }

		public override string ConnectionString { get => Inner.ConnectionString; set => Inner.ConnectionString = value; }
		public override string Database => Inner.Database;
		public override string DataSource => Inner.DataSource;
		public override string ServerVersion => Inner.ServerVersion;
		public override ConnectionState State => Inner.State;

		public long LastInsertRowId {
			get {
				using (var command = new SqliteCommand("SELECT last_insert_rowid()", Inner))
					return (long)command.ExecuteScalar();
			}
		}

		public override void Open() => Inner.Open();
		public override void Close() => Inner.Close();
		public override void ChangeDatabase(string databaseName) => Inner.ChangeDatabase(databaseName);
		public new SQLiteCommand CreateCommand() => new SQLiteCommand { Connection = this };
		protected override DbCommand CreateDbCommand() => CreateCommand();
		public new SQLiteTransaction BeginTransaction() => BeginTransaction(IsolationLevel.Unspecified);
		public new SQLiteTransaction BeginTransaction(IsolationLevel isolationLevel) => new SQLiteTransaction(this, Inner.BeginTransaction(isolationLevel));
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction(isolationLevel);

		protected override void Dispose(bool disposing) {
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
		}
	}

	public sealed class SQLiteTransaction : DbTransaction {
		readonly SQLiteConnection connection;
		internal readonly SqliteTransaction Inner;

		internal SQLiteTransaction(SQLiteConnection connection, SqliteTransaction inner) {
			this.connection = connection;
			Inner = inner;
		}

		protected override DbConnection DbConnection => connection;
		public override IsolationLevel IsolationLevel => Inner.IsolationLevel;
		public override void Commit() => Inner.Commit();
		public override void Rollback() => Inner.Rollback();

		protected override void Dispose(bool disposing) {
			if (disposing)
				Inner.Dispose();
			base.Dispose(disposing);
		}
	}

	public sealed class SQLiteCommand : DbCommand {
		readonly SqliteCommand inner = new SqliteCommand();
		SQLiteConnection connection;
		SQLiteTransaction transaction;

		public override string CommandText { get => inner.CommandText; set => inner.CommandText = value; }
		public override int CommandTimeout { get => inner.CommandTimeout; set => inner.CommandTimeout = value; }
		public override CommandType CommandType { get => inner.CommandType; set => inner.CommandType = value; }
		public override bool DesignTimeVisible { get => inner.DesignTimeVisible; set => inner.DesignTimeVisible = value; }
		public override UpdateRowSource UpdatedRowSource { get => inner.UpdatedRowSource; set => inner.UpdatedRowSource = value; }

		public new SQLiteConnection Connection {
			get => connection;
			set { connection = value; inner.Connection = value?.Inner; }
		}
		protected override DbConnection DbConnection { get => Connection; set => Connection = (SQLiteConnection)value; }

		public new SQLiteTransaction Transaction {
			get => transaction;
			set { transaction = value; inner.Transaction = value?.Inner; }
		}
		protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (SQLiteTransaction)value; }

		public new SQLiteParameterCollection Parameters { get; } = new SQLiteParameterCollection();
		protected override DbParameterCollection DbParameterCollection => Parameters;

		public new SQLiteParameter CreateParameter() => new SQLiteParameter();
		protected override DbParameter CreateDbParameter() => CreateParameter();

		/// <summary>Binds the current parameters to the Mono command before it runs.</summary>
		SqliteCommand Bound() {
			inner.Parameters.Clear();
			foreach (SQLiteParameter parameter in Parameters)
				inner.Parameters.Add(parameter.Inner);
			return inner;
		}

		public new SQLiteDataReader ExecuteReader() => ExecuteReader(CommandBehavior.Default);
		public new SQLiteDataReader ExecuteReader(CommandBehavior behavior) => new SQLiteDataReader(Bound().ExecuteReader(behavior));
		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);
		public override int ExecuteNonQuery() => Bound().ExecuteNonQuery();
		public override object ExecuteScalar() => Bound().ExecuteScalar();
		public override void Prepare() => Bound().Prepare();
		public override void Cancel() => inner.Cancel();

		protected override void Dispose(bool disposing) {
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}

	public sealed class SQLiteParameter : DbParameter {
		internal readonly SqliteParameter Inner = new SqliteParameter();

		internal SQLiteParameter() { }

		public override DbType DbType { get => Inner.DbType; set => Inner.DbType = value; }
		public override ParameterDirection Direction { get => Inner.Direction; set => Inner.Direction = value; }
		public override bool IsNullable { get => Inner.IsNullable; set => Inner.IsNullable = value; }
		public override string ParameterName { get => Inner.ParameterName; set => Inner.ParameterName = value; }
		public override int Size { get => Inner.Size; set => Inner.Size = value; }
		public override string SourceColumn { get => Inner.SourceColumn; set => Inner.SourceColumn = value; }
		public override bool SourceColumnNullMapping { get => Inner.SourceColumnNullMapping; set => Inner.SourceColumnNullMapping = value; }
		public override object Value { get => Inner.Value; set => Inner.Value = value; }
		public override void ResetDbType() => Inner.ResetDbType();
	}

	public sealed class SQLiteParameterCollection : DbParameterCollection {
		readonly List<SQLiteParameter> items = new List<SQLiteParameter>();

		internal SQLiteParameterCollection() { }

		public SQLiteParameter Add(string parameterName, DbType dbType) {
			var parameter = new SQLiteParameter { ParameterName = parameterName, DbType = dbType };
			items.Add(parameter);
			return parameter;
		}

		public SQLiteParameter AddWithValue(string parameterName, object value) {
			var parameter = new SQLiteParameter { ParameterName = parameterName, Value = value };
			items.Add(parameter);
			return parameter;
		}

		public override int Count => items.Count;
		public override object SyncRoot => ((ICollection)items).SyncRoot;
		public override int Add(object value) { items.Add((SQLiteParameter)value); return items.Count - 1; }
		public override void AddRange(Array values) { foreach (object value in values) Add(value); }
		public override void Clear() => items.Clear();
		public override bool Contains(object value) => items.Contains(value as SQLiteParameter);
		public override bool Contains(string value) => IndexOf(value) >= 0;
		public override void CopyTo(Array array, int index) => ((ICollection)items).CopyTo(array, index);
		public override IEnumerator GetEnumerator() => items.GetEnumerator();
		protected override DbParameter GetParameter(int index) => items[index];
		protected override DbParameter GetParameter(string parameterName) => items[IndexOf(parameterName)];
		public override int IndexOf(object value) => items.IndexOf(value as SQLiteParameter);
		public override int IndexOf(string parameterName) => items.FindIndex(p => p.ParameterName == parameterName);
		public override void Insert(int index, object value) => items.Insert(index, (SQLiteParameter)value);
		public override void Remove(object value) => items.Remove((SQLiteParameter)value);
		public override void RemoveAt(int index) => items.RemoveAt(index);
		public override void RemoveAt(string parameterName) => items.RemoveAt(IndexOf(parameterName));
		protected override void SetParameter(int index, DbParameter value) => items[index] = (SQLiteParameter)value;
		protected override void SetParameter(string parameterName, DbParameter value) => items[IndexOf(parameterName)] = (SQLiteParameter)value;
	}

	public sealed class SQLiteDataReader : DbDataReader {
		readonly SqliteDataReader inner;

		internal SQLiteDataReader(SqliteDataReader inner) { this.inner = inner; }

		public override object this[int ordinal] => inner[ordinal];
		public override object this[string name] => inner[name];
		public override int Depth => inner.Depth;
		public override int FieldCount => inner.FieldCount;
		public override bool HasRows => inner.HasRows;
		public override bool IsClosed => inner.IsClosed;
		public override int RecordsAffected => inner.RecordsAffected;

		public override bool Read() => inner.Read();
		public override bool NextResult() => inner.NextResult();
		public override void Close() => inner.Close();
		public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
		public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
		public override char GetChar(int ordinal) => inner.GetChar(ordinal);
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
		public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
		public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
		public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
		public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
		public override IEnumerator GetEnumerator() => inner.GetEnumerator();
		public override Type GetFieldType(int ordinal) => inner.GetFieldType(ordinal);
		public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
		public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
		public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
		public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
		public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
		public override string GetName(int ordinal) => inner.GetName(ordinal);
		public override int GetOrdinal(string name) => inner.GetOrdinal(name);
		public override DataTable GetSchemaTable() => inner.GetSchemaTable();
		public override string GetString(int ordinal) => inner.GetString(ordinal);
		public override object GetValue(int ordinal) => inner.GetValue(ordinal);
		public override int GetValues(object[] values) => inner.GetValues(values);
		public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);

		protected override void Dispose(bool disposing) {
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}
	}
}
