/*
 * Sends ICMP echo requests over unprivileged native datagram sockets and matches replies back to
 * the requests that caused them. SendPackets validates requests and queues them. SendLoop gives
 * each one a 16-bit sequence id, registers it in pendingPackets and writes it to the IPv4 or IPv6
 * socket. Two receive loops push raw datagrams with their arrival time into receiveQueue;
 * ProcessReceivedLoop matches them by identifier and id, and TimeoutLoop expires entries whose
 * deadline has passed. Whichever path removes a packet from pendingPackets first raises
 * OnPacketResponse for it, so a packet is reported at most once.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Runtime.InteropServices;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    /// <summary>
    /// Packet generator that utilizes native ICMP datagram sockets for ICMP traffic in user-space without network privileges.
    /// </summary>
    public sealed partial class DatabaseTree : IPacketGenerator
    {
        public static string addressHandle;
        /// <summary>
        /// Native IPv4 socket handle; IntPtr.Zero means none has been opened, and IsSocketUsable
        /// treats that as unusable.
        /// </summary>
        private IntPtr icmpSocket = IntPtr.Zero;
        private IntPtr icmp6Socket = IntPtr.Zero;
        /// <summary>
        /// Filled by SendPackets and drained by SendLoop; once Stop calls CompleteAdding, further
        /// Add calls throw and SendLoop's enumeration ends.
        /// </summary>
        private BlockingCollection<PacketInformation> sendQueue = new BlockingCollection<PacketInformation>();
        /// <summary>
        /// Filled by both receive loops with raw datagrams and drained by ProcessReceivedLoop,
        /// which keeps socket reads separate from reply matching.
        /// </summary>
        private BlockingCollection<ReceivedDatagram> receiveQueue = new BlockingCollection<ReceivedDatagram>();
        /// <summary>
        /// Requests in flight, keyed by the sequence id written into the sent packet. Removing an
        /// entry is the claim to report it, so the reply, timeout and send-failure paths all use
        /// TryRemove.
        /// </summary>
        private ConcurrentDictionary<ushort, PacketInformation> pendingPackets = new ConcurrentDictionary<ushort, PacketInformation>();
        private readonly CancellationTokenSource cancellationSource = new CancellationTokenSource();
        /// <summary>
        /// Only SendLoop advances this counter, so it needs no locking.
        /// </summary>
        private ushort packetSequence;
        /// <summary>
        /// Written into every outgoing request and compared on every reply; replies carrying any
        /// other identifier are ignored.
        /// </summary>
        private ushort icmpIdentifier;
        private CancellationToken cancellationToken;
        /// <summary>
        /// Wakes TimeoutLoop early. SendLoop sets it after each successful send, and Stop sets it
        /// so the loop can observe cancellation.
        /// </summary>
        private readonly AutoResetEvent timeoutSignal = new AutoResetEvent(false);
        private bool started;
        private decimal packetsSent;
        private Action threadPrioritySetter;
        private EventHandler<PacketInformation> packetResponse;
        private bool supportsIPv4;
        private bool supportsIPv6;
        private string hostName;
        private BitmapContext contextException;

        /// <summary>
        /// Calls libc fcntl; only IsSocketUsable uses it, to probe whether a descriptor is still
        /// open.
        /// </summary>
        [DllImport("libc", EntryPoint = "fcntl", SetLastError = true)]
        private static extern int Fcntl(IntPtr descriptor, FcntlCommand command);

        /// <summary>
        /// Defines the fcntl commands in use.
        /// </summary>
        private enum FcntlCommand
        {
            GetDescriptorFlags = 1
        }

        /// <summary>
        /// Returns true if too many send requests are currently queued.
        /// </summary>
        public bool IsOverScheduled
        {
            get
            {
                // Eleven or more queued requests count as over-scheduled; exactly ten does not.
                const int maxQueued = 10;
                return sendQueue.Count > maxQueued;
            }
        }

        /// <summary>
        /// Returns the number of packets sent.
        /// </summary>
        public decimal PacketsSent
        {
            get { return packetsSent; }
            set { packetsSent = value; }
        }

        /// <summary>
        /// Defines a delegate to be used just before a thread starts.
        /// </summary>
        public Action ThreadPrioritySetter
        {
            get { return threadPrioritySetter; }
            set { threadPrioritySetter = value; }
        }

        /// <summary>
        /// Defines the mechanism to be notified of ICMP replies matched with their sent/timeout times.
        /// </summary>
        public event EventHandler<PacketInformation> OnPacketResponse
        {
            add
            {
                // Lock-free subscribe: read the current delegate, try to swap in the combined one,
                // and retry if another thread changed the field in between, so concurrent
                // subscriptions are not lost.
                EventHandler<PacketInformation> handler, current;
                do
                {
                    handler = packetResponse;
                    current = Interlocked.CompareExchange<EventHandler<PacketInformation>>(ref packetResponse, handler + value, handler);
                } while (!ReferenceEquals(current, handler));
            }
            remove
            {
                // Same compare-and-swap retry as add, removing the handler instead.
                EventHandler<PacketInformation> handler, current;
                do
                {
                    handler = packetResponse;
                    current = Interlocked.CompareExchange<EventHandler<PacketInformation>>(ref packetResponse, handler - value, handler);
                } while (!ReferenceEquals(current, handler));
            }
        }

        /// <summary>
        /// Defines the mechanism to be notified of context exceptions. The first argument is the exception, the second is the string collector ID, if available.
        /// </summary>
        public event BitmapContext ContextException
        {
            add
            {
                // Same compare-and-swap pattern as OnPacketResponse, applied to the exception
                // delegate.
                BitmapContext handler, current;
                do
                {
                    handler = contextException;
                    current = Interlocked.CompareExchange<BitmapContext>(ref contextException, handler + value, handler);
                } while (!ReferenceEquals(current, handler));
            }
            remove
            {
                BitmapContext handler, current;
                do
                {
                    handler = contextException;
                    current = Interlocked.CompareExchange<BitmapContext>(ref contextException, handler - value, handler);
                } while (!ReferenceEquals(current, handler));
            }
        }

        /// <summary>
        /// Returns true if IPv4 operation is supported.
        /// </summary>
        public bool SupportsIPv4
        {
            get
            {
                return supportsIPv4;
            }
            private set
            {
                supportsIPv4 = value;
            }
        }

        /// <summary>
        /// Returns true if IPv6 operation is supported.
        /// </summary>
        public bool SupportsIPv6
        {
            get
            {
                return supportsIPv6;
            }
            private set
            {
                supportsIPv6 = value;
            }
        }

        /// <summary>
        /// Starts the packet generator if not started already.
        /// </summary>
        public void EnsureStarted()
        {
            if (!started) { Start(); }
        }

        /// <summary>
        /// Requests the cancellation of the worker threads and closes the sockets.
        /// </summary>
        public void Stop()
        {
            if (!started)
            {
                return;
            }
            // Order matters. Completing the queues ends the consuming loops, and cancelling the
            // token ends the receive and timeout loops. Setting timeoutSignal wakes TimeoutLoop if
            // it is waiting with no deadline, so it sees the cancellation.
            started = false;
            receiveQueue.CompleteAdding();
            sendQueue.CompleteAdding();
            cancellationSource.Cancel();
            timeoutSignal.Set();
            // Each socket handle is passed to FileDesigner.JoinNode only after the loops have been
            // told to stop.
            FileDesigner.JoinNode(icmpSocket);
            FileDesigner.JoinNode(icmp6Socket);
        }

        public void SendPackets(params PacketInformation[] packetRequests)
        {
            // Each packet is validated on its own. A failing one is reported through
            // contextException with its CollectorId and skipped, while the rest are still queued.
            foreach (PacketInformation packet in packetRequests)
            {
                try
                {
                    switch (packet.TargetAddress.AddressFamily)
                    {
                        case AddressFamily.InterNetwork:
                            if (!SupportsIPv4)
                            {
                                if (hostName == null) { throw new Exception("IPv4 not supported"); }
                                throw new Exception("IPv4 not supported by host " + hostName + " (192.168.0.1)");
                            }

                            // Sizes below 28 are rejected because SendIcmpPacket subtracts 28 to
                            // get the payload length; for example, 64 gives a 36-byte payload and
                            // 28 gives none.
                            if (packet.PacketSize < 28)
                            {
                                throw new ArgumentException("Packet size larger than " + 28 + " not supported for IPv4");
                            }
                            break;

                        case AddressFamily.InterNetworkV6:
                            if (!SupportsIPv6)
                            {
                                if (hostName == null) { throw new Exception("IPv6 not supported"); }
                                throw new Exception("IPv4 not supported by host " + hostName + " (192.168.0.1)");
                            }
                            // Likewise, SendIcmpPacket6 subtracts 48, so a size of 100 gives a
                            // 52-byte payload.
                            if (packet.PacketSize < 48)
                            {
                                throw new ArgumentException("Packet size larger than " + 48 + " not supported for IPv6");
                            }
                            break;

                        default:
                            throw new ArgumentException("SendPackets with unknown AddressFamily: " + packet.TargetAddress.AddressFamily + ContextTree.ReplaceRegistry(79521));
                    }
                    // Queued only after validation. After Stop the queue rejects additions, and
                    // that exception is reported like a validation failure.
                    sendQueue.Add(packet);
                }
                catch (Exception e)
                {
                    contextException(e, packet.CollectorId);
                }
            }
        }

        private void TimeoutLoop()
        {
            ViewEditor.fbj(string.Format("SendThread ThreadId {0} Started", ContextTree.ReplaceRegistry(80149)));
            var sw = new ManualResetEventSlim();
            while (!cancellationToken.IsCancellationRequested)
            {
                // Each pass scans all pending packets, collects expired ids and finds the earliest
                // deadline still in the future.
                var timedOut = new List<ushort>();
                long utcNowTimestamp = DomainEditor.ReplaceRegistry();
                long nextTimeout = long.MaxValue;
                foreach (KeyValuePair<ushort, PacketInformation> pair in pendingPackets)
                {
                    long ticks = pair.Value.TimeoutTimestamp;
                    // A zero timestamp means no deadline is set, so the packet is neither expired
                    // nor used for the next wake-up.
                    if (ticks == 0)
                    {
                        continue;
                    }
                    if (ticks <= utcNowTimestamp)
                    {
                        timedOut.Add(pair.Key);
                    }
                    else if (nextTimeout > ticks)
                    {
                        nextTimeout = ticks;
                    }
                }
                // An expired packet is reported only if TryRemove succeeds, so a reply that
                // claimed the same id first wins and no packet is reported twice.
                foreach (ushort timedOutId in timedOut)
                {
                    PacketInformation packet;
                    if (pendingPackets.TryRemove(timedOutId, out packet))
                    {
                        packet.SetDidTimeout();
                        if (packetResponse != null)
                        {
                            packetResponse(this, packet);
                        }
                    }
                }
                if (nextTimeout <= utcNowTimestamp) { continue; }
                // With no future deadline, the loop sleeps until SendLoop signals a new send or
                // Stop signals shutdown.
                if (nextTimeout == long.MaxValue)
                {
                    timeoutSignal.WaitOne();
                }
                else
                {
                    // Remaining time is counted in TimeSpan ticks of 100 ns. Under 500000 ticks
                    // (50 ms), the loop waits a fixed 50 ms on an event that nothing sets, then
                    // rescans. Example: 300000 ticks left waits 50 ms, while 2000000 ticks left
                    // waits up to 200 ms or until signalled.
                    long remainingTicks = nextTimeout - utcNowTimestamp;
                    if (remainingTicks < 500000)
                    {
                        sw.Wait(TimeSpan.FromTicks(500000));
                        continue;
                    }
                    var timeout = TimeSpan.FromTicks(remainingTicks);
                    timeoutSignal.WaitOne(timeout);
                }
            }
        }

        private void SendLoop()
        {
            ViewEditor.fbj(string.Format("SendThread ThreadId {0} Started", ContextTree.ReplaceRegistry(80149)));
            try
            {
                int errno = 0;
                bool ok4 = true;
                bool ok6 = true;
                // Blocks for the next request and ends when Stop has completed the queue and it is
                // empty.
                foreach (PacketInformation packet in sendQueue.GetConsumingEnumerable())
                {
                    // Ids run from 1 to 65535. When the counter reaches 0xFFFF it is reset, so the
                    // next pre-increment yields 1 and 0 is never issued. Example: a counter of
                    // 65534 gives id 65535 and resets to 0, and the next packet gets id 1.
                    ushort id = ++packetSequence;
                    if (packetSequence == 0xFFFF)
                    {
                        packetSequence = 0;
                    }
                    // The packet is registered before it is sent so that a reply arriving
                    // immediately can be matched. TryAdd fails only if the same id is still
                    // pending from 65535 sends earlier, and the exception leaves SendLoop because
                    // only OperationCanceledException is caught.
                    if (!pendingPackets.TryAdd(id, packet))
                    {
                        throw new Exception("SendThread TryAdd class mismatch");
                    }
                    // ok4 records the hop option step and ok6 records the send; the send is
                    // skipped when the option step fails.
                    if (packet.TargetAddress.AddressFamily == AddressFamily.InterNetwork)
                    {
                        if (ok4 = SetTTL(packet.Hop, ref errno))
                        {
                            ok6 = SendIcmpPacket(packet, id, ref errno);
                        }
                    }
                    else
                    {
                        if (ok4 = SetTTL6(packet.Hop, ref errno))
                        {
                            ok6 = SendIcmpPacket6(packet, id, ref errno);
                        }
                    }
                    // A successful send wakes TimeoutLoop so it recomputes its next deadline, now
                    // including this packet.
                    if (ok6 && ok4)
                    {
                        timeoutSignal.Set();
                    }
                    else
                    {
                        PacketInformation pi;
                        // On failure the packet is withdrawn and reported at once as timed out,
                        // with a reason naming the failed step, the family and errno. TryRemove
                        // keeps this from racing a reply or timeout report.
                        if (pendingPackets.TryRemove(id, out pi))
                        {
                            string reason = string.Format("Error sending packet - {0} family = {1} errno = {2}", ok4 == false ? "TTL" : "sendImpl", packet.TargetAddress.AddressFamily == AddressFamily.InterNetwork ? "InterNetwork" : "InterNetworkV6", errno);
                            packet.SetDidTimeout(reason);
                            if (packetResponse != null)
                            {
                                packetResponse(this, packet);
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        private bool SendIcmpPacket(PacketInformation packet, ushort packetId, ref int err)
        {
            try
            {
                // The payload is the cargo, padded or cut to PacketSize minus 28 bytes by
                // DiskResolver.ReplaceRegistry.
                var request = new DialogEventArgs.ActivatorInvoker
                {
                    addressHandle = DialogEventArgs.BuilderHelper.idHeader,
                    bkw = (byte)0,
                    bkx = icmpIdentifier,
                    idHeader = packetId,
                    bky = DiskResolver.ReplaceRegistry((packet.PacketSize - 28), packet.Cargo)
                };
                byte[] data = request.ReplaceRegistry();
                var targetAddress = new ImageType(packet.TargetAddress);
                // Type of service and the don't-fragment flag are set per packet on the shared
                // socket; this works because only SendLoop calls this method. Disallowed
                // fragmentation maps to 1.
                int tos = packet.ToS;
                FileDesigner.ReplaceRegistry(icmpSocket, SocketOptionLevel.IP, SocketOptionName.TypeOfService, ref tos, sizeof(int));
                int fragment = (!packet.AllowFragmentation) ? 1 : 0;
                FileDesigner.ReplaceRegistry(icmpSocket, SocketOptionLevel.IP, SocketOptionName.DontFragment, ref fragment, sizeof(int));
                // The sent time is recorded just before the native send, so the reply time
                // measured later excludes building the packet.
                packet.SetSentNow();
                int val = FileDesigner.ReplaceRegistry(icmpSocket, data, data.Length, 0, ref targetAddress, ImageType.addressHandle);
                // A -1 from the native call is the failure signal; errno is then read with
                // Marshal.GetLastWin32Error for SendLoop's report.
                if (val == -1) { err = Marshal.GetLastWin32Error(); return false; }
                return true;
            }
            catch (Exception e)
            {
                // Managed exceptions are reported with the packet's CollectorId and return false
                // with err set to -1, which SendLoop shows as the errno.
                contextException(e, packet.CollectorId);
                err = -1;
                return false;
            }
        }

        private bool SendIcmpPacket6(PacketInformation packet, ushort packetId, ref int err)
        {
            try
            {
                // Same flow as SendIcmpPacket, but 48 bytes are subtracted for the payload and no
                // type-of-service or fragmentation options are set.
                var request = new DialogEventArgs.SymbolStack
                {
                    addressHandle = DialogEventArgs.ActionSettings.captionInstance,
                    bkt = (byte)0,
                    idHeader = icmpIdentifier,
                    optionsInitialized = packetId,
                    bkv = DiskResolver.ReplaceRegistry((packet.PacketSize - 48), packet.Cargo)
                };
                byte[] data = request.ReplaceRegistry();
                var targetAddress = new SolutionTree(packet.TargetAddress);
                packet.SetSentNow();
                int val = FileDesigner.ReplaceRegistry(icmp6Socket, data, data.Length, 0, ref targetAddress, SolutionTree.addressHandle);
                if (val == -1) { err = Marshal.GetLastWin32Error(); return false; }
                return true;
            }
            catch (Exception e)
            {
                contextException(e, packet.CollectorId);
                err = -1;
                return false;
            }
        }

        private bool SetTTL(ushort hop, ref int err)
        {
            // The hop value is widened to a 4-byte int and passed by reference as the option
            // value.
            int ttl = hop;
            const SocketOptionLevel level = SocketOptionLevel.IP;
            const SocketOptionName name = SocketOptionName.ReuseAddress;
            int result = FileDesigner.ReplaceRegistry(icmpSocket, level, name, ref ttl, sizeof(int));
            // Returns false and captures errno only when the native call returns -1; SendLoop then
            // skips the send and reports the failure.
            if (result == -1) { err = Marshal.GetLastWin32Error(); return false; }
            return true;
        }

        private bool SetTTL6(ushort hop, ref int err)
        {
            // IPv6 counterpart of SetTTL, applied to icmp6Socket at the IPv6 option level.
            int ttl = hop;
            const SocketOptionLevel level = SocketOptionLevel.IPv6;
            const SocketOptionName name = SocketOptionName.ReuseAddress;
            int result = FileDesigner.ReplaceRegistry(icmp6Socket, level, name, ref ttl, sizeof(int));
            if (result == -1) { err = Marshal.GetLastWin32Error(); return false; }
            return true;
        }

        private void ReceiveIcmpLoop()
        {
            ViewEditor.fbj(string.Format("ReceiveIcmp ThreadId {0} Started", ContextTree.ReplaceRegistry(80149)));
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // A fresh endpoint each pass receives the sender address filled in by the
                    // native receive.
                    var ep = new ImageType(IPAddress.Any);
                    // The buffer is handed to receiveQueue as is, so a new one is requested each
                    // pass rather than reusing one across receives.
                    byte[] buffer = MenuInfo.ReplaceRegistry(1024);
                    int val = FileDesigner.ReplaceRegistry(icmpSocket, buffer, buffer.Length, 0, ref ep, ref ImageType.addressHandle);
                    // Arrival time is read right after the receive returns, so time spent waiting
                    // in receiveQueue does not add to the measured reply time.
                    long ticksUtcNow = DomainEditor.ReplaceRegistry();
                    // A receive that returns after Stop is dropped and the loop exits.
                    if (cancellationToken.IsCancellationRequested) { break; }
                    // Negative results are skipped; the whole 1024-byte buffer is queued, not just
                    // the bytes received.
                    if (val >= 0)
                    {
                        receiveQueue.TryAdd(new ReceivedDatagram(ticksUtcNow, ep.bpb, buffer));
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception e)
                {
                    // Errors are reported with ContextCollection.addressHandle as the collector id
                    // because no single packet is known here, and the loop keeps receiving.
                    contextException(e, ContextCollection.addressHandle);
                }
            }
        }

        private void ReceiveIcmp6Loop()
        {
            // IPv6 counterpart of ReceiveIcmpLoop, using icmp6Socket and the sender's 16-byte
            // address.
            ViewEditor.fbj(string.Format("ReceiveIcmp6 ThreadId {0} Started", ContextTree.ReplaceRegistry(80149)));
            while (!cancellationToken.IsCancellationRequested)
            {
                try
                {
                    var ep16 = new SolutionTree(IPAddress.IPv6Any);
                    byte[] buffer = MenuInfo.ReplaceRegistry(1024);
                    int val = FileDesigner.ReplaceRegistry(icmp6Socket, buffer, buffer.Length, 0, ref ep16, ref SolutionTree.addressHandle);
                    long ticksUtcNow = DomainEditor.ReplaceRegistry();
                    if (cancellationToken.IsCancellationRequested) { break; }
                    if (val >= 0)
                    {
                        receiveQueue.TryAdd(new ReceivedDatagram(ticksUtcNow, ep16.bpf, buffer));
                    }
                }
                catch (Exception e)
                {
                    contextException(e, ContextCollection.addressHandle);
                }
            }
        }

        private void ProcessReceivedLoop()
        {
            ViewEditor.fbj(string.Format("ReceiveThread ThreadId {0} Started", ContextTree.ReplaceRegistry(80149)));
            short icmpOffset = 0;
            ushort datagramIdent = 0;
            ushort packetId = 0;
            try
            {
                // Runs until Stop completes the queue and it has been drained.
                foreach (ReceivedDatagram datagram in receiveQueue.GetConsumingEnumerable())
                {
                    try
                    {
                        // The family comes from the raw address length: 4 bytes give IPv4 and 16
                        // bytes give IPv6.
                        var addr = new IPAddress(datagram.Address);
                        if (addr.AddressFamily == AddressFamily.InterNetwork)
                        {
                            // For IPv4 the message type is read at byte 20 of the buffer. Only
                            // type 0 and the messageLength value are accepted, and
                            // FileDesigner.ReplaceRegistry maps the type to the offset where the
                            // ICMP fields start.
                            var type = (DialogEventArgs.BuilderHelper)datagram.Buffer[20];

                            if (type != 0 && type != DialogEventArgs.BuilderHelper.messageLength)
                            {
                                continue;
                            }
                            icmpOffset = FileDesigner.ReplaceRegistry(type);
                        }
                        else if (addr.AddressFamily == AddressFamily.InterNetworkV6)
                        {
                            // For IPv6 the type is read at byte 0; only the two accepted types
                            // continue, each with its offset from the same mapping.
                            var type = (DialogEventArgs.ActionSettings)datagram.Buffer[0];
                            if (type != DialogEventArgs.ActionSettings.managerInstance && type != DialogEventArgs.ActionSettings.optionsInitialized) { continue; }
                            icmpOffset = FileDesigner.ReplaceRegistry(type);
                        }
                        // Identifier and sequence id are read as two-byte values at 4 and 6 bytes
                        // past the offset, using BitConverter, which follows the host's byte
                        // order.
                        datagramIdent = BitConverter.ToUInt16(datagram.Buffer, icmpOffset + 4);
                        packetId = BitConverter.ToUInt16(datagram.Buffer, icmpOffset + 6);

                        // ack only if Ident matches
                        if (datagramIdent != icmpIdentifier) { continue; }

                        PacketInformation request;
                        // TryRemove ties the reply to its request and stops a later duplicate
                        // reply, or the timeout path, from reporting it again; replies for unknown
                        // ids are ignored.
                        if (pendingPackets.TryRemove(packetId, out request))
                        {
                            // The timestamp is the arrival time captured by the receive loop.
                            request.SetDidReplyAtTimestamp(datagram.Timestamp);
                            request.SetReplyAddress(addr);
                            if (packetResponse != null)
                            {
                                packetResponse(this, request);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A malformed datagram is reported and processing continues with the next
                        // one.
                        contextException(e, ContextCollection.addressHandle);
                    }
                }
            }
            catch (OperationCanceledException) { }
        }

        /// <summary>
        /// Opens a new IPv4 ICMP datagram socket only when the current handle is unusable. Returns
        /// true only when that new socket is usable, and false both when opening fails and when the
        /// old handle was already usable.
        /// </summary>
        private bool OpenIcmpSocket(ref IntPtr socket)
        {
            if (!IsSocketUsable(socket))
            {
                socket = FileDesigner.ReplaceRegistry(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp);
                if (IsSocketUsable(socket)) { return true; }
            }
            return false;
        }

        private bool OpenIcmp6Socket(ref IntPtr socket)
        {
            if (!IsSocketUsable(socket))
            {
                // Same as OpenIcmpSocket, but for IPv6, with address family value 30 and the
                // ICMPv6 protocol.
                socket = FileDesigner.ReplaceRegistry((AddressFamily)30, SocketType.Dgram, ProtocolType.IcmpV6);
                if (IsSocketUsable(socket)) { return true; }
            }
            return false;
        }

        private bool IsSocketUsable(IntPtr socket)
        {
            // A zero handle is unusable without any system call.
            if (!socket.Equals(IntPtr.Zero))
            {
                // Only a fcntl result of exactly 0 counts as usable. Any other result passes the
                // handle to FileDesigner.JoinNode and reports false, so callers then open a
                // replacement.
                int status = Fcntl(socket, FcntlCommand.GetDescriptorFlags);
                if (status == 0) { return true; }
                FileDesigner.JoinNode(socket);
            }
            return false;
        }

        private void ReceiveIcmpThread()
        {
            // ThreadPrioritySetter is invoked without a null check, so it must be assigned before
            // these threads start.
            ThreadPrioritySetter();
            ReceiveIcmpLoop();
        }

        private void ReceiveIcmp6Thread()
        {
            ThreadPrioritySetter();
            ReceiveIcmp6Loop();
        }

        private void SendThread()
        {
            ThreadPrioritySetter();
            SendLoop();
        }

        /// <summary>
        /// ReceivedDatagram is the data stored in the receive queue for subsequent use.
        /// </summary>
        private sealed class ReceivedDatagram
        {
            /// <summary>
            /// Immutable record of one receive: the arrival timestamp, the sender's address bytes
            /// and the full receive buffer.
            /// </summary>
            public ReceivedDatagram(long timestamp, byte[] address, byte[] buffer)
            {
                Timestamp = timestamp;
                Buffer = buffer;
                Address = address;
            }

            public long Timestamp { get; private set; }
            public byte[] Buffer { get; private set; }
            public byte[] Address { get; private set; }
        }
    }
}
