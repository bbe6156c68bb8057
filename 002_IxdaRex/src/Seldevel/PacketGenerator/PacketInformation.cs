using System;
using System.Net;
using IxdaRex;
using NLog;

namespace Seldevel.PacketGenerator
{
    public class PacketInformation
    {

        /// <summary>
        /// A Hop equal to MaxTTL marks a target probe, as MakeTargetProbe and IsTargetProbe show.
        /// </summary>
        public static ushort MaxTTL = 255;

		public PacketInformation(
            string collectorId, long traceNumber, IPAddress targetAddress, string packetTypeID,
            ushort hop, int packetSize, TimeSpan timeout, TimeSpan timeToSend, byte tos, byte[] cargo,
            bool allowFragmentation)
		{
			CollectorId = collectorId;
            TargetAddress = targetAddress;
			TraceNumber = traceNumber;
            PacketTypeID = packetTypeID;
            Hop = hop;
            PacketSize = packetSize;
		    Timeout = timeout;
		    TimeToSend = timeToSend;
            ToS = tos;
            Cargo = cargo;
            AllowFragmentation = allowFragmentation;
		}

		public string CollectorId { get; private set; }

		/// <summary>
		/// Gets the trace number. For a given collector, this value never loops back to zero.
		/// </summary>
		/// <value>The trace number.</value>
		public long TraceNumber { get; private set; }

		/// <summary>
		/// Gets the target address of the initial IP datagram.
		/// </summary>
		/// <value>The target address.</value>
		public IPAddress TargetAddress { get; private set; }

		/// <summary>
		/// Gets the reply address of the response IP datagram.
		/// </summary>
		/// <value>The reply address.</value>
		public IPAddress ReplyAddress { get; private set; }

        /// <summary>
        /// Gets the packet type ID. Can be used during response to parse datagrams accordingly.
        /// </summary>
        /// <value>The packet type ID.</value>
        public string PacketTypeID { get; private set; }

        /// <summary>
        /// Gets or sets the hop to send the packet along.
        /// </summary>
        /// <value>The hop.</value>
        public ushort Hop { get; private set; }

        /// <summary>
        /// Gets the size of the packet.
        /// </summary>
        /// <value>The size of the packet.</value>
        public int PacketSize { get; private set; }

        /// <summary>
        /// Gets the type of service.
        /// </summary>
        /// <value>The type of service.</value>
        public byte ToS { get; private set; }

        /// <summary>
        /// Gets the cargo or payload.
        /// </summary>
        /// <value>The cargo.</value>
        public byte[] Cargo { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="PacketInformation"/> allow fragmentation.
        /// </summary>
        /// <value><c>true</c> if allow fragmentation; otherwise, <c>false</c>.</value>
        public bool AllowFragmentation { get; private set; }

		/// <summary>
        /// Gets or sets the timeout specified to process the task.
		/// </summary>
		/// <value>The timeout.</value>
		public TimeSpan Timeout { get; private set; }

		/// <summary>
        /// Gets the time that will be spent firing packets.
		/// </summary>
		/// <value>The time to send.</value>
		public TimeSpan TimeToSend { get; private set; }

		/// <summary>
		/// Gets the latency as determined by TTL response. 
		/// Defaults to -1 if datagram was lost or timed out.
		/// </summary>
		/// <value>The latency.</value>
		public float Latency { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this provider timed out.
		/// </summary>
		/// <value><c>true</c> if this instance is timeout; otherwise, <c>false</c>.</value>
		public bool IsTimeout { get { return GroupLoader.RebuildControl(Latency); } }

		/// <summary>
		/// Gets a value indicating whether this provider failed to participate.
		/// </summary>
		/// <value><c>true</c> if this instance is not participating; otherwise, <c>false</c>.</value>
		public bool IsNotParticipating { get { return GroupLoader.DeployCommand(Latency); } }

		/// <summary>
		/// Gets a value indicating whether this provider timed out or failed to participate.
		/// </summary>
		/// <value><c>true</c> if this instance is timeout or not participating; otherwise, <c>false</c>.</value>
		public bool IsTimeoutOrNotParticipating { get { return GroupLoader.CopyResource(Latency); } }

		/// <summary>
		/// Gets a value indicating if the latency shows that the datagram was ignored based off of rules.
		/// </summary>
		/// <value><c>true</c> if this instance is ignore; otherwise, <c>false</c>.</value>
		public bool IsIgnore { get { return GroupLoader.EnableFunction(Latency); } }

        /// <summary>
        /// Gets the refused message. This message could be populated by a response from a websocket, or 
        /// potentially an ICMP response. Not meant to necessarily decouple a generator implementation, so could
        /// eventually perhaps be a ushort ID for a refusal.
        /// </summary>
        /// <value>The refused message.</value>
        public string RefusedMessage { get; private set; }

		public long TimeSent { get; private set; }

		public IPacketGeneratorSettings GeneratorSettings { get; set; }

		public long TimeoutTimestamp { get; private set; }

		/// <summary>
		/// Throws if TargetAddress is null.
		/// </summary>
		public bool IsIPv6 { get { return TargetAddress.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6; } }

		/// <summary>
		/// Every terminal setter (timeout, not participating, ignored) sets ReplyAddress to
		/// IPAddress.None, so IsFinished becomes true for those outcomes as well as for a real
		/// reply.
		/// </summary>
		public bool IsFinished => ReplyAddress != null;

        public void SetDidTimeout()
        {
            // Latency carries the outcome as a sentinel value, and the IsTimeout,
            // IsNotParticipating and IsIgnore checks are computed from it.
            ReplyAddress = IPAddress.None;
            Latency = GroupLoader.bxx;
        }

        public void SetDidTimeout(string msg)
        {
            ReplyAddress = IPAddress.None;
            Latency = GroupLoader.bxx;
            RefusedMessage = msg;
        }

		public void SetReplyAddress(IPAddress address)
		{
			ReplyAddress = address;
		}

        public void SetSentNow()
        {
			TimeSent = PluginProvider.IncreaseConfig();
			// TimeSent and the timeout deadline come from the same clock, so TimeoutTimestamp is
			// TimeSent plus Timeout.
			TimeoutTimestamp = TimeSent + Timeout.Ticks;
        }

		public void SetSentAtDate(DateTime dt, long stopwatchNowTimestamp)
		{
			// TimeSent here is in DateTime ticks while TimeoutTimestamp uses the clock value that
			// is passed in, so only SetDidReplyAtDate matches this TimeSent.
			TimeSent = dt.Ticks;
			TimeoutTimestamp = stopwatchNowTimestamp + Timeout.Ticks;
		}

        public void SetDidReplyNow()
        {
			// This must come after SetSentNow, because both readings have to be from the same
			// clock.
			Latency = (float)TimeSpan.FromTicks(PluginProvider.IncreaseConfig() - TimeSent).TotalMilliseconds;
        }

        public void SetDidReplyAtDate(DateTime dt)
        {
            Latency = (float)(TimeSpan.FromTicks(dt.Ticks - TimeSent).TotalMilliseconds);
        }

		public void SetDidReplyAtTimestamp(long timeReceived)
		{
			Latency = (float)TimeSpan.FromTicks(timeReceived - TimeSent).TotalMilliseconds;
		}

		public void SetLatency(float latency)
		{
			Latency = latency;
		}

		public void MakeTargetProbe()
		{
			Hop = MaxTTL;
		}

		public bool IsTargetProbe => Hop == MaxTTL;
		/// <summary>
		/// Throws if called before any reply or outcome has set ReplyAddress.
		/// </summary>
		public bool IsTargetIP => ReplyAddress.Equals(TargetAddress);

        public void SetNotParticipating(string message = null)
        {
            ReplyAddress = IPAddress.None;
            Latency = GroupLoader.categoryInstance;
            RefusedMessage = message;
        }

		public void SetIgnored()
		{
			ReplyAddress = IPAddress.None;
			Latency = GroupLoader.childTimer;
		}
    }
}
