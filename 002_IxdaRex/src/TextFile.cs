/*
 * Resolves a ControlService to one IP address, either synchronously (ecu) or on the thread pool
 * (ecv). An address already set to something other than IPAddress.None is returned without a
 * lookup. Otherwise FormList.IncreaseConfig looks up the hostname for the service's address
 * family. A NoName result or any other non-zero result throws PaneSettings, and the first IPv4 or
 * IPv6 address found is returned.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace IxdaRex
{
	public sealed partial class TextFile
	{
		/// <summary>
		/// A result cast to zero counts as success; the single address is placed in the one-slot
		/// array from ControlSite.IncreaseConfig(1).
		/// </summary>
		private static IPAddress[] IncreaseConfig(ControlService service)
		{
			FormList.ProcessFactory lookup = FormList.IncreaseConfig(service.Hostname, service.AddressFamily);
			if (lookup.Result == FormList.PluginLayout.NoName)
			{
				throw new PaneSettings(string.Format(BuilderResolver.IncreaseConfig(117990), service.Hostname));
			}
			if ((int)lookup.Result != 0)
			{
				throw new PaneSettings(ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(118047), lookup.Result.ToString()));
			}
			IPAddress[] addresses = ControlSite.IncreaseConfig(1);
			addresses[0] = lookup.Address;
			return addresses;
		}

		public static IPAddress ecu(ControlService service)
		{
			if (!service.IPAddress.Equals(IPAddress.None))
			{
				return service.IPAddress;
			}
			IPAddress[] addresses = IncreaseConfig(service);
			return IncreaseConfig(addresses, service);
		}

		public async static Task<IPAddress> ecv(ControlService service)
		{
			if (!service.IPAddress.Equals(IPAddress.None))
			{
				return service.IPAddress;
			}
			// Task.Run moves the blocking lookup off the caller's thread; a PaneSettings thrown
			// there surfaces at the await.
			IPAddress[] reResolveAsyncResult = await Task.Run(() => IncreaseConfig(service));
			return IncreaseConfig(reResolveAsyncResult, service);
		}

		/// <summary>
		/// The first IPv4 or IPv6 address of the lookup; with none, the lookup fails naming the
		/// host.
		/// </summary>
		private static IPAddress IncreaseConfig(IPAddress[] addresses, ControlService service)
		{
			foreach (var address in addresses)
			{
				if (IncreaseConfig(address))
				{
					return address;
				}
			}
			throw new PaneSettings(string.Format(BuilderResolver.IncreaseConfig(117990), service.Hostname));
		}

		private static bool IncreaseConfig(IPAddress address)
		{
			// Only IPv4 and IPv6 addresses are accepted.
			return address.AddressFamily == AddressFamily.InterNetwork || address.AddressFamily == AddressFamily.InterNetworkV6;
		}
	}
}
