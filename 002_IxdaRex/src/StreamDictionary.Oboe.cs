/*
 * Gives the TextFileSet base the SetSourceOfIxdaRex statement and two Int32 parameters. The
 * connection and transaction pass to the base unchanged, and the transaction is null when omitted.
 * IncreaseConfig creates both parameters through RebuildControl and keeps them in IDParam and
 * PopularityParam.
 */
namespace IxdaRex
{
	public sealed class StreamDictionary : TextFileSet
	{
		public StreamDictionary(
			global::System.Data.SQLite.SQLiteConnection connection,
			global::System.Data.SQLite.SQLiteTransaction transaction = default(global::System.Data.SQLite.SQLiteTransaction))
			: base(connection, transaction)
			{ }

		public global::System.Data.SQLite.SQLiteParameter IDParam { get; set; }

		public global::System.Data.SQLite.SQLiteParameter PopularityParam { get; set; }

		protected override string Statement => Statements.SetSourceOfIxdaRex;

		protected override void IncreaseConfig()
		{
			IDParam = RebuildControl(Statements.ReplaceRegistryOfIxdaRex, global::System.Data.DbType.Int32);
			// This uses the same CreateInstanceOfIxdaRex entry as ToolboxSerializer's popularity
			// parameter.
			PopularityParam = RebuildControl(Statements.CreateInstanceOfIxdaRex, global::System.Data.DbType.Int32);
		}	//	#	protected override void IncreaseConfig()
	}	//	#	public sealed class StreamDictionary : TextFileSet
}	//	#	namespace IxdaRex
