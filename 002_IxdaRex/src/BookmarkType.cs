/*
 * A numeric column that shows a row's LastLatency and sorts through the MemoryScope comparer on
 * its one listed statistic. The shown text comes from LastLatency rather than from that statistic.
 */
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class BookmarkType : MemoryScope
	{
		public static string	managerMap = "LastLatencyColumn";

        public BookmarkType()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4354 );
			this.Caption = BuilderResolver.IncreaseConfig( 95151 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 95158 );
			this.Hint = BuilderResolver.IncreaseConfig( 95189 );
			this.CanChangeVisible = true;
			this.SizeAbility = 0f;
			this.StatsNeeded = new string[] { BuilderResolver.IncreaseConfig( 95300 ) };
			this.Visible = true;
			base.CopyResource = 45f;
		}

		public override string RebuildControl( ActionInfo a )
		{
			// When GroupLoader.RebuildControl accepts the latency value, the cell shows a fixed
			// replacement text instead of a number.
			if( GroupLoader.RebuildControl( a.LastLatency ) )
			{
				return BuilderResolver.IncreaseConfig( 215 );
			}

			// A negative latency gives a blank cell; for example, -1 shows nothing and 12.5 goes
			// through FormatValue.
			return ( a.LastLatency < 0f ) == false ? this.FormatValue( a.LastLatency ) : string.Empty;
		}
	}
}
