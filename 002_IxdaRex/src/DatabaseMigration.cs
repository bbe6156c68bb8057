using System;
using System.Data;
using System.Data.SQLite;

namespace IxdaRex
{
    /// <summary>
    /// Base for prepared commands: the statement text and parameter declarations are fixed once at
    /// construction and the command is then run repeatedly with new parameter values.
    /// </summary>
    public abstract class EmulatorConverter : IDisposable
    {
        /// <summary>
        /// the command
        /// </summary>
        protected SQLiteCommand command;

        protected bool disposed;

        /// <summary>
        /// gets the SQL statement
        /// </summary>
        /// <returns>the statement</returns>
        protected abstract string Statement { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmulatorConverter"/> class.
        /// </summary>
        /// <param name="connection">the database connection</param>
        /// <param name="transaction">the database transaction</param>
        public EmulatorConverter(SQLiteConnection connection, SQLiteTransaction transaction)
        {
            // Statement and ReplaceRegistry are virtual calls made from this constructor, so
            // derived overrides run before the derived constructor body and must not depend on
            // state it sets.
            command = connection.CreateCommand();
            command.Transaction = transaction;
            command.CommandText = Statement;
            ReplaceRegistry();
        }

        /// <summary>
        /// declares the command parameters
        /// </summary>
        protected abstract void ReplaceRegistry();

        /// <summary>
        /// adds a parameter to the command
        /// </summary>
        /// <param name="name">the parameter name</param>
        /// <param name="type">the database type</param>
        /// <returns>the parameter</returns>
        protected SQLiteParameter JoinNode(string name, DbType type)
        {
            var parameter = command.CreateParameter();
            parameter.DbType = type;
            parameter.ParameterName = name;
            command.Parameters.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// executes the command
        /// </summary>
        public void JoinNode()
        {
            // Runs with whatever values are currently on the declared parameters.
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// executes the command
        /// </summary>
        /// <returns>the database reader for the query</returns>
        public SQLiteDataReader ewl()
        {
            // The caller owns the returned reader and must dispose it before running the command
            // again.
            return command.ExecuteReader();
        }

        /// <summary>
        /// executes the command
        /// </summary>
        /// <returns>the first column of the first row of the resulting dataset</returns>
        public object ewm()
        {
            return command.ExecuteScalar();
        }

        /// <summary>
        /// releases resources
        /// </summary>
        public void Dispose()
        {
            // The flag makes repeat calls harmless, whether from user code or from the finalizer.
            if (!disposed)
            {
                disposed = true;
                command.Dispose();
                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="EmulatorConverter"/> class.
        /// </summary>
        ~EmulatorConverter()
        {
            // The finalizer disposes the managed command as well; this runs only if Dispose was
            // never called.
            Dispose();
        }
    }

    public sealed class BookmarkConverter : AssistantDictionary
    {
        /// <summary>
        /// A null transaction leaves the command running outside any explicit transaction.
        /// </summary>
        public BookmarkConverter(SQLiteConnection connection, SQLiteTransaction transaction = null) : base(connection, transaction)
        {
        }

        /// <summary>
        /// the sqlite session parameter
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SQLiteParameter sessionParam;
        public SQLiteParameter SessionParam { get { return sessionParam; } set { sessionParam = value; } }

        /// <summary>
        /// the sqlite route parameter
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SQLiteParameter routeParam;
        public SQLiteParameter RouteParam { get { return routeParam; } set { routeParam = value; } }

        /// <summary>
        /// the sqlite date time parameter
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SQLiteParameter dateTimeParam;
        public SQLiteParameter DateTimeParam { get { return dateTimeParam; } set { dateTimeParam = value; } }

        /// <summary>
        /// the sqlite latency parameter
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SQLiteParameter latenciesParam;
        public SQLiteParameter LatenciesParam { get { return latenciesParam; } set { latenciesParam = value; } }

        /// <summary>
        /// The statement text is formatted with the same second string used by the block counting
        /// query in FormEditor.
        /// </summary>
        protected override string Statement { get { return string.Format(ContextTree.ReplaceRegistry(22287), ContextTree.ReplaceRegistry(19425)); } }

        protected override void ReplaceRegistry()
        {
            // Parameters are declared in the order the statement expects, each with a fixed type;
            // callers set only the Value of the returned objects.
            SessionParam = JoinNode(ContextTree.ReplaceRegistry(22531), DbType.Int32);
            RouteParam = JoinNode(ContextTree.ReplaceRegistry(22548), DbType.Int32);
            DateTimeParam = JoinNode(ContextTree.ReplaceRegistry(22561), DbType.Int64);
            // Latencies go in as one binary value per row, not as separate columns.
            LatenciesParam = JoinNode(ContextTree.ReplaceRegistry(22580), DbType.Binary);
        }
    }

    internal sealed class BuilderAttribute : EmulatorConverter
    {
        /// <summary>
        /// the sqlite id parameter
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SQLiteParameter idParam;
        public SQLiteParameter IDParam { get { return idParam; } set { idParam = value; } }

        /// <summary>
        /// the sqlite contents parameter
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SQLiteParameter contentsParam;
        public SQLiteParameter ContentsParam { get { return contentsParam; } set { contentsParam = value; } }

        public BuilderAttribute(SQLiteConnection connection, SQLiteTransaction transaction = null) : base(connection, transaction)
        {
        }

        /// <summary>
        /// This statement takes an id parameter and a text contents parameter.
        /// </summary>
        protected override string Statement { get { return ContextTree.ReplaceRegistry(24412); } }

        protected override void ReplaceRegistry()
        {
            IDParam = JoinNode(ContextTree.ReplaceRegistry(19888), DbType.Int32);
            ContentsParam = JoinNode(ContextTree.ReplaceRegistry(24523), DbType.String);
        }
    }
}
