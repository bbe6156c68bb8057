/*
 * Sends ICMP echo requests through IPv4 and IPv6 sockets and pairs each reply or expiry with the
 * request that caused it. Start launches four long-running tasks: two receivers, a sender and a
 * timeout monitor. SendPackets validates requests and queues them. The sender gives each one a
 * 16-bit sequence number, records it in pendingIcmpRequests under that number, sets the socket TTL
 * from the request's Hop and sends it. A receiver or the timeout monitor later removes the entry
 * and raises OnPacketResponse; backoffHandle wakes the monitor when a request is added or Stop
 * runs.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Seldevel.PacketGenerator;

namespace IxdaRex {
    [Obsolete("This generator is unsupported, instead use IcmpSocketsPInvoke")]
    public sealed class DeploymentHelper : IPacketGenerator {

        public static string addressHandle;

        /// <summary>
        /// Filled by SendPackets and drained by SendLoop; CompleteAdding in Stop ends the sender's
        /// consuming enumeration.
        /// </summary>
        private BlockingCollection<PacketInformation> packetInfoQueue = new BlockingCollection<PacketInformation>();
        /// <summary>
        /// Keyed by sequence number. An entry is added before its packet is sent and removed either
        /// by a receiver or by the timeout monitor; because both use TryRemove, only the one that
        /// wins the removal reports that request.
        /// </summary>
        private ConcurrentDictionary<ushort, PacketInformation> pendingIcmpRequests = new ConcurrentDictionary<ushort, PacketInformation>();
        private readonly CancellationTokenSource stopSignal = new CancellationTokenSource();
        /// <summary>
        /// Signalled when a request is registered and on Stop, so ProcessTimeouts can leave an
        /// indefinite or long wait early and recompute its next deadline.
        /// </summary>
        private readonly AutoResetEvent backoffHandle = new AutoResetEvent(false);

        public decimal PacketsSent { get; set; }

        /// <summary>
        /// Invoked at the start of the sender and both receiver threads, so it must be assigned
        /// before Start; invoking a null delegate there throws NullReferenceException.
        /// </summary>
        public Action ThreadPrioritySetter { get; set; }

        /// <summary>
        /// Pre-incremented before each use and reset to 0 after it reaches 65535, so assigned
        /// numbers run 1 to 65535 and then start again at 1.
        /// </summary>
        private ushort sequenceCounter;
        /// <summary>
        /// The process id truncated to 16 bits, for example 70000 becomes 4464. It is written into
        /// every request and compared on replies, so echoes belonging to other processes are
        /// ignored.
        /// </summary>
        private ushort idHeader;
        private CancellationToken recvToken;
        private Socket socket4;
        private Socket socket6;

        /// <summary>
        /// True from 11 queued, not yet sent, requests upward.
        /// </summary>
        public bool IsOverScheduled {
            get { return this.packetInfoQueue.Count > 10; }
        }

        private AutoResetEvent addBlock = new AutoResetEvent(false);
        private byte[] addressData;

        #region IPacketGenerator

        public event BitmapContext ContextException;

        public event EventHandler<PacketInformation> OnPacketResponse;

        /// <summary>
        /// recvToken is captured before the tasks start because every loop polls it; isStarted is
        /// set first so EnsureStarted does not start a second set of tasks.
        /// </summary>
        public void Start() {
            this.isStarted = true;
            this.recvToken = stopSignal.Token;
            this.idHeader = (ushort)Process.GetCurrentProcess().Id;
            var testData = new DialogEventArgs.ActivatorInvoker() {
                addressHandle = DialogEventArgs.BuilderHelper.idHeader,
                bkw = 0,
                bkx = 0,
                idHeader = 0,
                bky = new byte[1]
            };
            // Serializes a message with a one-byte payload and the type taken from
            // BuilderHelper.idHeader, and keeps the bytes in addressData.
            this.addressData = testData.ReplaceRegistry();
            Task.Factory.StartNew(RunIpv4Receiver, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(RunIpv6Receiver, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(RunSender, TaskCreationOptions.LongRunning);
            Task.Factory.StartNew(RunTimeoutMonitor, TaskCreationOptions.LongRunning);
        }

        public void EnsureStarted() {
            if (!this.isStarted)
                Start();
        }

        private bool isStarted;

        /// <summary>
        /// The order stops every loop. CompleteAdding ends SendLoop's enumeration, Cancel makes the
        /// loops exit at their next token check, and Set releases ProcessTimeouts if it is waiting
        /// with nothing pending.
        /// </summary>
        public void Stop() {
            if (!this.isStarted)
                return;
            this.isStarted = false;
            this.packetInfoQueue.CompleteAdding();
            this.stopSignal.Cancel();
            this.backoffHandle.Set();
        }

        /// <summary>
        /// Each request is checked and queued in turn, so when one throws, the requests before it
        /// are already queued.
        /// </summary>
        public void SendPackets(params PacketInformation[] packetRequests) {
            foreach (var packet in packetRequests) {
                AddressFamily targetFamily = packet.TargetAddress.AddressFamily;
                switch (targetFamily) {
                    case AddressFamily.InterNetwork: {
                        int packetFooterLength = packet.PacketSize;
                        // ReplyToServer subtracts 28 bytes, a 20-byte IPv4 header plus an 8-byte
                        // ICMP header, from PacketSize to get the payload length. Smaller sizes
                        // would give a negative count, so they are rejected here. IPv6 sizes are
                        // not checked.
                        if (packetFooterLength < 28) {
                            string messageTag = String.Format(ContextTree.ReplaceRegistry(79429), (object)(short)28);
                            throw new ArgumentException(messageTag);
                        }
                        break;
                    }
                    case AddressFamily.InterNetworkV6:
                        break;

                    default:
                        string message = ContextTree.ReplaceRegistry(79510) + packet.TargetAddress.AddressFamily + ContextTree.ReplaceRegistry(79521);
                        throw new ArgumentException(message);
                }

                this.packetInfoQueue.Add(packet);
            }
        }

        #endregion

        #region Action Loops

        /// <summary>
        /// Each pass collects expired requests, reports them as timed out, then sleeps until about
        /// the next deadline. A timeout value of 0 is never treated as expired.
        /// </summary>
        private void ProcessTimeouts()
        {
            ViewEditor.fbj(String.Format(ContextTree.ReplaceRegistry(46434), (object)ContextTree.ReplaceRegistry(79550)));
            ManualResetEventSlim mres = new ManualResetEventSlim();
            while (!this.recvToken.IsCancellationRequested)
            {
                List<ushort> identifiersToRemove = new List<ushort>();
                long currentTimestamp = DomainEditor.ReplaceRegistry();
                long nextTimeoutTimestamp = long.MaxValue;
                // Entries are gathered first and removed afterwards rather than during the
                // enumeration; nextTimeoutTimestamp keeps the earliest deadline still in the
                // future.
                foreach (var kv in this.pendingIcmpRequests)
                {
                    long pingRequestTimeout = kv.Value.TimeoutTimestamp;
                    if (pingRequestTimeout == default(long))
                        continue;

                    if (pingRequestTimeout <= currentTimestamp)
                    {
                        identifiersToRemove.Add(kv.Key);
                    }
                    else if (pingRequestTimeout < nextTimeoutTimestamp)
                    {
                        nextTimeoutTimestamp = pingRequestTimeout;
                    }
                }

                foreach (ushort identifier in identifiersToRemove)
                {
                    PacketInformation packetInfo;
                    // A receiver may have removed the entry after it was collected; in that case
                    // TryRemove fails and the request is not reported twice.
                    var ret = pendingIcmpRequests.TryRemove(identifier, out packetInfo);
                    if (ret)
                    {
                        packetInfo.SetDidTimeout();
                        if (OnPacketResponse != null)
                            this.OnPacketResponse(this, packetInfo);
                    }
                }

                // delta is read as ticks. With no future deadline the thread waits for
                // backoffHandle. A deadline under 500000 ticks (50 ms) away gives a fixed 50 ms
                // sleep on mres, which is never set. A deadline of 2000000 ticks away gives a wait
                // of up to 200 ms that a new request can cut short.
                var delta = nextTimeoutTimestamp - currentTimestamp;
                if (nextTimeoutTimestamp > currentTimestamp)
                {
                    if (nextTimeoutTimestamp == long.MaxValue)
                    {
                        this.backoffHandle.WaitOne();
                        continue;
                    }
                    else if (delta < 500000)
                    {
                        mres.Wait(TimeSpan.FromTicks(500000));
                        continue;
                    }
                    else
                    {
                        TimeSpan timeSpan = TimeSpan.FromTicks(delta);
                        this.backoffHandle.WaitOne(timeSpan);
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the ICMP type at byte 20, just past a 20-byte IPv4 header. For type 0, an echo
        /// reply, the ICMP header starts at 20. For the other accepted type, offset 48 skips the
        /// outer IP header, the 8-byte ICMP header and the 20-byte embedded IP header, reaching the
        /// echo request that the message quotes. Identifier and sequence are then read at offsets 4
        /// and 6 within that header.
        /// </summary>
        private void ProcessIpv4ReceivedData(byte[] buffer, int bytesReceived, IPAddress address)
        {
            try
            {
                long recvTimestamp = DomainEditor.ReplaceRegistry();
                var icmpType = (DialogEventArgs.BuilderHelper)buffer[20];
                int icmpPacketOffset;

                if ((byte)icmpType == 0)
                {
                    icmpPacketOffset = 20;
                }
                else if (icmpType == DialogEventArgs.BuilderHelper.messageLength)
                {
                    icmpPacketOffset = 48;
                }
                else
                {
                    return;
                }

                var embeddedIdentifier = BitConverter.ToUInt16(buffer, icmpPacketOffset + 4);
                var embeddedSequenceNumber = BitConverter.ToUInt16(buffer, icmpPacketOffset + 6);

                if (embeddedIdentifier != this.idHeader)
                    return;

                PacketInformation requestInformation;
                // The sequence number selects the pending request. Replies whose entry has already
                // timed out or been answered find nothing and are dropped.
                var removed = pendingIcmpRequests.TryRemove(embeddedSequenceNumber, out requestInformation);
                if (removed)
                {
                    requestInformation.SetDidReplyAtTimestamp(recvTimestamp);
                    requestInformation.SetReplyAddress(address);
                    this.OnPacketResponse(this, requestInformation);
                }
            }
            catch (Exception x)
            {
                // Any failure while parsing a datagram is passed to ContextException instead of
                // ending the receive loop.
                this.ContextException(x, ContextCollection.addressHandle);
            }
        }

        /// <summary>
        /// Builds the echo request with this.idHeader and the sequence number, and a space-filled
        /// payload of PacketSize minus 28 bytes. For example, size 64 gives 36 payload bytes.
        /// </summary>
        private void ReplyToServer(PacketInformation packetInfo, ushort sequenceNumber)
        {
            var icmp = new DialogEventArgs.ActivatorInvoker()
            {
                addressHandle = DialogEventArgs.BuilderHelper.idHeader,
                bkw = 0,
                bkx = this.idHeader,
                idHeader = sequenceNumber,
                bky = Enumerable.Repeat((byte)' ', packetInfo.PacketSize - 28).ToArray()
            };

            var packetData = icmp.ReplaceRegistry();

            // Registration happens before sending so that a fast reply finds its entry. A sequence
            // number still pending makes TryAdd fail, and that exception is thrown outside the
            // send's try block.
            if (!this.pendingIcmpRequests.TryAdd(sequenceNumber, packetInfo))
            {
                throw new Exception("Failed to add item to queue.");
            }

            // Wakes the timeout monitor so it takes this request's deadline into account.
            backoffHandle.Set();

            try
            {
                // The TTL comes from Hop, so one socket serves requests with different hop limits;
                // it is set immediately before SendTo on the single sender thread.
                this.socket4.Ttl = (short)packetInfo.Hop;
                packetInfo.SetSentNow();
                this.socket4.SendTo(packetData, new IPEndPoint(packetInfo.TargetAddress, 0));
            }
            catch (SocketException)
            {
            }
            catch (Exception x)
            {
                ContextException(x, packetInfo.CollectorId);
            }
        }

        /// <summary>
        /// Both send sockets are opened and used only on this thread, which keeps the Ttl changes
        /// and SendTo calls serialized.
        /// </summary>
        private void SendLoop()
        {
            socket4 = OpenSocket4();
            socket4.Blocking = true;
            socket6 = OpenSocket6();
            socket6.Blocking = true;

            try
            {
                foreach (var packetInfo in this.packetInfoQueue.GetConsumingEnumerable())
                {
                    // The pre-increment value is the one used, so the number in the packet and the
                    // dictionary key always match.
                    ushort currentIdentifier = ++sequenceCounter;
                    if (sequenceCounter == 65535)
                    {
                        sequenceCounter = 0;
                    }

                    switch (packetInfo.TargetAddress.AddressFamily)
                    {
                        case AddressFamily.InterNetwork:
                            ReplyToServer(packetInfo, currentIdentifier);
                            break;
                        case AddressFamily.InterNetworkV6:
                            ReplyToServer6(packetInfo, currentIdentifier);
                            break;
                        default:
                            ContextException?.Invoke(new Exception(String.Format("Target address family {0} cannot be expressed.", packetInfo.TargetAddress.AddressFamily)), ContextCollection.addressHandle);
                            break;
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Uses its own socket bound to any local address. ReceiveFrom blocks, so cancellation is
        /// seen only after the next datagram arrives. Each datagram is parsed straight out of the
        /// shared 1024-byte buffer before the next receive.
        /// </summary>
        private void ReceiveLoop4()
        {
            Socket bindableSocket = OpenSocket4();
            bindableSocket.Bind(new IPEndPoint(IPAddress.Any, 0));

            EndPoint rep = new IPEndPoint(IPAddress.None, 0);
            byte[] receiveBuffer = new byte[1024];

            while (!this.recvToken.IsCancellationRequested)
            {
                int bytesRead = bindableSocket.ReceiveFrom(receiveBuffer, ref rep);
                ProcessIpv4ReceivedData(receiveBuffer, bytesRead, ((IPEndPoint)rep).Address);
            }
        }

        /// <summary>
        /// Same loop as ReceiveLoop4, on an IPv6 socket bound to the IPv6 wildcard address.
        /// </summary>
        private void ReceiveLoop6()
        {
            Socket bindableSocket = OpenSocket6();
            bindableSocket.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));

            EndPoint rep = new IPEndPoint(IPAddress.IPv6Any, 0);
            byte[] receiveBuffer = new byte[1024];

            while (!this.recvToken.IsCancellationRequested)
            {
                int bytesRead = bindableSocket.ReceiveFrom(receiveBuffer, ref rep);
                ProcessIpv4ReceivedData(receiveBuffer, bytesRead, ((IPEndPoint)rep).Address);
            }
        }

        /// <summary>
        /// A datagram ICMP socket is tried first and a raw socket second. A failure of the second
        /// is reported through ContextException and rethrown to the caller.
        /// </summary>
        private Socket OpenSocket4()
        {
            try
            {
                try
                {
                    return new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp);
                }
                catch (SocketException)
                {
                    // Dgram Icmp is not supported, try Raw instead.
                }

                try
                {
                    return new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
                }
                catch (SocketException x)
                {
                    ContextException(x, ContextCollection.addressHandle);
                    throw x;
                }
            }
            catch (Exception x)
            {
                this.ContextException(x, ContextCollection.addressHandle);
                throw x;
            }
        }

        /// <summary>
        /// Same fallback from datagram to raw socket as OpenSocket4, for ICMPv6.
        /// </summary>
        private Socket OpenSocket6()
        {
            try
            {
                try
                {
                    return new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.IcmpV6);
                }
                catch (SocketException)
                {
                    // Dgram Icmp is not supported, try Raw instead.
                }

                try
                {
                    return new Socket(AddressFamily.InterNetworkV6, SocketType.Raw, ProtocolType.IcmpV6);
                }
                catch (SocketException x)
                {
                    this.ContextException(x, ContextCollection.addressHandle);
                    throw x;
                }
            }
            catch (Exception x)
            {
                this.ContextException(x, ContextCollection.addressHandle);
                throw x;
            }
        }

        /// <summary>
        /// The payload is PacketSize minus 48 bytes, built from Cargo. Unlike the IPv4 path, a
        /// failed registration or a failed send is caught here and passed to ContextException with
        /// the request's CollectorId.
        /// </summary>
        private void ReplyToServer6(PacketInformation packetInfo, ushort sequenceNumber)
        {
            try
            {
                var packetData = new DialogEventArgs.SymbolStack()
                {
                    addressHandle = DialogEventArgs.ActionSettings.captionInstance,
                    bkt = 0,
                    idHeader = this.idHeader,
                    optionsInitialized = sequenceNumber,
                    bkv = DiskResolver.ReplaceRegistry(packetInfo.PacketSize - 48, packetInfo.Cargo)
                }.ReplaceRegistry();

                if (!this.pendingIcmpRequests.TryAdd(sequenceNumber, packetInfo))
                {
                    throw new Exception("Failed to add item to queue.");
                }

                backoffHandle.Set();
                // As in the IPv4 path, the hop limit is set per request just before the send.
                this.socket6.Ttl = (short)packetInfo.Hop;
                packetInfo.SetSentNow();
                this.socket6.SendTo(packetData, new IPEndPoint(packetInfo.TargetAddress, 0));
            }
            catch (Exception x)
            {
                this.ContextException(x, packetInfo.CollectorId);
            }
        }

        private void RunIpv4Receiver()
        {
            ThreadPrioritySetter.Invoke();
            ReceiveLoop4();
        }

        private void RunIpv6Receiver()
        {
            ThreadPrioritySetter.Invoke();
            ReceiveLoop6();
        }

        private void RunSender()
        {
            ThreadPrioritySetter.Invoke();
            SendLoop();
        }

        /// <summary>
        /// The only worker that does not call ThreadPrioritySetter.
        /// </summary>
        private void RunTimeoutMonitor()
        {
            ProcessTimeouts();
        }

        #endregion

        /// <summary>
        /// Holds a timestamp, an endpoint and a byte buffer, all fixed by the constructor because
        /// the setters are private.
        /// </summary>
        private sealed class PaneStream
        {
            public PaneStream(long timestamp, EndPoint endPoint, byte[] buffer)
            {
                Timestamp = timestamp;
                Buffer = buffer;
                EndPoint = endPoint;
            }

            public long Timestamp { get; private set; }

            public byte[] Buffer { get; private set; }

            public EndPoint EndPoint { get; private set; }
        }
    }
}
