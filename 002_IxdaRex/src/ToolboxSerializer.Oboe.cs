/*
 * Supplies the BookmarkSet base with a statement assembled from two Statements entries, plus two
 * Int32 parameters. The connection and an optional transaction, null when omitted, go to the base
 * unchanged. IncreaseConfig fills SessionParam and PopularityParam through RebuildControl.
 */
namespace IxdaRex
{
	public sealed class ToolboxSerializer : BookmarkSet
	{
		public ToolboxSerializer(
			global::System.Data.SQLite.SQLiteConnection connection,
			global::System.Data.SQLite.SQLiteTransaction transaction = default(global::System.Data.SQLite.SQLiteTransaction))
			: base(connection, transaction)
			{ }

		public global::System.Data.SQLite.SQLiteParameter SessionParam { get; set; }

		public global::System.Data.SQLite.SQLiteParameter PopularityParam { get; set; }

		/// <summary>
		/// The text is rebuilt on every read: string.Format fills the placeholders in
		/// SetMethodOfIxdaRex with UpdateParserOfIxdaRex.
		/// </summary>
		protected override string Statement { get => string.Format(Statements.SetMethodOfIxdaRex, Statements.UpdateParserOfIxdaRex); }

		protected override void IncreaseConfig()
		{
			SessionParam = RebuildControl(Statements.SliceInterfaceOfIxdaRex, global::System.Data.DbType.Int32);
			PopularityParam = RebuildControl(Statements.CreateInstanceOfIxdaRex, global::System.Data.DbType.Int32);
		}	//	#	protected override void IncreaseConfig()
	}	//	#	public sealed class ToolboxSerializer : BookmarkSet
}	//	#	namespace IxdaRex
