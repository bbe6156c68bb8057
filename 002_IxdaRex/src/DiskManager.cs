/*
 * Prepares one SQLite command bound to an Int32 and an Int64 parameter; callers set both values
 * and run it through TextFileSet's execution methods, since it has no scalar-to-int helper.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;

namespace IxdaRex {
	internal sealed class DiskManager : TextFileSet {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter sessionParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter timestamp;
		
		public DiskManager(SQLiteConnection connection, SQLiteTransaction transaction = null) : base(connection, transaction) {
		}

		public SQLiteParameter SessionParam {
			get {
				return this.sessionParam;
			}
			set {
				this.sessionParam = value;
			}
		}
		
		public SQLiteParameter Timestamp {
			get {
				return this.timestamp;
			}
			set {
				this.timestamp = value;
			}
		}

		protected override string Statement {
			get {
				return BuilderResolver.IncreaseConfig(39792);
			}
		}

		/// <summary>
		/// The session name key is the one Assembly, PaneProvider and PcitureList also use, so all
		/// four commands bind the same parameter name.
		/// </summary>
		protected override void IncreaseConfig() {
			SessionParam = RebuildControl(BuilderResolver.IncreaseConfig(39722), System.Data.DbType.Int32);
			Timestamp = RebuildControl(BuilderResolver.IncreaseConfig(33617), System.Data.DbType.Int64);
		}
	}
}
