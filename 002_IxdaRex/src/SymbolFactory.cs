/*
 * Read-only description of a network endpoint in use: its owning process ID and name, host, IP,
 * last-use time, socket ProtocolType, and an OutlineLayout tag.
 */
using System;
using System.Net.Sockets;
using System.Net;

namespace IxdaRex {
	public interface SymbolFactory {
        int ProcessID { get; }
        string ProcessName { get; }
        string Host { get; }
        IPAddress IP { get; }
        DateTime LastUse { get; }
        ProtocolType Protocol { get; }
        OutlineLayout Tag { get; }
    }
}
