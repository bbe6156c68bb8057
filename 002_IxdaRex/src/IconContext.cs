/*
 * Finds the network interface the system routing table uses to reach an IP address. It runs
 * /sbin/route and matches the interface name in the output against NetworkInterface ids. Results
 * are cached per address in a shared dictionary guarded by a lock on that dictionary. The static
 * constructor hooks address and availability change events so that any network change clears the
 * cache; the public parameterless ReplaceRegistry clears it on demand.
 */
using Foundation;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace IxdaRex
{
	public static class IconContext
	{
		/// <summary>
		/// Shared by every caller; each read and write happens inside lock (interfaceCache).
		/// </summary>
		static Dictionary<IPAddress, NetworkInterface> interfaceCache = new Dictionary<IPAddress, NetworkInterface>();

		static IconContext()
		{
			NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(OnNetworkChanged);
			NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(OnNetworkChanged);
		}

		static void OnNetworkChanged(object sender,NetworkAvailabilityEventArgs e)
		{
			ReplaceRegistry();
		}

		static void OnNetworkChanged(object sender,EventArgs e)
		{
			ReplaceRegistry();
		}

		public static void ReplaceRegistry()
		{
			lock (interfaceCache)
			{
				interfaceCache.Clear();
			}
		}

		public static NetworkInterface ReplaceRegistry(IPAddress address)
		{
			lock (interfaceCache)
			{
				var matcher = new InterfaceIdMatcher();
				NetworkInterface networkInterface;
				// A cache hit returns without launching a process.
				if (interfaceCache.TryGetValue(address,out networkInterface))
					return networkInterface;
				var pipe = new NSPipe();
				var task = new NSTask();
				task.LaunchPath = "/sbin/route";
				// InterNetwork addresses get a plain query, and every other family gets -inet6.
				if (address.AddressFamily == AddressFamily.InterNetwork)
					task.Arguments = new string[] { "-n","get",address.ToString() };
				else
					task.Arguments = new string[] { "-n","get","-inet6",address.ToString() };
				task.StandardOutput = pipe;
				task.Launch();
				task.WaitUntilExit();

				string str = pipe.ReadHandle.ReadDataToEndOfFile().ToString(NSStringEncoding.UTF8);
				// Each line is split at its first colon only, so values that contain colons stay
				// whole. Lines without a colon are dropped, and keys and values are trimmed and
				// lowercased; for example "  Interface: en0" becomes interface → en0.
				var routeQuery = str.Split(new char[] { '\n','\r' },StringSplitOptions.RemoveEmptyEntries)
					.Select(line => line.Split(new char[] { ':' },2,StringSplitOptions.RemoveEmptyEntries))
					.Where(parts => parts.Count() == 2)
					.ToDictionary(parts => parts[0].Trim().ToLowerInvariant(),parts => parts[1].Trim().ToLowerInvariant());
				// With no interface entry, or no matching adapter below, null is returned and
				// nothing is cached, so a later call queries the route again.
				if (!routeQuery.TryGetValue("interface",out matcher.interfaceId))
					return null;
				networkInterface = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(matcher.Matches);
				if (networkInterface == null)
					return null;
				interfaceCache.Add(address,networkInterface);
				return networkInterface;
			}
		}

		sealed class InterfaceIdMatcher
		{
			internal string interfaceId;

			public InterfaceIdMatcher()
			{
			}

			internal bool Matches(NetworkInterface networkInterface)
			{
				// Case is ignored because the value from the route output was lowercased.
				return networkInterface.Id.Equals(interfaceId,StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
