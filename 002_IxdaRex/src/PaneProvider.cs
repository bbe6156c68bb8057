/*
 * Prepares an SQLite command bound to a session Int32, a start and an end Int64 and an Int32
 * count, and leaves execution to TextFileSet's methods. All four parameters are created during
 * base construction, so they exist once the constructor returns and callers only assign their
 * values before each run. Values stay on the command after a run, so running again with one value
 * changed keeps the other three.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;

namespace IxdaRex {
	internal sealed class PaneProvider : TextFileSet {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter sessionParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter startTimeParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter endTimeParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter extraSamplesBeforeParam;

		public static int bak;
		public static int bal;
		public static int bam;
		public static int ban;
		public PaneProvider (SQLiteConnection connection, SQLiteTransaction transaction = null) : base (connection, transaction) {
		}
		
		public SQLiteParameter SessionParam { 
			get {
				return this.sessionParam;
			}
			set {
				this.sessionParam = value;
			}
		}
		
		public SQLiteParameter StartTimeParam {
			get {
				return this.startTimeParam;
			}
			set {
				this.startTimeParam = value;
			}
		}
		
		public SQLiteParameter EndTimeParam { 
			get {
				return this.endTimeParam;
			}
			set {
				this.endTimeParam = value;
			}
		}
		
		public SQLiteParameter ExtraSamplesBeforeParam { 
			get {
				return this.extraSamplesBeforeParam;
			}
			set {
				this.extraSamplesBeforeParam = value;
			}
		}
		protected override string Statement {
			get {
				return BuilderResolver.IncreaseConfig(40026);
			}
		}

		/// <summary>
		/// Created in this order, so the four take positions 0 to 3 in the command's parameter
		/// collection.
		/// </summary>
		protected override void IncreaseConfig() {
			SessionParam = RebuildControl(BuilderResolver.IncreaseConfig(39722), System.Data.DbType.Int32);
			StartTimeParam = RebuildControl(BuilderResolver.IncreaseConfig(41150), System.Data.DbType.Int64);
			EndTimeParam = RebuildControl(BuilderResolver.IncreaseConfig(41171), System.Data.DbType.Int64);
			ExtraSamplesBeforeParam = RebuildControl(BuilderResolver.IncreaseConfig(41188), System.Data.DbType.Int32);
		}
	}
}
