/*
 * Wraps one prepared SQLite command with four typed parameters, two Int32, one Int64 and one
 * Binary, whose text is built by formatting one resolved string with another. As a BookmarkSet,
 * running it through RebuildControl() returns the first column of the first row as an int. Callers
 * set each exposed parameter's Value before a run, and the values stay on the command, so a later
 * run reuses any value not changed.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;

namespace IxdaRex {
	public sealed class Assembly : BookmarkSet {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter sessionParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter routeParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter dateTimeParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter latenciesParam;
	
		public Assembly(SQLiteConnection connection, SQLiteTransaction transaction = null) : base(connection, transaction) {
		}

		public SQLiteParameter SessionParam {
			get {
				return this.sessionParam;
			}
			set {
				this.sessionParam = value;
			}
		}

		public SQLiteParameter RouteParam {
			get {
				return this.routeParam;
			}
			set {
				this.routeParam = value;
			}
		}

		public SQLiteParameter DateTimeParam {
			get {
				return this.dateTimeParam;
			}
			set {
				this.dateTimeParam = value;
			}
		}

		public SQLiteParameter LatenciesParam {
			get {
				return this.latenciesParam;
			}
			set {
				this.latenciesParam = value;
			}
		}

		/// <summary>
		/// Read once, by the TextFileSet constructor before this class's constructor body runs, so
		/// it must not depend on anything set there.
		/// </summary>
		protected override string Statement {
			get {
				return string.Format (BuilderResolver.IncreaseConfig(39478), BuilderResolver.IncreaseConfig(26571));
			}
		}

		protected override void IncreaseConfig() {
			SessionParam = RebuildControl(BuilderResolver.IncreaseConfig(39722), System.Data.DbType.Int32);
			RouteParam = RebuildControl(BuilderResolver.IncreaseConfig(39739), System.Data.DbType.Int32);
			DateTimeParam = RebuildControl(BuilderResolver.IncreaseConfig(39752), System.Data.DbType.Int64);
			LatenciesParam = RebuildControl(BuilderResolver.IncreaseConfig(39771), System.Data.DbType.Binary);
		}
	}
}
