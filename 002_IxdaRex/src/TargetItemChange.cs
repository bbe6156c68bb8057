/*
 * Pairs a device layout with the kind of summary change that applies to it.
 */
using Seldevel.Model;
namespace IxdaRex {
	public sealed class TargetItemChange {
		public TargetItemChange () {}
		public DeviceLayout TargetItem { get; set; }
		public SummaryChangeType Change { get; set; }
	}
}
