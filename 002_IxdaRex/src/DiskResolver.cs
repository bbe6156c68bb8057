/*
 * Helpers for building ICMP requests. One picks an interface's first usable unicast address of a
 * given family; the other builds a fixed-size payload from cargo bytes padded with spaces.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace IxdaRex
{
    internal static class DiskResolver
    {
        public static IPAddress ReplaceRegistry(this NetworkInterface networkInterface, AddressFamily family)
        {
            var collection = networkInterface.GetIPProperties().UnicastAddresses;
            // IPv6 link-local addresses are skipped; returns null when no address matches.
            IPAddress ip = collection.Select(u => u.Address).FirstOrDefault(p => p.AddressFamily == family && !p.IsIPv6LinkLocal);
            return ip;
        }

        public static byte[] ReplaceRegistry(int size, byte[] cargo)
        {
            // Zero or negative sizes, as from a PacketSize at the minimum, give an empty payload.
            if (size < 1)
            {
                return MenuInfo.ReplaceRegistry(0);
            }
            var newBuffer = MenuInfo.ReplaceRegistry(size);
            // Copies cargo up to size and pads the rest with spaces; longer cargo is cut. Example:
            // size 5 with cargo {1,2} gives {1,2,32,32,32}.
            for (int i = 0; i < size; i++)
            {
                if (cargo.Length > i)
                {
                    newBuffer[i] = cargo[i];
                }
                else
                {
                    newBuffer[i] = (byte)' ';
                }
            }
            return newBuffer;
        }
    }
}
