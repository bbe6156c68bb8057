/*
 * Prepares an SQLite command bound to an Int32 id, three String fields and an Int32 host id, run
 * through TextFileSet's non-query, reader or scalar methods. Its parameter names match
 * PcitureList's for the three strings and the host id, and DirectorySet's for the id. All five
 * parameters are added during base construction, so callers set only their Values before each run.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;

namespace IxdaRex {
	public sealed class TreeNodeProvider: TextFileSet {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter idParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter ipParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter dnsParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter descriptionParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter hostIDParam;

		public TreeNodeProvider(SQLiteConnection connection, SQLiteTransaction transaction = null) : base(connection, transaction) {
		}
		
		public SQLiteParameter IDParam {
			get {
				return this.idParam;
			}
			set {
				this.idParam = value;
			}
		}
		
		public SQLiteParameter IPParam {
			get {
				return this.ipParam;
			}
			set {
				this.ipParam = value;
			}
		}
		
		public SQLiteParameter DNSParam {
			get {
				return this.dnsParam;
			}
			set {
				this.dnsParam = value;
			}
		}
		
		public SQLiteParameter DescriptionParam {
			get {
				return this.descriptionParam;
			}
			set {
				this.descriptionParam = value;
			}
		}
		
		public SQLiteParameter HostIDParam {
			get {
				return this.hostIDParam;
			}
			set {
				this.hostIDParam = value;
			}
		}

		/// <summary>
		/// Read by the base constructor before this class's constructor body runs, so it returns
		/// only the resolved string and uses no instance state.
		/// </summary>
		protected override string Statement {
			get {
				return BuilderResolver.IncreaseConfig(41849);
			}
		}

		/// <summary>
		/// This order fixes the parameters' positions in the collection, with the id first and the
		/// host id last.
		/// </summary>
		protected override void IncreaseConfig() {
			IDParam = RebuildControl(BuilderResolver.IncreaseConfig(34984), System.Data.DbType.Int32);
			IPParam = RebuildControl (BuilderResolver.IncreaseConfig(41808), System.Data.DbType.String);
			DNSParam = RebuildControl (BuilderResolver.IncreaseConfig(41815), System.Data.DbType.String);
			DescriptionParam = RebuildControl (BuilderResolver.IncreaseConfig(41824), System.Data.DbType.String);
			HostIDParam = RebuildControl (BuilderResolver.IncreaseConfig(35471), System.Data.DbType.Int32);
		}
	}
}
