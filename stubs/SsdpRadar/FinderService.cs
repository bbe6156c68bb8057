// Stand-in for the SsdpRadar library (not served here): finds UPnP devices on the local network with SSDP M-SEARCH and reads each device's friendly name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using System.Xml.Linq;

namespace SsdpRadar {
	public class SsdpDevice {
		public IPAddress RemoteEndPoint { get; internal set; }
		public string Server { get; internal set; }
		public DeviceInfo Info { get; internal set; }
	}

	public class DeviceInfo {
		public string FriendlyName { get; internal set; }
	}

	public static class FinderService {
		static readonly IPEndPoint Multicast = new IPEndPoint(IPAddress.Parse("239.255.255.250"), 1900);
		static readonly byte[] Search = Encoding.ASCII.GetBytes(
			"M-SEARCH * HTTP/1.1\r\nHOST: 239.255.255.250:1900\r\nMAN: \"ssdp:discover\"\r\nMX: 1\r\nST: ssdp:all\r\n\r\n");

		/// <summary>
		/// Sends the search searchCount times, searchInterval apart, and posts each device that
		/// answers once; the block completes when listenTime has passed or on cancellation.
		/// </summary>
		public static ISourceBlock<SsdpDevice> StreamDevices(int searchCount, TimeSpan searchInterval, TimeSpan listenTime, CancellationToken cancellationToken) {
			var devices = new BufferBlock<SsdpDevice>();
			Task.Run(async () => {
				try {
					await Find(devices, searchCount, searchInterval, listenTime, cancellationToken);
				} catch (SocketException) {
				} catch (ObjectDisposedException) {
				} finally {
					devices.Complete();
				}
			});
			return devices;
		}

		static async Task Find(BufferBlock<SsdpDevice> devices, int searchCount, TimeSpan searchInterval, TimeSpan listenTime, CancellationToken cancellationToken) {
			using (var udp = new UdpClient(0))
			using (cancellationToken.Register(udp.Close)) {
				var seen = new HashSet<string>();
				DateTime end = DateTime.UtcNow + listenTime, nextSearch = DateTime.UtcNow;
				for (int sent = 0; DateTime.UtcNow < end && !cancellationToken.IsCancellationRequested;) {
					if (sent < searchCount && DateTime.UtcNow >= nextSearch) {
						udp.Send(Search, Search.Length, Multicast);
						sent++;
						nextSearch += searchInterval;
					}
					DateTime wake = sent < searchCount && nextSearch < end ? nextSearch : end;
					udp.Client.ReceiveTimeout = Math.Max(1, (int)(wake - DateTime.UtcNow).TotalMilliseconds);
					var from = new IPEndPoint(IPAddress.Any, 0);
					byte[] reply;
					try {
						reply = udp.Receive(ref from);
					} catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut) {
						continue;
					}
					var headers = Headers(Encoding.ASCII.GetString(reply));
					string location, server;
					headers.TryGetValue("LOCATION", out location);
					headers.TryGetValue("SERVER", out server);
					if (seen.Add(location ?? from.Address.ToString()))
						devices.Post(new SsdpDevice { RemoteEndPoint = from.Address, Server = server, Info = await ReadInfo(location) });
				}
			}
		}

		static Dictionary<string, string> Headers(string reply) {
			return reply.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).Skip(1)
				.Select(line => line.Split(new[] { ':' }, 2)).Where(pair => pair.Length == 2)
				.GroupBy(pair => pair[0].Trim().ToUpperInvariant())
				.ToDictionary(group => group.Key, group => group.First()[1].Trim());
		}

		/// <summary>Reads the friendly name from the device description at location; null when it can't be had.</summary>
		static async Task<DeviceInfo> ReadInfo(string location) {
			if (location == null)
				return null;
			try {
				using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) }) {
					var description = XDocument.Parse(await http.GetStringAsync(location));
					var name = description.Descendants().FirstOrDefault(e => e.Name.LocalName == "friendlyName");
					return name == null ? null : new DeviceInfo { FriendlyName = name.Value };
				}
			} catch (Exception) {
				return null;
			}
		}
	}
}
