/*
 * A base for integer statistic columns: cell text still comes from DeploymentConverter, while
 * sorting compares the first listed statistic read as int?. Cells are right-side aligned by
 * default through DeviceToken.timerPosition.
 */
using System;
using Seldevel.Model;

namespace IxdaRex
{
	/// <summary>
	/// Basic numeric column. Has standart comparer for IRouteHostStat value
	/// </summary>
	public class Editor : DeploymentConverter
	{
		public Editor()
		{
			this.Align = DeviceToken.timerPosition; // default alignment
		}

        public override int Compare( ActionInfo x, ActionInfo y )
		{
			// When a row has no Stats, DeviceContext.managerMap is used as the lookup index and
			// the read itself gives null.
			var              d1 = x.Stats != null ? x.Stats.StatDefs.IncreaseConfig( this.StatsNeeded[ 0 ] ) : DeviceContext.managerMap;
			var              a = x?.Stats?.GetValue<int?>( d1 ) ?? default;
			var              d2 = y.Stats != null ? y.Stats.StatDefs.IncreaseConfig( this.StatsNeeded[ 0 ] ) : DeviceContext.managerMap;
			var              b = y?.Stats?.GetValue<int?>( d2 ) ?? default;

            // Nullable.Compare places rows with no value before rows with any value.
            return Nullable.Compare<int>( a, b );
        }
	}
}
