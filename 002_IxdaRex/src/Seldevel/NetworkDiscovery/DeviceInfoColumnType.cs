/*
 * Device table column kinds, valued 0 to 6 in declaration order. Each member carries a
 * DataAnnotations Display name for showing to users, and that name can differ from the member
 * name.
 */
using System.ComponentModel.DataAnnotations;

namespace Seldevel.NetworkDiscovery {
	public enum DeviceInfoColumnType {
		[Display(Name="IP")]IP,
		[Display(Name="MAC Address")]MacAddr,
		[Display(Name="MAC Vendor")]MacVender,
		[Display(Name="Hostname")]Hostname,
		/// <summary>
		/// Display name "Ping" differs from the member name PingLatency.
		/// </summary>
		[Display(Name="Ping")]PingLatency,
		[Display(Name="Protocols")]Protocols,
		[Display(Name="Description")]Descriptions
	}
}
