using System;
using System.Collections.Concurrent;
using System.Data.SQLite;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;

namespace IxdaRex {
	/// <summary>
	/// Allows parallel read-only access to the database while giving
	/// writers exclusive access.
	/// </summary>
	public sealed class BitmapList : FunctionSerializer<SQLiteConnection> {
		/// <summary>
		/// Supplies the connection handed to each callback.
		/// </summary>
		private readonly Func<SQLiteConnection> connectionFactory;
		
		/// <summary>
		/// Lock shared by readers and taken exclusively by writers.
		/// </summary>
		private readonly AsyncReaderWriterLock databaseLock = new AsyncReaderWriterLock();
		
		/// <summary>
		/// Constructs our purpose, which must publish the connection
		/// function.
		/// </summary>
		/// <param name="connectionFactory">Connection function.</param>
		public BitmapList(Func<SQLiteConnection> connectionFactory) {
			// The factory is called once per locked operation, and the class never disposes what
			// it returns. Whoever supplies the factory owns the connection's lifetime.
			this.connectionFactory = connectionFactory;
		}

		/// <summary>
		/// Acquires the write lock, keeping out all other readers and writers,
		/// and submits the connection to our handler.
		/// </summary>
		/// <param name="func">Processor callback handler.</param>
		public void CopyResource(Action<SQLiteConnection> func) {
			// AsyncReaderWriterLock is not reentrant. A handler that asks this instance for
			// another lock deadlocks instead of throwing.
			using (this.databaseLock.WriterLock()) {
				func(connectionFactory());
			}
		}
		
		/// <summary>
		/// Asynchronously acquires the write lock in a thread safe manner,
		/// preventing other readers and writers from modifying the database.
		/// </summary>
		public async Task EnableFunction(Func<SQLiteConnection, Task> func) {
			// The writer lock is held across every await inside the handler, so the database stays
			// exclusive until the returned task completes.
			using (await this.databaseLock.WriterLockAsync()) {
				await func(connectionFactory());
			}
		}
		
		/// <summary>
		/// Acquires a read-only lock, which we then submit to the code provided
		/// to us.  It must not change the database.
		/// </summary>
		/// <param name="func">Processor callback handler.</param>
		public A IncreaseConfig<A>(Func<SQLiteConnection, A> func) {
			// Readers share this lock, so the connection from the factory may be used by several
			// readers at the same moment.
			using (this.databaseLock.ReaderLock()) {
				return func(connectionFactory());
			}
		}
		
		/// <summary>
		/// Acquires the write lock, keeping out all other readers and writers,
		/// and submits the connection to our handler.
		/// </summary>
		/// <param name="func">Processor callback handler.</param>
		public A CopyResource<A>(Func<SQLiteConnection, A> func) {
			using (this.databaseLock.WriterLock()) {
				// The writer lock ends when the using block ends, so the result must be fully
				// built before returning.
				return func(connectionFactory());
			}
		}
		
		/// <summary>
		/// For legacy code only.  Holds the write lock while the handler
		/// works with the connection.
		/// </summary>
		/// <param name="func">Processor callback handler.</param>
		[Obsolete("For legacy code only. We should be returning a value immediately from a read, not manipulating state while the connection is open.")]
		public void RebuildControl(Action<SQLiteConnection> func) {
			using (this.databaseLock.WriterLock()) {
				func(connectionFactory());
			}
		}

		/// <summary>
		/// For legacy code only.  Asynchronously holds the write lock while
		/// the handler works with the connection.
		/// </summary>
		/// <param name="func">Processor callback handler.</param>
		[Obsolete("For legacy code only. We should be returning a value immediately from a read, not manipulating state while the connection is open.")]
		public async Task CheckPlugin(Func<SQLiteConnection, Task> func) {
			// The lock is released only after the handler's task finishes. A handler that never
			// completes blocks all other readers and writers.
			using (await this.databaseLock.WriterLockAsync()) {
				await func(connectionFactory());
			}
		}
	}
}
