/*
 * Compares device layouts by their Info through a chain of ActionInfo comparers and returns the
 * first non-zero result. Descending order swaps the arguments rather than negating the result.
 * With no comparers, or when all of them tie, the result is 0.
 */
using System.Collections.Generic;
using Seldevel.ViewModel;
namespace IxdaRex {
	public sealed class TargetItemComparer: IComparer<DeviceLayout> {
		readonly IEnumerable<IComparer <ActionInfo>> comparers;
		bool ascending;
		public TargetItemComparer (IEnumerable<IComparer<ActionInfo>> comparers, bool ascending) {
			this.comparers = comparers;
			this.ascending = ascending;
		}
		public int Compare (DeviceLayout x, DeviceLayout y) {
			var result = 0;
			foreach(var comparer in comparers) {
				if (ascending) {
					// A null layout passes a null Info, which each comparer then has to accept.
					result = comparer.Compare (x?.Info, y?.Info);
				} else {
					result = comparer.Compare (y?.Info, x?.Info);
				}
				if (result != 0)
					break;
			}
			return result;
		}
	}
}
