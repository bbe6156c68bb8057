/*
 * Base for wrappers that each own one SQLiteCommand on a given connection and optional
 * transaction. The constructor sets the text from the subclass's Statement and then calls its
 * IncreaseConfig() to create parameters, so both overrides run before the subclass constructor
 * body. Callers then set values and run by non-query, reader or scalar.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace IxdaRex {
	public abstract class TextFileSet : IDisposable {
		protected readonly SQLiteCommand command;
		protected bool disposed = false;
		
		protected abstract string Statement {
			get;
		}
		protected abstract void IncreaseConfig();
		
		public TextFileSet(SQLiteConnection connection, SQLiteTransaction transaction) {
			this.command = connection.CreateCommand();
			this.command.Transaction = transaction;
			this.command.CommandText = this.Statement;
			this.IncreaseConfig();
		}
		
		protected SQLiteParameter RebuildControl(string name, DbType dbType) {
			SQLiteParameter result = this.command.CreateParameter();
			result.DbType = dbType;
			result.ParameterName = name;
			
			// Add returns the new parameter's index, which is not needed here.
			var unused = this.command.Parameters.Add(result);
			return result;
		}
		
		public void RebuildControl() {
			this.command.ExecuteNonQuery();
		}
		
		/// <summary>
		/// The returned reader is the caller's to dispose.
		/// </summary>
		public SQLiteDataReader dwn() {
			return this.command.ExecuteReader();
		}
		
		public object dwo() {
			return this.command.ExecuteScalar();
		}
		
		public void Dispose() {
			if (!this.disposed) {
				this.disposed = true;
				this.command.Dispose();
				GC.SuppressFinalize(this);
			}
		}
		
		~TextFileSet() {
			this.Dispose();
		}
	}
}
