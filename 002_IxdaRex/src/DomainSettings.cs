/*
 * Holds one static System.Net IPHostEntry, the result shape of a DNS lookup.
 */
using System.Net;
using System.Net.Sockets;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Utils;
namespace IxdaRex
{
    internal sealed class DomainSettings
    {
        internal static System.Net.IPHostEntry managerMap;
    }
}
