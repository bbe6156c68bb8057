/*
 * Pairs one SQL statement, read from Statements, with three integer parameters, on top of the
 * TextFileSet base. The connection and the optional transaction go straight to the base
 * constructor, and an omitted transaction arrives there as null. IncreaseConfig builds the three
 * parameters with RebuildControl and stores them in the public properties.
 */
namespace IxdaRex
{
	public sealed class ResourceSerializer : TextFileSet
	{
		public ResourceSerializer(
			global::System.Data.SQLite.SQLiteConnection connection,
			global::System.Data.SQLite.SQLiteTransaction transaction = default(global::System.Data.SQLite.SQLiteTransaction))
			: base(connection, transaction)
			{ }

		public global::System.Data.SQLite.SQLiteParameter RouteParam { get; set; }

		public global::System.Data.SQLite.SQLiteParameter HostParam { get; set; }

		public global::System.Data.SQLite.SQLiteParameter HopParam { get; set; }

		protected override string Statement => Statements.EraseMappingOfIxdaRex;

		protected override void IncreaseConfig()
		{
			// Each parameter gets its own Statements entry and DbType.Int32. The setters are
			// public, so a later IncreaseConfig call overwrites any parameter a caller assigned.
			RouteParam = RebuildControl(Statements.SetRegistryOfIxdaRex, global::System.Data.DbType.Int32);
			HostParam = RebuildControl(Statements.AppendObjectOfIxdaRex, global::System.Data.DbType.Int32);
			HopParam = RebuildControl(Statements.SetTemplateOfIxdaRex, global::System.Data.DbType.Int32);
		}	//	#	protected override void IncreaseConfig()
	}	//	#	public sealed class ResourceSerializer : TextFileSet
}	//	#	namespace IxdaRex
