/*
 * Sends single packets through a PartitionLoader and turns each reply into an awaitable result.
 * SendAsync stores a TaskCompletionSource under its packet in pendingPackets before sending. When
 * the generator reports a response, the matching entry is removed and completed. SendAsync then
 * builds an Addin from the packet's latency and reply address. Dispose stops the generator and
 * cancels every wait still pending.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Foundation;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    /// <summary>
    /// Sends single probe packets and waits for their responses.
    /// </summary>
    public sealed class PaneContext : ImageStack, IDisposable
    {
        PartitionLoader generator;

        /// <summary>
        /// Keyed by the PacketInformation object, so a response completes a wait only if it reports
        /// a packet equal to the one sent.
        /// </summary>
        ConcurrentDictionary<PacketInformation, TaskCompletionSource<object>> pendingPackets;

        public PaneContext ()
        {
            pendingPackets = new ConcurrentDictionary<PacketInformation, TaskCompletionSource<object>> ();
            generator = new PartitionLoader ();
            // Sets NSThread.Priority to 1, the top of its 0 to 1 range, whenever the generator
            // invokes this setter.
            generator.ThreadPrioritySetter = () => NSThread.Priority = 1d;
            generator.OnPacketResponse += generator_OnPacketResponse;
            generator.Start ();
        }

        void generator_OnPacketResponse (object sender, PacketInformation packet)
        {
            TaskCompletionSource<object> completion;
            // TryRemove lets each completion be resolved at most once. Responses with no pending
            // entry are dropped.
            if (pendingPackets.TryRemove (packet, out completion)) {
                completion.TrySetResult (null);
            }
        }

        public void Dispose ()
        {
            generator.OnPacketResponse -= generator_OnPacketResponse;
            generator.Stop ();
            foreach (var pending in pendingPackets) {
                pending.Value.TrySetCanceled ();
            }
        }

        /// <summary>
        /// Sends one packet to the target and returns the result once it was answered.
        /// </summary>
        public async Task<Addin> SendAsync (IPAddress target, IPAddress source, byte ttl, byte typeOfService, int timeoutMs, byte[] payload, CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<object> ();
            var packet = new PacketInformation (null, 0L, target, null, ttl, payload.Length, TimeSpan.FromMilliseconds (timeoutMs), TimeSpan.Zero, 0, payload, false);
            packet.SourceInterfaceAddress = source;
            // Registered before sending, so a fast reply always finds its entry.
            pendingPackets.TryAdd (packet, completion);
            generator.SendPackets (new [] { packet });

            // A wait cancelled by Dispose throws TaskCanceledException here.
            await completion.Task;

            // Latency is in milliseconds, since one millisecond is 10000 ticks: a latency of 1.5
            // becomes 15000 ticks. A negative latency gives an Addin with only the target address.
            if (packet.Latency >= 0f) {
                return new Addin (packet.TargetAddress, packet.ReplyAddress, TimeSpan.FromTicks ((long)(packet.Latency * 10000f)), string.Empty);
            }
            return new Addin (packet.TargetAddress, string.Empty);
        }
    }
}
