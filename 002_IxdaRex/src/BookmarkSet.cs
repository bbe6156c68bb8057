/*
 * Adds a RebuildControl() that returns the command's scalar as an int and hides TextFileSet's
 * non-query method of the same name; Convert.ToInt32 turns a null result into 0 and throws past
 * the Int32 range.
 */
using System;
using System.Data.SQLite;

namespace IxdaRex {
	public abstract class BookmarkSet : TextFileSet {
		public BookmarkSet(SQLiteConnection connection, SQLiteTransaction transaction = null) : base(connection, transaction) {
		}
		
		public int RebuildControl() {
			return Convert.ToInt32(base.dwo());
		}
	}
}
