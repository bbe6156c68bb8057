using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Seldevel;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	/// <summary>
	/// A stub for <see cref="ClientTable"/>.
	/// </summary>
	public sealed class SymbolInfo : ActivatorOptions, IDisposable 
	{
		/// <summary>
		/// The connected PacketGenerator.
		/// </summary>
		private ClientTable packetGenerator;

		/// <summary>
		/// The map with packets that are currently being pinged.
		/// </summary>
		private ConcurrentDictionary<PacketInformation, TaskCompletionSource<object>> pendingPackets;

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolInfo"/> class.
		/// </summary>
		public SymbolInfo()
		{
			pendingPackets = new ConcurrentDictionary<PacketInformation, TaskCompletionSource<object>> ();

			packetGenerator = new ClientTable ();
			// The generator calls this on its own thread to raise that thread's priority.
			packetGenerator.ThreadPrioritySetter = SetThreadPriority;
			packetGenerator.add_OnPacketResponse (OnPacketResponse);
			packetGenerator.Start ();
		}

		/// <summary>
		/// Handles the indication of an incoming packet.
		/// </summary>
		/// <param name="sender">caller of this method.</param>
		/// <param name="packet">the ping, with response.</param>
		private void OnPacketResponse(object sender, PacketInformation packet)
		{
			TaskCompletionSource<object> task;
			// TryRemove makes sure each request completes only once, even if a duplicate reply
			// arrives.
			if (pendingPackets.TryRemove (packet, out task))
				task.TrySetResult (null);
		}

		/// <summary>
		/// Releases all resource used by the <see cref="IxdaRex.SymbolInfo"/> object.
		/// Call <see cref="Dispose"/> when you are finished using the <see cref="IxdaRex.SymbolInfo"/>. The
		/// <see cref="Dispose"/> method leaves the <see cref="IxdaRex.SymbolInfo"/> in an unusable state. After
		/// calling <see cref="Dispose"/>, you must release all references to the
		/// <see cref="IxdaRex.SymbolInfo"/> so the garbage collector can reclaim the memory that the
		/// <see cref="IxdaRex.SymbolInfo"/> was occupying.
		/// </summary>
		public void Dispose()
		{
			// Unsubscribes before stopping so late replies don't touch the pending map.
			packetGenerator.remove_OnPacketResponse (OnPacketResponse);
			packetGenerator.Stop ();

			// Pending awaits end with a cancellation instead of waiting forever.
			foreach (var kvp in pendingPackets)
				kvp.Value.TrySetCanceled ();
		}

		/// <summary>
		/// Sends a ping to the specified target host.
		/// </summary>
		/// <param name="targetAddress">Target address.</param>
		/// <param name="fromInterfaceAddress">From interface address.</param>
		/// <param name="ttl">Ttl.</param>
		/// <param name="tos">Tos.</param>
		/// <param name="requestTimeout">Request timeout.</param>
		/// <param name="buffer">Buffer.</param>
		/// <param name="token">Token.</param>
		public async Task<ProcessCollection> OrderAssistant(IPAddress targetAddress, IPAddress fromInterfaceAddress, byte ttl, byte tos, int requestTimeout, byte[] buffer, CancellationToken token)
		{
			var reply = new TaskCompletionSource<object> ();
			var ping = new PacketInformation (null, 0, targetAddress, null, ttl, (int) ReferenceStream.OrderAssistant(buffer), TimeSpan.FromMilliseconds (requestTimeout), TimeSpan.Zero, 0, buffer, false) {
				SourceInterfaceAddress = fromInterfaceAddress
			};
			// The packet object itself is the key, so the reply has to come back as the same
			// instance.
			var x = pendingPackets.TryAdd (ping, reply);
			packetGenerator.SendPackets (new [] { ping });

			// The token is never checked here; the wait ends only when a reply, timeout or Dispose
			// completes the task.
			await reply.Task;

			// A negative latency means no reply arrived; latency is in milliseconds, so 2.5 ms
			// gives 25000 ticks.
			if (0 <= ping.Latency)
			{
				return new ProcessCollection (ping.TargetAddress, ping.ReplyAddress, TimeSpan.FromTicks((long) (ping.Latency * TimeSpan.TicksPerMillisecond)), string.Empty);
			}else return new ProcessCollection (ping.TargetAddress, string.Empty);
		}

		/// <summary>
		/// Sets the thread priority.
		/// </summary>
		private static void SetThreadPriority()
		{
			// use the highest priority
			Foundation.NSThread.Priority = 1.0;
		}
	}
}
