using System;
using System.Linq;
using Seldevel.Model;

namespace IxdaRex
{
	/// <summary>
	/// Basic cell column. By default, shows the first needed statistic as text
	/// </summary>
	public class DeploymentConverter : DomainTable
	{
		public DeploymentConverter()
		{
			this.Align = DeviceToken.managerMap; // default alignment
		}

        /// <summary>
        /// Sorts by the rendered text, so numeric values stored as text compare character by
        /// character ("10" sorts before "9").
        /// </summary>
        public override int Compare( ActionInfo x, ActionInfo y )
		{
			string           a = this.RebuildControl( x ), b = this.RebuildControl( y );

            return a.CompareTo( b );
        }

		public override string RebuildControl( ActionInfo a )
		{
			// With no needed statistic, the cell is empty rather than failing on index 0.
			if( this.StatsNeeded?.Count() > 0 )
			{
				return Convert.ToString( a.Stats[ a.Stats.StatDefs.IncreaseConfig( this.StatsNeeded[ 0 ] ) ] );
			}

			return String.Empty;
		}
	}
}
