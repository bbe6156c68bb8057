/*
 * Turns a host entry typed as text, or a query-string URI, into a ControlService. The result holds
 * either an IP address with an optional alias, or a hostname with an optional address-family
 * directive. It can be rendered back as display text or as a URI. IPAddress.None marks "no
 * address", and in that case Hostname and IPDirective describe the target. The Uri getter and
 * IncreaseConfig(Uri) map directive strings the same way, so a value written by Uri reads back
 * through IncreaseConfig(Uri).
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace IxdaRex
{
	public sealed class ControlService
	{
		private static string ipTypeLabel;
		private static string ipv6TypeLabel;

		public string Hostname { get; private set; }

		public string TypeName
		{
			get
			{
				return (IPDirective == AssistantCollection.categoryInstance) ? SR.controlService_Type_IPv6 : SR.controlService_Type_IP;
			}
		}

		/// <summary>
		/// The display form is "address alias" when an address is set. Otherwise it is the
		/// hostname, prefixed with the directive's type label when a directive other than
		/// managerMap is set.
		/// </summary>
		public string RebuildControl
		{
			get
			{
				var str = string.Empty;
				if (this.IPAddress != null && !this.IPAddress.Equals(System.Net.IPAddress.None))
				{
					str = this.IPAddress.ToString();
					if (!string.IsNullOrEmpty(this.Alias))
					{
						str = str + " " + this.Alias;
					}
				}
				else
				{
					str = (this.IPDirective != AssistantCollection.managerMap) 
							? ((IPDirective == AssistantCollection.categoryInstance) ? SR.controlService_Type_IPv6 : SR.controlService_Type_IP) + this.Hostname
							: this.Hostname;
				}
				return str;
			}
		}

		public AssistantCollection IPDirective { get; private set; }

		public AddressFamily AddressFamily
		{
			get
			{
				return (this.IPDirective == AssistantCollection.categoryInstance) ? AddressFamily.InterNetwork 
						: (this.IPDirective == AssistantCollection.timerPosition) ? AddressFamily.InterNetworkV6 
						: AddressFamily.Unspecified;
			}
		}

		public string CopyResource
		{
			get
			{
				return (IPDirective == AssistantCollection.categoryInstance) ? SR.controlService_Type_Ping6 : SR.controlService_Type_Ping;
			}
		}

		public Uri Uri
		{
			get
			{
				NameValueCollection args = new NameValueCollection();
				// IPAddress.None selects the hostname form. The directive is written only when it
				// differs from managerMap: categoryInstance maps to the IP6 directive string and
				// anything else to the IP one.
				if (!IPAddress.Equals(System.Net.IPAddress.None))
				{
					args.Add(SR.pingtask_UriArgs_IPAddress, IPAddress.ToString());
					if (!string.IsNullOrEmpty(Alias))
						args.Add(SR.pingtask_UriArgs_Alias, Alias);
				}
				else
				{
					args.Add(SR.pingtask_UriArgs_Hostname, Hostname);
					if (IPDirective != AssistantCollection.managerMap)
						args.Add(SR.pingtask_UriArgs_IPDirective, (IPDirective == AssistantCollection.categoryInstance) ? SR.pingtask_UriDirective_IP6 : SR.pingtask_UriDirective_IP);
				}

				var uri = new Uri(SR.pingtask_UriFormat + AssemblyType.RebuildControl(args));

				return uri;
			}
		}
		public IPAddress IPAddress { get; set; }
		public string Alias { get; private set; }

		public static ControlService IncreaseConfig(Uri uri)
		{
			var pt = new ControlService();

			// Each lookup below is checked for null, so absent keys fall back to an empty
			// hostname, IPAddress.None and an unchanged directive.
			var queryParameters = AssemblyType.IncreaseConfig(uri.Query);

			pt.Hostname = queryParameters[SR.pingtask_UriArgs_Hostname] ?? string.Empty;
			var rawIPAddress = queryParameters[SR.pingtask_UriArgs_IPAddress];
			pt.IPAddress = (rawIPAddress != null ? System.Net.IPAddress.Parse(rawIPAddress) : null) ?? System.Net.IPAddress.None;

			var rawIPDirective = queryParameters[SR.pingtask_UriArgs_IPDirective];
			if (rawIPDirective != null)
			{
				// Lowercasing makes the directive match case-insensitive, and an unrecognised
				// value leaves the directive at its default.
				rawIPDirective = rawIPDirective.ToLowerInvariant();
				if (String.Equals(rawIPDirective, SR.pingtask_UriDirective_IP6))
					pt.IPDirective = AssistantCollection.categoryInstance;
				else if (String.Equals(rawIPDirective, SR.pingtask_UriDirective_IP))
					pt.IPDirective = AssistantCollection.timerPosition;
			}

			pt.Alias = queryParameters[SR.pingtask_UriArgs_Alias];

			return pt;
		}

		public static ControlService IncreaseConfig(string hostentry)
		{
			var pt = new ControlService();

			if (string.IsNullOrWhiteSpace(hostentry))
			{
				throw new NetworkConverter(SR.pingtask_ParseException_Title, SR.pingtask_ParseException_Message_HostEmpty);
			}

			// replace any whitespace with a single space
			// this can eventually become an issue if we want the user to have any double spaces in their alias
			hostentry = string.Join(" ", hostentry.Split(new char[] { }, StringSplitOptions.RemoveEmptyEntries));

			// The prefix test is case-insensitive and checks the IPv6 label first. Either branch
			// removes a fixed five characters, trims, and records the directive.
			if (hostentry.ToLowerInvariant().StartsWith(SR.controlService_Type_IPv6))
			{
				hostentry = hostentry.Remove(0, 5).Trim();
				pt.IPDirective = AssistantCollection.categoryInstance;
			}
			else if (hostentry.ToLowerInvariant().StartsWith(SR.controlService_Type_IP))
			{
				hostentry = hostentry.Remove(0, 5).Trim();
				pt.IPDirective = AssistantCollection.timerPosition;
			}

			pt.Alias = string.Empty;

			var spaceCount = hostentry.Count(c => c == ' ');
			if (spaceCount > 0)
			{
				var bits = hostentry.Split(new []{' '}, 2, StringSplitOptions.RemoveEmptyEntries);
				hostentry = bits[0].Trim();
				pt.Alias = bits[1].Trim();
			}

			if (hostentry.Contains('@'))
			{
				// Keeps only the text between the first and second '@', so "user@host" becomes
				// "host".
				hostentry = hostentry.Split('@')[1].Trim();
			}

			Uri uri;
			if (!Uri.TryCreate(hostentry, UriKind.RelativeOrAbsolute, out uri))
			{
				throw new NetworkConverter(SR.pingtask_ParseException_Title,
					string.Format(SR.pingtask_ParseException_Message_HostInvalid, hostentry));
			}

			var host = uri.IsAbsoluteUri
					   ? uri.Host
					   : uri.OriginalString;

			if (!string.IsNullOrWhiteSpace(host))
			{
				hostentry = host;
			}

			IPAddress ipAddress;
			if (System.Net.IPAddress.TryParse(hostentry, out ipAddress))
			{
				// The Any and None addresses of either family are rejected; None is also the "no
				// address" marker used by this class.
				if ((ipAddress.AddressFamily == AddressFamily.InterNetwork
					&& (ipAddress.Equals(System.Net.IPAddress.Any)
					|| ipAddress.Equals(System.Net.IPAddress.None)))
					|| (ipAddress.AddressFamily == AddressFamily.InterNetworkV6
					&& (ipAddress.Equals(System.Net.IPAddress.IPv6Any)
					|| ipAddress.Equals(System.Net.IPAddress.IPv6None))))
				{
					throw new NetworkConverter(SR.pingtask_ParseException_Title, SR.pingtask_ParseException_Message_IPAnyNone);
				}

				pt.IPAddress = ipAddress;
				pt.Hostname = string.Empty;
				// An address cannot carry a directive, and in the other branch a hostname cannot
				// carry an alias; each of these combinations throws.
				if (pt.IPDirective != AssistantCollection.managerMap)
				{
					throw new NetworkConverter(SR.pingtask_ParseException_Title, string.Format(SR.pingtask_ParseException_Message_IPWithOption, pt.TypeName));
				}
			}
			else
			{
				pt.Hostname = hostentry;
				pt.IPAddress = System.Net.IPAddress.None;

				if (!string.IsNullOrEmpty(pt.Alias))
				{
					throw new NetworkConverter(SR.pingtask_ParseException_Title, string.Format(SR.pingtask_ParseException_Message_AliasWithHostname, pt.Alias, hostentry));
				}
			}
			return pt;
		}
	}
}
#pragma warning restore 162
