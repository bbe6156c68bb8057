/*
 * Prepares a formatted SQLite command, bound to an Int32, a String and an Int64 parameter, whose
 * scalar RebuildControl() converts to an int. Its text is built like Assembly's and PcitureList's,
 * with the same format argument key.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;

namespace IxdaRex {
	internal sealed class EditorEventArgs : BookmarkSet {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter idParam; 
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter sessionIDParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter contentsParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter dateParam;
		
		public EditorEventArgs(SQLiteConnection connection, SQLiteTransaction transaction = null) : base(connection, transaction) {
		}
		
		public SQLiteParameter IDParam {
			get {
				return this.idParam;
			}
			set {
				this.idParam = value;
			}
		}
		
		public SQLiteParameter SessionIDParam {
			get { 
				return this.sessionIDParam;
			}
			set {
				this.sessionIDParam = value;
			}
		}
		
		public SQLiteParameter ContentsParam {
			get {
				return this.contentsParam;
			}
			set {
				this.contentsParam = value;
			}
		}
		
		public SQLiteParameter DateParam {
			get {
				return this.dateParam;
			}
			set {
				this.dateParam = value;
			}
		}
		
		/// <summary>
		/// Format places the second resolved string into the placeholders of the first; a brace in
		/// the first that is not a valid placeholder makes string.Format throw FormatException,
		/// which then comes out of the constructor.
		/// </summary>
		protected override string Statement {
			get {
				return string.Format (BuilderResolver.IncreaseConfig(41355), BuilderResolver.IncreaseConfig(26571));
			}
		}

		/// <summary>
		/// Runs from the base constructor; a parameter joins the command only through
		/// RebuildControl(name, type), so assigning a property alone never adds one.
		/// </summary>
		protected override void IncreaseConfig() {
			SessionIDParam = RebuildControl (BuilderResolver.IncreaseConfig(35450), System.Data.DbType.Int32);
			ContentsParam = RebuildControl (BuilderResolver.IncreaseConfig(41336), System.Data.DbType.String);
			DateParam = RebuildControl (BuilderResolver.IncreaseConfig(41553), System.Data.DbType.Int64);
		}
	}
}
