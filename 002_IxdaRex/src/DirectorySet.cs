/*
 * Prepares one SQLite command whose text comes from a single resolved key, bound to an Int32 and a
 * String parameter that callers fill before running it through TextFileSet's RebuildControl(),
 * dwn() or dwo().
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;

namespace IxdaRex {
	internal sealed class DirectorySet : TextFileSet {
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter idParam;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private SQLiteParameter contentsParam;

		public DirectorySet(SQLiteConnection connection, SQLiteTransaction transaction = null) : base(connection, transaction) {
		}
		
		public SQLiteParameter IDParam { 
			get {
				return this.idParam;
			}
			set {
				this.idParam = value;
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
		
		protected override string Statement {
			get {
				return BuilderResolver.IncreaseConfig(41225);
			}
		}

		/// <summary>
		/// Runs inside the base constructor, after the command text is set; TreeNodeProvider uses
		/// the same id name key and EditorEventArgs the same contents key.
		/// </summary>
		protected override void IncreaseConfig() {
			IDParam = RebuildControl(BuilderResolver.IncreaseConfig(34984), System.Data.DbType.Int32);
			ContentsParam = RebuildControl(BuilderResolver.IncreaseConfig(41336), System.Data.DbType.String);
		}
	}
}
