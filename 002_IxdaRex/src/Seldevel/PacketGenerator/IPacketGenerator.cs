/*
 * Declares a packet sender: callers pass requests to SendPackets, control running with Start,
 * EnsureStarted and Stop, and get responses and errors through its two events.
 */
using IxdaRex;
using System;
using System.Net.Sockets;

namespace Seldevel.PacketGenerator
{
    public interface IPacketGenerator
    {
        void SendPackets(params PacketInformation[] packetRequests);
        void Start();
        void EnsureStarted();
        void Stop();
        Action ThreadPrioritySetter { get; set; }
        decimal PacketsSent { get; set; }
        bool IsOverScheduled { get; }
        event EventHandler<PacketInformation> OnPacketResponse;
        event TextFileScope ContextException;
    }
}
