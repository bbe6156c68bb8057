/*
 * Binds BSD socket calls from libc directly: create a descriptor, set options, bind, send and
 * receive datagrams with caller-built address structs, then close it. Each binding sets
 * SetLastError. After a -1 return, read errno through Marshal.GetLastWin32Error before making any
 * other native call.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using AppKit;
using Seldevel.Common;
using Mono.Unix;
using Mono.Unix.Native;
using Remoting;
using NGraphics;
using LiteHtmlSharp;

namespace IxdaRex
{
	public static class ProjectHelper
	{
		static string DISABLE_REASON;
		static string KILL_MODE;

		/// <summary>
		/// Returns the new descriptor, or -1 on failure; the .NET enum values pass through as raw
		/// numbers.
		/// </summary>
		[DllImport("libc", SetLastError = true)]
		public static extern IntPtr socket (AddressFamily af, SocketType type, ProtocolType protocol);
		[DllImport("libc", SetLastError = true)]
		public static extern int setsockopt (IntPtr socketHandle, SocketOptionLevel level, SocketOptionName optionName, ref int optionValue, int optionLen);
		/// <summary>
		/// Overload that takes the option name as a plain int.
		/// </summary>
		[DllImport("libc", SetLastError = true)]
		public static extern int setsockopt (IntPtr socketHandle, SocketOptionLevel level, int optionName, ref int optionValue, int optionLen);
		/// <summary>
		/// Call once per descriptor; nothing closes it automatically.
		/// </summary>
		[DllImport("libc", SetLastError = true)]
		public static extern int close (IntPtr socketHandle);
		/// <summary>
		/// In both overloads, dest_len must equal the byte size of the struct passed by reference.
		/// </summary>
		[DllImport("libc", SetLastError = true)]
		public static extern int sendto (IntPtr s, byte[] message, int length, int flags, ref FunctionContext dest_addr, int dest_len);
		[DllImport("libc", SetLastError = true)]
		public static extern int sendto (IntPtr s, byte[] message, int length, int flags, ref StoreAttribute dest_addr, int dest_len);
		/// <summary>
		/// address_len is in/out: set it to the struct size before the call; it holds the filled
		/// size afterwards.
		/// </summary>
		[DllImport("libc", SetLastError = true)]
		public static extern int recvfrom (IntPtr s, byte[] buf, int length, int flags, ref StoreAttribute address, ref int address_len);
		[DllImport("libc", SetLastError = true)]
		public static extern int recvfrom (IntPtr s, byte[] buf, int length, int flags, ref FunctionContext address, ref int address_len);
		/// <summary>
		/// Returns 0 on success or -1 on failure.
		/// </summary>
		[DllImport("libc", SetLastError = true)]
		public static extern int bind (IntPtr sockfd, ref FunctionContext addr, ref int addrlen);
	}
}
