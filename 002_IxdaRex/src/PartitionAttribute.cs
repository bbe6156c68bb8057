/*
 * A loss column that shows PacketLossPercent only for rows with at least one lost packet, and
 * allows up to three decimals. Sorting uses the percentage directly, so blank cells still take
 * their place in the order.
 */
using System;
using Seldevel.Model;

namespace IxdaRex
{
	public sealed class PartitionAttribute : MemoryScope
	{
        public static string	managerMap = "LostPercentColumn";

        public PartitionAttribute()
		{
			this.Name = BuilderResolver.IncreaseConfig( 4382 );
			this.Caption = BuilderResolver.IncreaseConfig( 95415 );
			this.MenuCaption = BuilderResolver.IncreaseConfig( 95422 );
			this.Hint = BuilderResolver.IncreaseConfig( 95445 );
			this.CanChangeVisible = true;
			this.SizeAbility = 0f;
			// Raises the maximum decimal places from the default 2 to 3 before the width is set.
			base.managerMap = 3;
			// Lists two statistics, but RebuildControl reads the lost count through
			// StatDefs.LostPacketCount rather than this array.
			this.StatsNeeded = new string[] { BuilderResolver.IncreaseConfig( 94406 ), BuilderResolver.IncreaseConfig( 94548 ) };
			this.Visible = true;
			base.CopyResource = 45f;
		}

		public override string RebuildControl( ActionInfo a )
		{
			// Rows without Stats count as 0 lost packets and show nothing.
			var			lostPacketCount = a.Stats?.StatDefs.LostPacketCount[ a.Stats, 0 ] ?? 0;
			if( lostPacketCount > 0 )
			{
				// For example, a lost count of 2 with PacketLossPercent 12.5 is formatted; a count
				// of 0 leaves the cell blank.
				return this.FormatValue( a.PacketLossPercent );
			}

			return string.Empty;
		}

        /// <summary>
        /// Sorts by PacketLossPercent even for hops whose cells are blank.
        /// </summary>
        public override int Compare( ActionInfo x, ActionInfo y )
        {
            return Nullable.Compare( x?.PacketLossPercent, y?.PacketLossPercent );
        }
    }
}
