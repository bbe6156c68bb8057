/*
 * Finds network interfaces with at least one IPv4 gateway and pairs each with its IPv4 unicast
 * addresses; interfaces with no gateway or only IPv6 gateways are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace IxdaRex
{
	public static class TemplateList
	{
		private sealed class NodeTree
		{
			public NetworkInterface NetworkInterface { get; set; }
			public UnicastIPAddressInformation[] IPAddresses { get; set; }
		}
		
		/// <summary>
		/// Lazy iterator: interfaces are queried only as the caller enumerates.
		/// </summary>
		private static IEnumerable<NodeTree> GetGatewayInterfaces ()
		{
			foreach (var n in NetworkInterface.GetAllNetworkInterfaces ())
			{
				var currentNetworkInterface = new NodeTree { NetworkInterface = n };
				var graph = n.GetIPProperties ();
				var gateways = graph.GatewayAddresses;
				if (gateways.Count == 0 || !gateways.Any (IsIPv4))
					continue;
				
				currentNetworkInterface.IPAddresses = graph.UnicastAddresses.Where (IsIPv4).ToArray ();
				yield return currentNetworkInterface;
			}
		}
		
		/// <summary>
		/// Gateway and unicast entries are unrelated types, so each needs its own overload; the
		/// method group given to Any or Where picks the matching one.
		/// </summary>
		private static bool IsIPv4 (GatewayIPAddressInformation gateway)
		{
			return gateway.Address.AddressFamily == AddressFamily.InterNetwork;
		}
		
		private static bool IsIPv4 (UnicastIPAddressInformation address)
		{
			return address.Address.AddressFamily == AddressFamily.InterNetwork;
		}
	}
}
