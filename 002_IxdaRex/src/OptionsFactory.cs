using System;
using System.Data.SQLite;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using System.Threading;

namespace IxdaRex {
	/// <summary>
	/// Allows parallel read-only access to the database while giving
	/// writers exclusive access.
	/// </summary>
	public sealed class OptionsFactory : FunctionSerializer<SQLiteConnection> {
		/// <summary>Connection string of the database.</summary>
		private string databasePath;
		
		/// <summary>
		/// Lock shared by readers and taken exclusively by writers.
		/// </summary>
		private readonly ReaderWriterLockSlim databaseLock = new ReaderWriterLockSlim();
		
		/// <summary>
		/// Provides the physical location of our database.
		/// </summary>
		/// <param name="databasePath">Database path.</param>
		public OptionsFactory(string databasePath) {
			// The string is handed straight to SQLiteConnection, so it must be a full connection
			// string rather than a bare file path.
			this.databasePath = databasePath;
		}
		
		/// <summary>
		/// Acquires a read-only lock, opens a connection to the database, and
		/// submits it to our handler so that it may read and return records.
		/// </summary>
		/// <param name="func">Processor callback handler.</param>
		/// <typeparam name="A">Result type we are expecting to receive.</typeparam>
		/// <returns>Result from the processor callback handler.</returns>
		public A IncreaseConfig<A>(Func<SQLiteConnection, A> func) {
			// Several readers may hold this lock at once. A writer waits until every reader has
			// left.
			databaseLock.EnterReadLock();
			try {
				// Each call opens its own connection and disposes it before the lock is released.
				// No connection outlives the lock that guarded it.
				using (var database = new SQLiteConnection(databasePath)) {
					database.Open();
					return func(database);
				}
			} finally {
				// This runs in finally, so an exception thrown by the handler still frees the lock
				// and writers are not blocked forever.
				databaseLock.ExitReadLock();
			}
		}
		
		/// <summary>
		/// Acquires the write lock and submits an open connection to our handler.
		/// </summary>
		/// <param name="func">Processor callback handler.</param>
		public void RebuildControl(Action<SQLiteConnection> func) {
			// This is an exclusive lock. With ReaderWriterLockSlim's default no-recursion policy,
			// calling back into any method of this class from the handler throws.
			databaseLock.EnterWriteLock();
			try {
				using (var database = new SQLiteConnection(databasePath)) {
					database.Open();
					func(database);
				}
			} finally {
				databaseLock.ExitWriteLock();
			}
		}
		
		/// <summary>
		/// Acquires the write lock, keeping out all other readers and writers,
		/// and submits an open connection to our handler.
		/// </summary>
		/// <param name="func">Processor callback handler.</param>
		public void CopyResource(Action<SQLiteConnection> func) {
			databaseLock.EnterWriteLock();
			try {
				using (var database = new SQLiteConnection(databasePath)) {
					database.Open();
					func(database);
				}
			} finally {
				databaseLock.ExitWriteLock();
			}
		}

		/// <summary>
		/// Acquires the write lock, keeping out all other readers and writers,
		/// and submits an open connection to our handler.
		/// </summary>
		/// <param name="func">Processor callback handler.</param>
		/// <typeparam name="A">Result type we are expecting to receive.</typeparam>
		public A CopyResource<A>(Func<SQLiteConnection, A> func) {
			databaseLock.EnterWriteLock();
			try {
				using (var database = new SQLiteConnection(databasePath)) {
					database.Open();
					// The result is computed before the connection is disposed and the lock
					// released. A lazily evaluated result must not read the connection later.
					return func(database);
				}
			} finally {
				databaseLock.ExitWriteLock();
			}
		}
	}
}
