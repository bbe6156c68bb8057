using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IxdaRex {
	/// <summary>
	/// P/Invoke bindings to libc socket calls, plus helpers that build BSD-layout socket addresses
	/// and pick ICMP header sizes.
	/// </summary>
	public static class FileDesigner {
		/// <summary>
		/// AddressFamily, SocketType and ProtocolType values are passed to libc as raw ints, so
		/// only members whose numbers match the macOS constants work here.
		/// </summary>
		[DllImport ("libc", SetLastError = true)]
		public static extern IntPtr socket (AddressFamily domain, SocketType type, ProtocolType protocol);

		[DllImport ("libc", SetLastError = true)]
		public static extern IntPtr socket (int domain, int type, int protocol);

		[DllImport ("libc", SetLastError = true)]
		public static extern int setsockopt (IntPtr socket, SocketOptionLevel level, SocketOptionName name, ref int value, int size);

		[DllImport ("libc", SetLastError = true)]
		public static extern int setsockopt (IntPtr socket, SocketOptionLevel level, int name, ref int value, int size);

		[DllImport ("libc", SetLastError = true)]
		public static extern int setsockopt (IntPtr socket, int level, int name, ref int value, int size);

		[DllImport ("libc", SetLastError = true)]
		public static extern int close (IntPtr fd);

		[DllImport ("libc", SetLastError = true)]
		public static extern int send (IntPtr socket, byte[] buffer, int length, int flags);

		// Unix sockaddr_in
		[DllImport ("libc", SetLastError = true)]
		public static extern int sendto (IntPtr socket, byte[] buffer, int length, int flags, ref sockaddr_in sockaddr_in, int addrlen);

		// Unix sockaddr_in6
		[DllImport ("libc", SetLastError = true)]
		public static extern int sendto (IntPtr socket, byte[] buffer, int length, int flags, ref sockaddr_in6 sockaddr_in6, int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern int recvfrom (IntPtr socket, byte[] buffer, int length, int flags, ref sockaddr_in6 clientAddress, ref int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern int recvfrom (IntPtr socket, byte[] buffer, int length, int flags, ref sockaddr_in clientAddress, ref int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern int recvmsg (IntPtr socket, ref IconQueue msghdr, int flags);

		[DllImport ("libc", SetLastError = true)]
		public static extern int bind (IntPtr socket, ref sockaddr_in sockaddr_in, ref int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern int bind (IntPtr socket, ref sockaddr_in sockaddr_in, int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern int bind (IntPtr socket, ref sockaddr_in6 sockaddr_in6, ref int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern int bind (IntPtr socket, ref sockaddr_in6 sockaddr_in6, int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern int getsockname (IntPtr socket, ref sockaddr_in sockaddr_in, ref int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern int getsockname (IntPtr socket, ref sockaddr_in6 sockaddr_in6, ref int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern int connect (IntPtr socket, ref sockaddr_in sockaddr_in, int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern int connect (IntPtr socket, ref sockaddr_in6 sockaddr_in6, int addrlen);

		[DllImport ("libc", SetLastError = true)]
		public static extern IntPtr strerror (int errno);

		/// <summary>
		/// Reinterprets the uint as int for HostToNetworkOrder and back, so the bit pattern is
		/// kept; on a little-endian host 0x00000001 becomes 0x01000000.
		/// </summary>
		public static uint Uint32HostToNetwork (uint a) {
			int result = IPAddress.HostToNetworkOrder ((int)a);
			return (uint)result;
		}

		// utility functions
		public static byte[] GetBytes (int a) {
			// Returns the low 16 bits of the value in big-endian order, as sin_port expects on a
			// little-endian host; 443 gives { 0x01, 0xBB }, and bits above 16 are dropped.
			byte[] serverPort2 = BitConverter.GetBytes ((UInt16)a);
			byte[] serverPort = new byte[2];
			serverPort [0] = serverPort2 [1];
			serverPort [1] = serverPort2 [0];
			return serverPort;
		}

		/// <summary>
		/// Throws only when result is negative, reading errno through GetLastWin32Error, which
		/// relies on SetLastError on the imports; zero and positive results pass silently.
		/// </summary>
		static void error (int result, [CallerMemberName] string caller = "") {
			if (result < 0) {
				int errno = Marshal.GetLastWin32Error ();
				IntPtr reason = strerror (errno);
				string reasonStr;

				if (reason == IntPtr.Zero)
					reasonStr = "Unknown error";
				else
					reasonStr = Marshal.PtrToStringAuto (reason);
				throw new Exception (string.Format ("System error on {0} ({1}): {2}", caller, errno, reasonStr));
			}
		}

		/// <summary>
		/// Receives one datagram into hostBytes and reports the sender. Any family other than
		/// InterNetwork is treated as IPv6. The result is not checked, so on failure host and port
		/// come from the zeroed sockaddr.
		/// </summary>
		public static int recvfrom (IntPtr socket, AddressFamily family, byte[] hostBytes, out IPAddress host, out ushort port) {
			int result;
			if (family == AddressFamily.InterNetwork) {
				sockaddr_in sockaddr = new sockaddr_in ();
				// Passes the shared static Size by ref, so the kernel's written-back address
				// length lands in that static field for every later caller.
				result = recvfrom (socket, hostBytes, hostBytes.Length, 0, ref sockaddr, ref sockaddr_in.Size);
				port = sockaddr.GetPort ();
				host = new IPAddress (sockaddr.sin_addr);
			} else {
				sockaddr_in6 sockaddr = new sockaddr_in6 ();
				result = recvfrom (socket, hostBytes, hostBytes.Length, 0, ref sockaddr, ref sockaddr_in6.Size);
				port = sockaddr.GetPort ();
				host = new IPAddress (sockaddr.sin6_addr);
			}
			return result;
		}

		/// <summary>
		/// Creates an ICMP socket, falling back to a datagram socket when a raw one can't be opened
		/// </summary>
		/// <returns>Socket handle</returns>
		/// <param name="type">Socket type</param>
		public static IntPtr create_socket (SocketType type = SocketType.Raw) {
			IntPtr handle = socket (AddressFamily.InterNetwork, type, ProtocolType.Icmp);
			if (type == SocketType.Raw && handle.ToInt64 () == -1L)
				return create_socket (SocketType.Dgram);
			return handle;
		}

		public static IntPtr create_socket6 (SocketType type = SocketType.Raw) {
			// 30 is passed as the address family to libc; the same value is written to sin6_family
			// below.
			IntPtr handle = socket ((AddressFamily)30, type, ProtocolType.IcmpV6);
			if (type == SocketType.Raw && handle.ToInt64 () == -1L)
				return create_socket6 (SocketType.Dgram);
			return handle;
		}

		/// <summary>
		/// Returns 20 for the first group of kinds and 48 for the rest, including any value not
		/// listed.
		/// </summary>
		public static short GetHeaderSize (DialogEventArgs.BuilderHelper kind) {
			switch (kind) {
			case DialogEventArgs.BuilderHelper.addressHandle:
			case DialogEventArgs.BuilderHelper.idHeader:
			case DialogEventArgs.BuilderHelper.optionsInitialized:
			case DialogEventArgs.BuilderHelper.containerCount:
			case DialogEventArgs.BuilderHelper.captionInstance:
			case DialogEventArgs.BuilderHelper.managerInstance:
				return 20;
			case DialogEventArgs.BuilderHelper.lastColor:
			case DialogEventArgs.BuilderHelper.currentSession:
			case DialogEventArgs.BuilderHelper.rootLine:
			case DialogEventArgs.BuilderHelper.outputDisposed:
			case DialogEventArgs.BuilderHelper.messageLength:
			case DialogEventArgs.BuilderHelper.pathAvailable:
				return 48;
			default:
				return 48;
			}
		}

		/// <summary>
		/// The two caption/manager kinds map to 0; every other kind, listed or not, maps to 48.
		/// </summary>
		public static short GetHeaderSize (DialogEventArgs.ActionSettings kind) {
			switch (kind) {
			case DialogEventArgs.ActionSettings.addressHandle:
			case DialogEventArgs.ActionSettings.idHeader:
			case DialogEventArgs.ActionSettings.optionsInitialized:
			case DialogEventArgs.ActionSettings.containerCount:
				return 48;
			case DialogEventArgs.ActionSettings.captionInstance:
			case DialogEventArgs.ActionSettings.managerInstance:
				return 0;
			default:
				return 48;
			}
		}
	}

	/// <summary>
	/// Field order and sizes follow the BSD sockaddr_in with a leading length byte: 1+1+2+4+8, 16
	/// bytes in all.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	public struct sockaddr_in : RegistryTable {
		public byte sin_len;
		public byte sin_family;
		[MarshalAs (UnmanagedType.ByValArray, SizeConst = 2)]
		public byte[] sin_port;
		[MarshalAs (UnmanagedType.ByValArray, SizeConst = 4)]
		public byte[] sin_addr;
		[MarshalAs (UnmanagedType.ByValArray, SizeConst = 8)]
		public byte[] sin_zero;

		public static int Size = Marshal.SizeOf<sockaddr_in> ();

		public IPAddress GetAddress () {
			return new IPAddress (sin_addr);
		}

		/// <summary>
		/// sin_port holds network byte order; swapping the two bytes gives the host value on a
		/// little-endian machine.
		/// </summary>
		public ushort GetPort () {
			byte[] portBytes = new byte[2];
			portBytes [0] = sin_port [1];
			portBytes [1] = sin_port [0];
			return BitConverter.ToUInt16 (portBytes, 0);
		}

		/// <summary>
		/// sin_port starts at zero, so this overload suits bind to any port. An IPv6 address yields
		/// 16 bytes here, which ByValArray SizeConst=4 does not fit.
		/// </summary>
		public sockaddr_in (IPAddress address) {
			sin_len = (byte)Size;
			sin_family = 2;
			// AddressFamily.InterNetwork
			sin_port = new byte[2];
			sin_addr = address.GetAddressBytes (); // byte[]
			sin_zero = new byte[8];
		}

		public sockaddr_in (IPEndPoint ep) : this (ep.Address) {
			sin_port = FileDesigner.GetBytes (ep.Port);
		}
	}

	/// <summary>
	/// BSD sockaddr_in6 layout: len, family, port, flowinfo, 16-byte address, scope id, 28 bytes in
	/// all.
	/// </summary>
	[StructLayout (LayoutKind.Sequential)]
	public struct sockaddr_in6 : RegistryTable {
		public byte sin6_len;
		public byte sin6_family;
		[MarshalAs (UnmanagedType.ByValArray, SizeConst = 2)]
		public byte[] sin6_port;
		public uint sin6_flowinfo;

		// Without [MarshalAs], the runtime does not know how to marshal inline arrays.
		[MarshalAs (UnmanagedType.ByValArray, SizeConst = 16)]
		public byte[] sin6_addr;
		public uint sin6_scope_id;

		public static int Size = Marshal.SizeOf<sockaddr_in6> ();

		public ushort GetPort () {
			byte[] portBytes = new byte[2];
			portBytes [0] = sin6_port [1];
			portBytes [1] = sin6_port [0];
			return BitConverter.ToUInt16 (portBytes, 0);
		}

		public IPAddress GetAddress () {
			return new IPAddress (sin6_addr);
		}

		public sockaddr_in6 (IPAddress address) {
			sin6_len = (byte)Size;
			sin6_family = 30;
			sin6_port = new byte[2];
			sin6_flowinfo = 0;
			sin6_addr = address.GetAddressBytes ();
			// Rejects anything but a 16-byte address, for example an IPv4 address, before it is
			// marshalled into the fixed 16-byte field.
			if (sin6_addr.Length != 16)
				throw new Exception (string.Format ("Invalid IPv6 byte subnet {0}: {1}", sin6_addr.Length, nameof (sin6_addr)));
			// The scope id is stored byte-swapped to network order.
			sin6_scope_id = FileDesigner.Uint32HostToNetwork ((uint)address.ScopeId);
		}

		public sockaddr_in6 (IPEndPoint ep) : this (ep.Address) {
			sin6_port = FileDesigner.GetBytes (ep.Port);
		}
	}
}
