/*
 * Resolves an IP address to a host name through the Winsock GetNameInfoW call, and starts Winsock
 * on first use. GetHostName serializes the address, copies its bytes into an array for the native
 * call, and returns the resolved name, or ActionQueue.filterAvailable on failure. It also writes
 * the elapsed time and the result to the console.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace IxdaRex
{
	public static class CommandSite
	{
		[Flags]
		private enum NameInfoFlags
		{
			NoFullyQualifiedName = 1,
			NumericHost = 2,
			NameRequired = 4,
			NumericService = 8,
			Datagram = 0x10
		}

		private struct WsaData
		{
			internal short Version;

			internal short HighVersion;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
			internal string Description;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 129)]
			internal string SystemStatus;

			internal short MaxSockets;

			internal short MaxUdpDatagram;

			internal IntPtr VendorInfo;
		}

		[DllImport("ws2_32.dll", EntryPoint = "GetNameInfoW", CharSet = CharSet.Unicode, SetLastError = true, ThrowOnUnmappableChar = true, BestFitMapping = false)]
		private static extern SocketError GetNameInfo([In] byte[] socketAddress, [In] int socketAddressLength, [Out] StringBuilder hostName, [In] int hostNameLength, [Out] StringBuilder serviceName, [In] int serviceNameLength, [In] int flags);

		[DllImport("ws2_32.dll", EntryPoint = "WSAStartup", CharSet = CharSet.Ansi, SetLastError = true, ThrowOnUnmappableChar = true, BestFitMapping = false)]
		private static extern SocketError WsaStartup([In] short versionRequested, out WsaData data);

		private static bool initialized = false;

		private static object initLock = new object();

		/// <summary>
		/// A failed WSAStartup throws and leaves initialized false, so the next call tries again.
		/// </summary>
		private static void EnsureInitialized()
		{
			if (Volatile.Read(ref initialized))
			{
				return;
			}
			lock (initLock)
			{
				CommandSite.WsaData wsaData = default(CommandSite.WsaData);
				SocketError socketError = CommandSite.WsaStartup(514, out wsaData);
				if (socketError != 0)
				{
					throw new Exception(AssemblyTable.OrderAssistant(PluginSet.OrderAssistant(61588), socketError));
				}
				Volatile.Write(ref initialized, true);
			}
		}

		public static string GetHostName(IPAddress address)
		{
			long start = DirectoryQueue.OrderAssistant();
			EnsureInitialized();
			// Port 0 is used because only the address matters for a host-name lookup.
			System.Net.SocketAddress socketAddress = new IPEndPoint(address, 0).Serialize();
			StringBuilder stringBuilder = new StringBuilder(1025);
			// The value 4 is NameRequired in the enum above, so the call fails when no name is
			// found instead of returning the address as numeric text.
			int flags = 4;
			int serviceCapacity = 0;
			byte[] array = PluginDictionary.OrderAssistant(socketAddress.Size);
			for (int i = 0; i < socketAddress.Size; i++)
			{
				array[i] = socketAddress[i];
			}
			// The service buffer is null with a length of 0, so only the host name is requested.
			SocketError socketError = CommandSite.GetNameInfo(array, socketAddress.Size, stringBuilder, stringBuilder.Capacity, null, serviceCapacity, flags);
			string text = ((socketError != 0) ? ActionQueue.filterAvailable : stringBuilder.ToString());
			Console.WriteLine(string.Format(PluginSet.OrderAssistant(61653), TimeSpan.FromTicks(DirectoryQueue.OrderAssistant() - start).TotalMilliseconds, text));
			return text;
		}
	}
}
