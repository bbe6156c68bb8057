/*
 * Base for columns that sort on an integer stat. For each row it looks up the definition named by
 * StatsNeeded[0] in that row's registry, reads the value as int? with null as default, and puts
 * nulls first.
 */
using System;

namespace IxdaRex {
	public class VectorManager : DockingPaneAttribute {
		public VectorManager() {
			Align = ActivityLoader.optionsInitialized;
		}

		/// <summary>
		/// StatsNeeded must hold at least one name, or indexing [0] throws; NetworkToken overrides
		/// this to sort on TotalPacketCount directly.
		/// </summary>
		public override int Compare(EmulatorSettings x, EmulatorSettings y) {
			Seldevel.Model.IHostStatDef thisStatDef = x.Stats?.StatDefs.ReplaceRegistry(StatsNeeded[0]);
			int? thisAverage = x?.Stats?.GetValue<int?>(thisStatDef, null);
			Seldevel.Model.IHostStatDef otherStatDef = y.Stats?.StatDefs.ReplaceRegistry(StatsNeeded[0]);
			int? otherAverage = y?.Stats?.GetValue<int?>(otherStatDef, null);
			return Nullable.Compare(thisAverage, otherAverage);
		}
	}
}
