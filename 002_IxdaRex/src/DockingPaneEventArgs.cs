/*
 * Defines a SQLite query for the distinct IP addresses in PING_RESULTS for one session at or after
 * a given timestamp. Its two parameters are created by the base class and exposed as properties
 * for callers to set before the query runs.
 */
namespace IxdaRex
{
    using System.Data;
    using System.Data.SQLite;

    internal sealed class DockingPaneEventArgs : ConnectionSite
    {
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SQLiteParameter sessionParam;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SQLiteParameter timestamp;

        public DockingPaneEventArgs(SQLiteConnection connection, SQLiteTransaction transaction = null)
          : base(connection, transaction)
        {
        }

        public SQLiteParameter SessionParam
        {
            get
            {
                return sessionParam;
            }
            set
            {
                sessionParam = value;
            }
        }

        public SQLiteParameter Timestamp
        {
            get
            {
                return timestamp;
            }
            set
            {
                timestamp = value;
            }
        }

        protected override string Statement
        {
            get
            {
                return @"SELECT DISTINCT IP_ADDRESS
		FROM PING_RESULTS
		WHERE SESSION_ID == @session_id 
			AND TIMESTAMP >= @timestamp";
            }
        }

        protected override void OrderAssistant()
        {
            // The parameter names must match the placeholders in Statement, and the timestamp is
            // bound as Int64, so callers supply a number rather than a DateTime.
            this.SessionParam = this.ProcessNetwork(@"@session_id", DbType.Int32);
            this.Timestamp = this.ProcessNetwork(@"@timestamp", DbType.Int64);
        }
    }
}
