/*
 * Collects what has been learned about one device at a fixed IP address: MAC address and vendor,
 * ping latency, discovery protocols, descriptions and hostname. Each settable property stores the
 * raw value and refreshes a cached display string where one exists. It then raises its own change
 * event, but only when its change test passes. GetValue exposes the same data as comparable values
 * per column, and ToString joins the display strings into one line.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using OuiManuf;
using Seldevel.NetworkDiscovery;

namespace IxdaRex
{
	public sealed class DriveLoader
	{
		static string MacSeparator => ContextTree.ReplaceRegistry (17713);
		static string ProtocolSeparator => ContextTree.ReplaceRegistry (2141);
		static string DescriptionSeparator => ContextTree.ReplaceRegistry (17716);
		static string DisplayFormat => ContextTree.ReplaceRegistry (17723);
		static string ByteFormat => ContextTree.ReplaceRegistry (18001);
		
		public DriveLoader (IPAddress ipa)
		{
			IP = ipa;
			IPString = ipa.ToString ();
		}
		
		public IPAddress IP
		{
			get;
			private set;
		}
		
		public string IPString
		{
			get;
			private set;
		}
		
		string macAddressString = string.Empty;
		public event Action MacAddressChanged;
		
		public string MacAddressString
		{
			get { return macAddressString; }
			private set { macAddressString = value; }
		}
		
		PhysicalAddress macAddress = null;
		public PhysicalAddress MacAddress
		{
			get { return macAddress; }
			set
			{
				// When no address is stored yet, any assignment counts as a change; otherwise
				// PhysicalAddress.Equals compares the bytes, so an equal address in a new instance
				// raises no event.
				if (!(macAddress?.Equals(value) ?? false))
				{
					macAddress = value;
					// Each byte is formatted with ByteFormat and the pieces are joined with
					// MacSeparator.
					MacAddressString = string.Join (MacSeparator, macAddress.GetAddressBytes ().Select (FormatByte));
					MacAddressChanged?.Invoke ();
				}
			}
		}
		
		static string FormatByte(byte value) => value.ToString (ByteFormat);
		
		public event Action MacVendorChanged;
		
		string macVendorString = string.Empty;
		public string MacVendorString
		{
			get { return macVendorString; }
			private set { macVendorString = value; }
		}
		
		MacVendorInfo macVendor = null;
		public MacVendorInfo MacVendor
		{
			get { return macVendor; }
			set
			{
				// Vendor change is judged by reference: a different MacVendorInfo with the same
				// organization still refreshes the string and raises MacVendorChanged.
				if (macVendor == null || !ReferenceEquals (macVendor, value))
				{
					macVendor = value;
					MacVendorString = BitmapProvider.ReplaceRegistry (macVendor?.Organization ?? string.Empty);
					MacVendorChanged?.Invoke ();
				}
			}
		}
		
		public event Action PingLatencyChanged;
		
		/// <summary>
		/// Starts as NaN; since NaN never equals itself, assigning NaN again still passes the check
		/// below and raises PingLatencyChanged.
		/// </summary>
		float pingLatency = float.NaN;
		public float PingLatency
		{
			get { return pingLatency; }
			set
			{
				if (pingLatency != value)
				{
					pingLatency = value;
					PingLatencyChanged?.Invoke ();
				}
			}
		}
		
		public event Action DiscoveryProtocolsChanged;
		
		string[] discoveryProtocols;
		public string[] DiscoveryProtocols
		{
			get { return discoveryProtocols; }
			set
			{
				// Arrays are compared by reference, so editing the stored array in place does not
				// refresh DiscoveryProtocolsString; a new array must be assigned.
				if (discoveryProtocols != value)
				{
					discoveryProtocols = value;
					DiscoveryProtocolsString = string.Join (ProtocolSeparator, discoveryProtocols);
					DiscoveryProtocolsChanged?.Invoke ();
				}
			}
		}
		
		string discoveryProtocolsString = string.Empty;
		public event Action DescriptionsChanged;
		
		public string DiscoveryProtocolsString
		{
			get { return discoveryProtocolsString; }
			private set { discoveryProtocolsString = value; }
		}
		
		string[] descriptions;
		public string[] Descriptions
		{
			get { return descriptions; }
			set
			{
				if (descriptions != value)
				{
					descriptions = value;
					DescriptionsString = string.Join (DescriptionSeparator, descriptions);
					DescriptionsChanged?.Invoke ();
				}
			}
		}
		
		string descriptionsString = string.Empty;
		public string DescriptionsString
		{
			get { return descriptionsString; }
			private set { descriptionsString = value; }
		}
		
		string hostname = string.Empty;
		public event Action HostnameChanged;
		
		public string Hostname
		{
			get { return hostname; }
			set
			{
				// Whether the hostname changed is decided by StubTable.ReplaceRegistry on the old
				// and new values, not by string equality here.
				if (StubTable.ReplaceRegistry(hostname, value))
				{
					hostname = value;
					HostnameChanged?.Invoke ();
				}
			}
		}
		
		public IComparable GetValue(DeviceInfoColumnType columnType)
		{
			switch (columnType)
			{
			case DeviceInfoColumnType.IP:
			// IP and any unlisted column type share this branch; PingLatency comes back as a boxed
			// float, the rest as their cached strings.
			default:
				return (IComparable) DeviceConverter.eye (IP);
			case DeviceInfoColumnType.Hostname:
				return Hostname;
			case DeviceInfoColumnType.Protocols:
				return DiscoveryProtocolsString;
			case DeviceInfoColumnType.MacAddr:
				return MacAddressString;
			case DeviceInfoColumnType.MacVender:
				return MacVendorString;
			case DeviceInfoColumnType.PingLatency:
				return (IComparable) PingLatency;
			case DeviceInfoColumnType.Descriptions:
				return DescriptionsString;
			}
		}
		
		public override string ToString()
		{
			// DisplayFormat receives IP, protocols, MAC, vendor, hostname, latency and
			// descriptions as items 0 to 6.
			return string.Format (string.Format (DisplayFormat, IPString, DiscoveryProtocolsString, MacAddressString, MacVendorString, Hostname, PingLatency, DescriptionsString));
		}
	}
}
