/*
 * Holds an IPv6-family address record laid out for unmanaged marshalling, built from one
 * IPAddress: family code 23, a 16-bit field, a 32-bit field, sixteen address bytes and a scope id.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;

namespace IxdaRex
{


	public struct StoreAttribute
	{
		public short family;
		public ushort flowInformation;
		public uint checksum;
		[MarshalAs (UnmanagedType.ByValArray, SizeConst = 16)] public byte[] senderAddress;
		public uint senderScopeID;

		public StoreAttribute (IPAddress siteAddress)
		{
			family = 23;//AF_INET6
			flowInformation = 0;
			checksum = 0;
			senderAddress = siteAddress.GetAddressBytes ();
			// ScopeId is a long, and Convert.ToUInt32 throws OverflowException if the value is
			// negative or above uint.MaxValue.
			senderScopeID = Convert.ToUInt32 (siteAddress.ScopeId);
		}

		/// <summary>
		/// 2 + 2 + 4 + 16 + 4 bytes with 4-byte alignment gives 28, computed once when the type
		/// loads.
		/// </summary>
		public static int Size = Marshal.SizeOf (typeof(StoreAttribute));
	}
}
