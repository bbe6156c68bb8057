/*
 * Orders ActionInfo items by a key built from each item's collector id and host id.
 */
using System;
using Seldevel.ViewModel;
using System.Collections.Generic;
namespace IxdaRex {
	public sealed class CollectorHostComparer: IComparer<ActionInfo> {
		public CollectorHostComparer () {}
		public int Compare (ActionInfo x, ActionInfo y) {
			// Both items, and their Collector and Host, must be non-null, or the member access
			// throws.
			var keyX = SelectionInvoker.IncreaseConfig(x.Collector.CollectorId, x.Host.HostID);
			var keyY = SelectionInvoker.IncreaseConfig(y.Collector.CollectorId, y.Host.HostID);
			return keyX.CompareTo (keyY);
		}
	}
}
