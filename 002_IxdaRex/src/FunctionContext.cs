/*
 * Holds an IPv4-family address record laid out for unmanaged marshalling, built from an IPAddress:
 * a family code, a 16-bit field, four address bytes and eight zeroed bytes.
 */
using System.Net;
using System.Runtime.InteropServices;

namespace IxdaRex
{
	public struct FunctionContext
	{
		public short family;
		public ushort checksum;
		[MarshalAs (UnmanagedType.ByValArray, SizeConst = 4)] public byte[] senderAddress;
		[MarshalAs (UnmanagedType.ByValArray, SizeConst = 8)] public byte[] senderTimestamp;

		public FunctionContext (IPAddress siteAddress)
		{
			family = 2;//AF_INET
			checksum = 0;
			senderAddress = siteAddress.GetAddressBytes ();
			senderTimestamp = new byte[8];
		}

		/// <summary>
		/// Computed once when the type loads: 2 + 2 + 4 + 8 bytes with 2-byte alignment gives 16.
		/// </summary>
		public static int Size = Marshal.SizeOf (typeof(FunctionContext));
	}
}
