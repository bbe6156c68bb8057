/*
 * Prepares a formatted SQLite command bound to two Int32 and three String parameters; running it
 * through RebuildControl() gives its scalar as an int. The three String names and the host id name
 * use the same keys as TreeNodeProvider, so both commands take the same named values, with a
 * session id here in place of its id.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;

namespace IxdaRex {
	public sealed class PcitureList : BookmarkSet {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter sessionParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter ipParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter dnsParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter descriptionParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter hostIDParam;
		
		public PcitureList(SQLiteConnection connection, SQLiteTransaction transaction = null) : base(connection, transaction) {
		}
		
		public SQLiteParameter SessionParam {
			get {
				return this.sessionParam;
			}
			set {
				this.sessionParam = value;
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
		/// Evaluated once in the base constructor, so both strings are resolved when the object is
		/// built, not on each run.
		/// </summary>
		protected override string Statement {
			get {
				return string.Format (BuilderResolver.IncreaseConfig(41564), BuilderResolver.IncreaseConfig(26571));
			}
		}

		/// <summary>
		/// Int32 for the session and host ids and String for the three text fields; each DbType
		/// tells the provider how to bind that parameter's Value.
		/// </summary>
		protected override void IncreaseConfig() {
			SessionParam = RebuildControl (BuilderResolver.IncreaseConfig(39722), System.Data.DbType.Int32);
			IPParam = RebuildControl (BuilderResolver.IncreaseConfig(41808), System.Data.DbType.String);
			DNSParam = RebuildControl (BuilderResolver.IncreaseConfig(41815), System.Data.DbType.String);
			DescriptionParam = RebuildControl (BuilderResolver.IncreaseConfig(41824), System.Data.DbType.String);
			HostIDParam = RebuildControl (BuilderResolver.IncreaseConfig(35471), System.Data.DbType.Int32);
		}
	}
}
