/*
 * Sends ICMP echo requests over sockets and matches replies by identifier and sequence number,
 * using four long-running threads started by Start. SendPackets only validates and queues
 * requests. The send thread takes them in order, gives each a rolling ushort sequence number,
 * registers it in _responseDictionary under that number and sends it with the hop as TTL. Two
 * receive threads, one per address family, parse replies, drop any whose identifier is not this
 * process's, and remove the matching entry to raise OnPacketResponse. The timeout thread scans the
 * same dictionary for expired entries, and since both paths remove with TryRemove, each registered
 * packet is reported at most once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    /// <remarks>
    /// This packet generator sends requests as fast as possible and only matches response packets by identifier and sequence number.
    /// So there is no guarantee that the response is actually valid.
    /// </remarks>
    [Obsolete("This generator is unsupported, instead use IcmpSocketsPInvoke")]
    public sealed class TextFileService : IPacketGenerator
    {
        public static string managerMap;

        private ushort _identifier;
        private ushort _categoryInstance;

        public decimal PacketsSent { get; set; }
        public Action ThreadPrioritySetter { get; set; }

        /// <summary>
        /// Counts requests queued by SendPackets that the send thread has not yet taken. For
        /// example, 11 waiting reports true.
        /// </summary>
        public bool IsOverScheduled => _requestPackets.Count > 10;

        private TextFileScope m_ContextException;
        /// <summary>
        /// The compare-exchange retry keeps concurrent add and remove calls from overwriting each
        /// other's handler lists; OnPacketResponse below uses the same loop.
        /// </summary>
        public event TextFileScope ContextException
        {
            add { TextFileScope handler2;
            TextFileScope handler = m_ContextException;
            do
            { handler2 = handler;
            handler = Interlocked.CompareExchange(ref m_ContextException, (TextFileScope) Delegate.Combine(handler2, value), handler);
            } while (handler != handler2); }
            remove { TextFileScope handler2;
            TextFileScope handler = m_ContextException;
            do
            { handler2 = handler;
            handler = Interlocked.CompareExchange(ref m_ContextException, (TextFileScope) Delegate.Remove(handler2, value), handler);
            } while (handler != handler2); }
        }
        private EventHandler<PacketInformation> m_OnPacketResponse;
        public event EventHandler<PacketInformation> OnPacketResponse
        {
            add { EventHandler<PacketInformation> handler2;
            EventHandler<PacketInformation> handler = m_OnPacketResponse;
            do
            { handler2 = handler;
            handler = Interlocked.CompareExchange(ref m_OnPacketResponse, (EventHandler<PacketInformation>) Delegate.Combine(handler2, value), handler);
            } while (handler != handler2); }
            remove { EventHandler<PacketInformation> handler2;
            EventHandler<PacketInformation> handler = m_OnPacketResponse;
            do
            { handler2 = handler;
            handler = Interlocked.CompareExchange(ref m_OnPacketResponse, (EventHandler<PacketInformation>) Delegate.Remove(handler2, value), handler);
            } while (handler != handler2); }
        }

        /// <summary>
        /// Hand-off from SendPackets to the send thread. CompleteAdding in Stop ends the consuming
        /// loop once the queue drains.
        /// </summary>
        private readonly BlockingCollection<PacketInformation> _requestPackets = new BlockingCollection<PacketInformation>();
        /// <summary>
        /// Pending requests keyed by sequence number. An entry lives from just before its send
        /// until a reply or a timeout removes it.
        /// </summary>
        private readonly ConcurrentDictionary<ushort, PacketInformation> _responseDictionary = new ConcurrentDictionary<ushort, PacketInformation>();

        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private CancellationToken _cancellationToken;

        private Socket _icmpSocketIpv4;
        private Socket _icmpSocketIpv6;
        /// <summary>
        /// Set after each registration and by Stop, so the timeout thread rescans instead of
        /// sleeping past a new, earlier deadline.
        /// </summary>
        private readonly AutoResetEvent _sendPacketSignal = new AutoResetEvent(false);
        private readonly AutoResetEvent _responseSignal = new AutoResetEvent(false);

        private byte[] _packetBuffer;
        private bool _isRunning;

        public void Start()
        {
            _isRunning = true;
            _cancellationToken = _cancellationTokenSource.Token;
            // The process id truncated to ushort is the echo identifier written into outgoing IPv4
            // and IPv6 packets and compared on receipt. For example, 70000 becomes 4464.
            _categoryInstance = (ushort)System.Diagnostics.Process.GetCurrentProcess().Id;

            _packetBuffer = new PathEventArgs.MethodTree
            {
                managerMap = PathEventArgs.AddinSite.categoryInstance,
                cth = 0,
                cti = 0,
                categoryInstance = 0,
                ctj = new byte[1]
            }.IncreaseConfig();

            // ThreadPrioritySetter must be assigned before Start, because the receive and send
            // wrappers call it first thing on their threads.
            var receiveIpv4Task = Task.Factory.StartNew(RunReceiveThread, TaskCreationOptions.LongRunning);
            var receiveIpv6Task = Task.Factory.StartNew(RunReceiveIpV6Thread, TaskCreationOptions.LongRunning);
            var sendTask = Task.Factory.StartNew(RunSendThread, TaskCreationOptions.LongRunning);
            var timeOutTask = Task.Factory.StartNew(RunTimeOutThread, TaskCreationOptions.LongRunning);
        }

        public void EnsureStarted()
        {
            if (!_isRunning)
            {
                Start();
            }
        }

        public void Stop()
        {
            if (!_isRunning) return;
            _isRunning = false;
            // After this, further SendPackets calls fail in BlockingCollection.Add with
            // InvalidOperationException.
            _requestPackets.CompleteAdding();
            _cancellationTokenSource.Cancel();
            // Wakes a timeout thread that is blocked without a deadline, so it can see the
            // cancellation.
            _sendPacketSignal.Set();
        }

        public void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (var packetRequest in packetRequests)
            {
                // Each request is validated as it is queued, so an exception leaves earlier
                // requests from the same call queued and later ones not.
                switch (packetRequest.TargetAddress.AddressFamily)
                {
                    case AddressFamily.InterNetwork:
                        // The IPv4 sender builds PacketSize - 28 payload bytes, so a smaller size
                        // would give a negative count. For example, 64 gives 36 bytes.
                        if (packetRequest.PacketSize < 28)
                        {
                            throw new ArgumentException($"Packet size must be at least {28} bytes");
                        }
                        break;
                    case AddressFamily.InterNetworkV6:
                        break;
                    default:
                        throw new ArgumentException($"Unknown IPAddress family type '{packetRequest.TargetAddress.AddressFamily}'");
                }

                _requestPackets.Add(packetRequest);
            }
        }

        private void TimeOutThreadLoop()
        {
            Thread.CurrentThread.Name = string.Format("Fast-PingEngine-{0}", nameof(TimeOutThreadLoop));

            var diagnosticTimer = new ManualResetEventSlim();

            while (!_cancellationToken.IsCancellationRequested)
            {
                var packetIdentifiersThatHitTimeOut = new List<ushort>();
                var currentTimestampTicks = Stopwatch.GetTimestamp();
                var nextTimeoutTimestamp = long.MaxValue;

                // Enumerating a ConcurrentDictionary tolerates adds and removes by other threads.
                // An entry missed on this pass is checked on the next one.
                foreach (var packetResponse in _responseDictionary)
                {
                    var timeout = packetResponse.Value.TimeoutTimestamp;

                    // Entries whose TimeoutTimestamp is 0 neither time out here nor shorten the
                    // next wait.
                    if (timeout == 0)
                    {
                        continue;
                    }
                    if (timeout <= currentTimestampTicks)
                    {
                        packetIdentifiersThatHitTimeOut.Add(packetResponse.Key);
                    }
                    else if (timeout < nextTimeoutTimestamp)
                    {
                        nextTimeoutTimestamp = timeout;
                    }
                }

                foreach (var timeoutPacket in packetIdentifiersThatHitTimeOut)
                {
                    // If a receive thread removed the entry first, the reply wins and no timeout
                    // is raised for it.
                    if (!_responseDictionary.TryRemove(timeoutPacket, out var timeoutPacketInformation)) continue;
                    timeoutPacketInformation.SetDidTimeout();
                    m_OnPacketResponse?.Invoke(this, timeoutPacketInformation);
                }

                if (nextTimeoutTimestamp <= currentTimestampTicks) continue;

                {
                    // With no deadline pending, the thread blocks until the next send or Stop sets
                    // the signal.
                    if (nextTimeoutTimestamp == long.MaxValue)
                    {
                        _sendPacketSignal.WaitOne();
                        continue;
                    }

                    var timeoutRemaining = nextTimeoutTimestamp - currentTimestampTicks;

                    // With under 500000 ticks left, it waits a fixed TimeSpan of 500000 ticks (50
                    // ms) on an event that is never set, so new sends cannot cut this wait short.
                    if (timeoutRemaining < 500000)
                    {
                        diagnosticTimer.Wait(TimeSpan.FromTicks(500000));
                        continue;
                    }

                    // Otherwise it sleeps until the earliest deadline, or less if a new send
                    // signals, and then rescans.
                    var waitInterval = TimeSpan.FromTicks(timeoutRemaining);
                    _sendPacketSignal.WaitOne(waitInterval);
                }
            }
        }

        private void ReceiveThreadMethod()
        {
            // Each receive thread opens its own socket, separate from those SendThreadLoop sends
            // on.
            var socket = OpenIcmpSocketIpv4();
            socket.Bind(new IPEndPoint(IPAddress.Any, 0));

            EndPoint endpoint = new IPEndPoint(IPAddress.None, 0);

            var buffer = new byte[1024];

            while (!_cancellationToken.IsCancellationRequested)
            {
                // ReceiveFrom blocks and overwrites endpoint with the sender, whose address
                // becomes the reply address. Cancellation is checked only after a datagram
                // arrives.
                var receivedBytes = socket.ReceiveFrom(buffer, ref endpoint);
                ProcessReceivedPacket(buffer, receivedBytes, ((IPEndPoint)endpoint).Address);
            }
        }

        private void ReceiveIpV6ThreadMethod()
        {
            var socket = OpenIcmpSocketIpv6();
            socket.Bind(new IPEndPoint(IPAddress.IPv6Any, 0));

            EndPoint endpoint = new IPEndPoint(IPAddress.IPv6Any, 0);

            var buffer = new byte[1024];

            while (!_cancellationToken.IsCancellationRequested)
            {
                var receivedBytes = socket.ReceiveFrom(buffer, ref endpoint);
                ProcessReceivedPacket(buffer, receivedBytes, ((IPEndPoint)endpoint).Address);
            }
        }

        /// <summary>
        /// Tries a datagram ICMP socket first and falls back to a raw one. The outer catch also
        /// receives the inner rethrow, so a raw-socket failure reaches ContextException twice
        /// before propagating.
        /// </summary>
        private Socket OpenIcmpSocketIpv4()
        {
            try
            {
                try
                {
                    var icmpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp);
                    return icmpSocket;
                }
                catch (SocketException)
                {
                }

                try
                {
                    var rawSocket = new Socket(AddressFamily.InterNetwork, SocketType.Raw, ProtocolType.Icmp);
                    return rawSocket;
                }
                catch (SocketException e)
                {
                    // This should log the platform specific message about missing root/admin privilages
                    m_ContextException(e, MethodEditor.managerMap);
                    throw e;
                }
            }
            catch (Exception e)
            {
                m_ContextException(e, MethodEditor.managerMap);
                throw e;
            }
        }

        /// <summary>
        /// Same datagram-then-raw fallback as the IPv4 opener, using ICMPv6.
        /// </summary>
        private Socket OpenIcmpSocketIpv6()
        {
            try
            {
                try
                {
                    var icmpSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Dgram, ProtocolType.IcmpV6);
                    return icmpSocket;
                }
                catch (SocketException)
                {
                }

                try
                {
                    var rawSocket = new Socket(AddressFamily.InterNetworkV6, SocketType.Raw, ProtocolType.IcmpV6);
                    return rawSocket;
                }
                catch (SocketException e)
                {
                    // This should log the platform specific message about missing root/admin privilages
                    m_ContextException(e, MethodEditor.managerMap);
                    throw e;
                }
            }
            catch (Exception e)
            {
                m_ContextException(e, MethodEditor.managerMap);
                throw e;
            }
        }

        private sealed class Activity
        {
            public Activity(long timestamp, EndPoint endPoint, byte[] buffer)
            {
                Timestamp = timestamp;
                Buffer = buffer;
                EndPoint = endPoint;
            }

            public long Timestamp { get; private set; }
            public byte[] Buffer { get; private set; }
            public EndPoint EndPoint { get; private set; }
        }

        private void ProcessReceivedPacket(byte[] buffer, int size, IPAddress sourceAddress)
        {
            try
            {
                var referenceTimestamp = Stopwatch.GetTimestamp();

                var icmpType = (PathEventArgs.AddinSite)buffer[20];

                int magicOffset;
                // Type 0 puts the identifier at bytes 24-25 and the sequence at 26-27.
                // sessionCache moves them to 52-53 and 54-55, and every other type is ignored.
                if ((byte)icmpType == 0)
                {
                    magicOffset = 20;
                }
                else if (icmpType == PathEventArgs.AddinSite.sessionCache)
                {
                    magicOffset = 48;
                }
                else
                {
                    return; // AddressUnreachable, Unreachable, etc...
                }

                // ICMP Echo Reply Header
                var receivedIdentifier = BitConverter.ToUInt16(buffer, magicOffset + 4);
                var receivedSequence = BitConverter.ToUInt16(buffer, magicOffset + 6);

                // Replies whose identifier is not this process's _categoryInstance are dropped.
                if (receivedIdentifier != _categoryInstance)
                {
                    return;
                }

                // The reply and the timeout thread race for the entry through TryRemove, and only
                // the winner reports. A late or duplicate reply finds nothing. The timestamp taken
                // on entry keeps parsing time out of the reply time.
                if (_responseDictionary.TryRemove(receivedSequence, out PacketInformation packetResponse))
                {
                    packetResponse.SetDidReplyAtTimestamp(referenceTimestamp);
                    packetResponse.SetReplyAddress(sourceAddress);

                    m_OnPacketResponse(this, packetResponse);
                }
            }
            catch (Exception e)
            {
                // A parse failure, such as a datagram shorter than the offsets read, is reported,
                // and the receive loop carries on.
                m_ContextException(e, MethodEditor.managerMap);
            }
        }

        private void SendThreadLoop()
        {
            // Both sockets are opened before the first request is taken. If either fails to open,
            // the exception ends this thread before anything is sent.
            _icmpSocketIpv4 = OpenIcmpSocketIpv4();
            _icmpSocketIpv4.Blocking = true;

            _icmpSocketIpv6 = OpenIcmpSocketIpv6();
            _icmpSocketIpv6.Blocking = true;

            try
            {
                foreach (var packetRequest in _requestPackets.GetConsumingEnumerable())
                {
                    // Sequence numbers run 1 to 65535 and wrap. After 65535 is handed out the
                    // counter resets to 0, so the next is 1 and 0 is never used.
                    var sequenceIndex = unchecked(++_identifier);
                    if (_identifier == ushort.MaxValue)
                    {
                        _identifier = 0;
                    }

                    // The family was already checked in SendPackets, so the default branch reports
                    // instead of throwing.
                    switch (packetRequest.TargetAddress.AddressFamily)
                    {
                        case AddressFamily.InterNetwork:
                            SendIcmpV4Packet(packetRequest, sequenceIndex);
                            break;
                        case AddressFamily.InterNetworkV6:
                            SendIcmp6Packet(packetRequest, sequenceIndex);
                            break;
                        default:
                            m_ContextException?.Invoke(new Exception($"Unknown address type {packetRequest.TargetAddress.AddressFamily}"), MethodEditor.managerMap);
                            break;
                    }

                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Registers the request under its sequence number before sending, so an early reply can
        /// always find it.
        /// </summary>
        private void SendIcmpV4Packet(PacketInformation data, ushort sequenceNumber)
        {
            var packet = new PathEventArgs.MethodTree
            {
                managerMap = PathEventArgs.AddinSite.categoryInstance,
                cth = 0,
                cti = _categoryInstance,
                categoryInstance = sequenceNumber,
                ctj = Enumerable.Repeat((byte)32, data.PacketSize - 28).ToArray()
            }.IncreaseConfig();

            // A sequence number still pending from a full cycle earlier makes TryAdd fail. This
            // throw sits outside the try block, so it leaves the method.
            if (!_responseDictionary.TryAdd(sequenceNumber, data))
            {
                const string message = "Identifier for response already exists";
                throw new Exception(message);
            }

            // Wakes the timeout thread so its next deadline includes the new entry.
            _sendPacketSignal.Set();

            try
            {
                _icmpSocketIpv4.Ttl = (short)data.Hop;

                // Stamped just before SendTo, so packet building and registration stay out of the
                // measured interval.
                data.SetSentNow();

                // A SocketException here is ignored, and the entry stays in the dictionary.
                _icmpSocketIpv4.SendTo(packet, new IPEndPoint(data.TargetAddress, 0));
            }
            catch (SocketException)
            {
            }
            catch (Exception e)
            {
                m_ContextException(e, data.CollectorId);
            }
        }

        /// <summary>
        /// Unlike the IPv4 path, building, registering and sending all sit inside the try, so a
        /// duplicate sequence number is reported through ContextException and does not escape.
        /// </summary>
        private void SendIcmp6Packet(PacketInformation data, ushort sequenceNumber)
        {
            try
            {
                var packet = new PathEventArgs.FormDictionary
                {
                    managerMap = PathEventArgs.NodeSerializer.childTimer,
                    cte = 0,
                    categoryInstance = _categoryInstance,
                    timerPosition = sequenceNumber,
                    ctg = TemplateStream.GetIdleData(data.PacketSize - 48, data.Cargo)
                }.IncreaseConfig();

                if (!_responseDictionary.TryAdd(sequenceNumber, data))
                {
                    const string message = "Identifier for response already exists";
                    throw new Exception(message);
                }

                _sendPacketSignal.Set();

                _icmpSocketIpv6.Ttl = (short)data.Hop;

                data.SetSentNow();

                _icmpSocketIpv6.SendTo(packet, new IPEndPoint(data.TargetAddress, 0));
            }
            catch (Exception e)
            {
                m_ContextException(e, data.CollectorId);
            }
        }

        /// <summary>
        /// Sets thread priority on the new thread before its loop. RunTimeOutThread does not call
        /// the setter.
        /// </summary>
        private void RunReceiveThread()
        {
            ThreadPrioritySetter();
            ReceiveThreadMethod();
        }

        private void RunReceiveIpV6Thread()
        {
            ThreadPrioritySetter();
            ReceiveIpV6ThreadMethod();
        }

        private void RunSendThread()
        {
            ThreadPrioritySetter();
            SendThreadLoop();
        }

        private void RunTimeOutThread()
        {
            TimeOutThreadLoop();
        }
    }
}
