using System.Net;
using System.Numerics;

namespace IxdaRex
{
    /// <summary>
    /// Address checks and forms shared by the hosts, routes and exports.
    /// </summary>
    internal static class PackageResolver
    {
        /// <summary>
        /// True for a missing address and for the placeholders (none, any) that mark a hop with no
        /// reply.
        /// </summary>
        internal static bool IncreaseConfig(IPAddress address)
        {
            return address == null || address.Equals(IPAddress.None) || address.Equals(IPAddress.Any)
                || address.Equals(IPAddress.IPv6None) || address.Equals(IPAddress.IPv6Any);
        }

        internal static bool IncreaseConfig(IPAddress left, IPAddress right)
        {
            return left == null ? right == null : left.Equals(right);
        }

        internal static bool RebuildControl(IPAddress address)
        {
            return !IncreaseConfig(address);
        }

        /// <summary>
        /// The address bytes read as one unsigned big-endian number, so addresses sort in
        /// numeric order; a missing address gives 0.
        /// </summary>
        internal static BigInteger dyh(IPAddress address)
        {
            if (address == null)
                return BigInteger.Zero;
            byte[] bytes = address.GetAddressBytes();
            byte[] little = new byte[bytes.Length + 1];
            for (int i = 0; i < bytes.Length; i++)
                little[i] = bytes[bytes.Length - 1 - i];
            return new BigInteger(little);
        }

        internal static string dyi(IPAddress address)
        {
            return IncreaseConfig(address) ? string.Empty : address.ToString();
        }
    }
}
