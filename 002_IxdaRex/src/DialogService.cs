/*
 * Sends ICMP probes over IPv4 and IPv6 through CoreFoundation sockets and matches each reply to
 * its request by a 16-bit sequence number. Start pins the instance with a GCHandle used as the
 * socket context, starts a thread hosting a CFRunLoop, creates one socket per family on that loop,
 * then starts a send thread and a timeout thread. SendPackets queues requests; SendLoop numbers
 * them, records them in pending and sends them. A request leaves pending once, by reply, timeout
 * or send failure, and each case is reported through OnPacketResponse, which can fire on any of
 * those three threads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.PacketGenerator;
using CoreFoundation;
using Foundation;
using ObjCRuntime;

namespace IxdaRex
{
	public sealed class DialogService : IPacketGenerator
	{
		public static string managerMap;

		public DialogService()
		{}

		#region Lifecycle

		/// <summary>
		/// Start this generator
		/// </summary>
		public void Start()
		{
			// A second Start without a Stop in between throws instead of creating a second set of
			// sockets and threads.
			if (this.started)
				throw new Exception ("already started");
			this.started = true;

			// The handle keeps this instance reachable and gives a stable pointer for the native
			// context's Info; OnSocketCallback turns it back into the object.
			this.selfHandle = GCHandle.Alloc (this);

			var ctx = new CFStreamClientContext ();
			AssemblySet.IncreaseConfig (ref ctx);
			ctx.Info = GCHandle.ToIntPtr (this.selfHandle);
			// The context is copied to unmanaged memory because each CFSocketCreate call receives
			// contextPtr, which must stay valid while the sockets exist.
			this.contextPtr = Marshal.AllocHGlobal (
				Marshal.SizeOf (typeof(CFStreamClientContext))
			);
			Marshal.StructureToPtr (ctx, this.contextPtr, false);

			this.thCancel = new CancellationTokenSource ();

			// populate constant (for the life of this instance) values
			this.sequencePrefix = (ushort) NSProcessInfo.ProcessInfo.ProcessIdentifier;

			// create the thread to host the async run loop of the sockets
			var schedThreadWait = new TaskCompletionSource<object> ();
			// This thread publishes its CFRunLoop and then keeps running it; Run returns when the
			// loop has nothing to do, so it is re-entered until cancellation is requested.
			Task.Factory.StartNew (
				new Action(() => {
					Thread.CurrentThread.Name = string.Format("{0} network IO", "IxdaRex");
					// prepare sockets
					this.runLoop = CFRunLoop.Current;
					schedThreadWait.SetResult (null);
					// run
					while (!this.thCancel.IsCancellationRequested) {
						this.runLoop.Run ();
					}
				}),
				TaskCreationOptions.LongRunning
			);
			// Start blocks here until runLoop is set, because CreateSocket adds its sources to
			// this.runLoop.
			schedThreadWait.Task.GetAwaiter ().GetResult ();

			// prepare the sockets on the runloop
			this.socketV4 = this.CreateSocket (AddressFamily.InterNetwork, ProtocolType.Icmp);
			// The native descriptor is what setsockopt and sendto use; the CFSocket reference is
			// kept for the run-loop registration.
			this.socketV4Handle = CopyResource (this.socketV4);
			this.socketV6 = this.CreateSocket (AddressFamily.InterNetworkV6, ProtocolType.IcmpV6);
			this.socketV6Handle = CopyResource (this.socketV6);

			// create the outbound and exception threads
			Task.Factory.StartNew (
				new Action(() => {
					// ThreadPrioritySetter must be assigned before Start, because it is invoked
					// unconditionally on the send thread before the loop begins.
					this.ThreadPrioritySetter ();
					this.SendLoop (this.thCancel.Token);
				}),
				TaskCreationOptions.LongRunning
			);
			Task.Factory.StartNew (
				new Action(() => this.TimeoutLoop (this.thCancel.Token)),
				TaskCreationOptions.LongRunning
			);
		}

		/// <summary>
		/// Stop this generator
		/// </summary>
		public void Stop()
		{
			if (!this.started)
				return;
			this.started = false;

			// Cancelling ends SendLoop's consuming enumeration and TimeoutLoop's while condition;
			// the Set wakes the timeout thread if it is blocked in WaitOne so it can see the
			// cancellation.
			this.thCancel.Cancel ();
			this.outEvent.Set ();
		}
		#endregion

		#region Native Layer

		private IntPtr CreateSocket(AddressFamily family, ProtocolType protocol, SocketType type = SocketType.Raw)
		{
			const CFSocketCallBackType callbacks = CFSocketCallBackType.DataCallBack;
			IntPtr addr = IntPtr.Zero;
			int nativeFamily = NativeFamily (family);
			int nativeSockType = NativeSocketType (type);
			var nativeProtocol = (int) protocol;
			var nativeCallbacks = (nuint) (long) callbacks;

			// The delegate is kept in a static field so the collector does not free it while
			// native code holds its function pointer; both sockets share it.
			if (DialogService.socketCallback == null)
				DialogService.socketCallback = OnSocketCallback;

			IntPtr socketPtr = CFSocketCreate (addr, nativeFamily, nativeSockType, nativeProtocol, nativeCallbacks, socketCallback, this.contextPtr);
			if (FunctionSet.IncreaseConfig (socketPtr, IntPtr.Zero) && type == SocketType.Raw) // raw not permitted; using dgram-icmp
				return CreateSocket (family, protocol, SocketType.Dgram);

			var runLoopSource = new CFRunLoopSource (CFSocketCreateRunLoopSource (IntPtr.Zero, socketPtr, 0));
			this.runLoop.AddSource (runLoopSource, CFRunLoop.ModeDefault);

			return socketPtr;
		}

		private static StreamProvider socketCallback;

		[MonoPInvokeCallback (typeof(StreamProvider))]
		private static void OnSocketCallback(IntPtr s, nuint type, IntPtr address, IntPtr data, IntPtr info)
		{
			// The timestamp is taken before any parsing, so the reply time does not include
			// managed processing.
			long now = PluginProvider.IncreaseConfig ();

			var self = (DialogService)GCHandle.FromIntPtr (info).Target;
			// Only the data callback was requested in CreateSocket, so other callback types are
			// ignored.
			var cftype = (CFSocketCallBackType) (long) ConditionSite.IncreaseConfig (type);

			if (cftype == CFSocketCallBackType.DataCallBack) {
				IPEndPoint sourceEndpoint = ParseEndpoint (address);
				byte[] packetData = CopyData (data);
				self.ProcessResponse (sourceEndpoint, packetData, now);
				return;
			}
		}

		/// <summary>
		/// IPv4 data is read with the ICMP type at byte 20, after a 20-byte IP header, while IPv6
		/// data starts with the ICMPv6 type. DataOffset gives where the echoed header begins, and
		/// the prefix and sequence are read 4 and 6 bytes past it. For example, an IPv6
		/// managerPosition reply has offset 0, so the prefix is read from bytes 4–5 and the
		/// sequence from bytes 6–7.
		/// </summary>
		private void ProcessResponse(IPEndPoint endpoint, byte[] packetData, long now)
		{
			try {
				IPAddress source = endpoint.Address;
				short dataOffset;

				if (source.AddressFamily == AddressFamily.InterNetwork) {
					var type = (PathEventArgs.AddinSite)packetData [20];
					if (type != 0 && type != PathEventArgs.AddinSite.sessionCache)
						return; // not ours, or not a known response from us
					dataOffset = this.DataOffset (type);
				} else if (source.AddressFamily == AddressFamily.InterNetworkV6) {
					var type = (PathEventArgs.NodeSerializer)packetData [0];
					if (type != PathEventArgs.NodeSerializer.managerPosition && type != PathEventArgs.NodeSerializer.timerPosition)
						return; // not ours, or not a known response from us
					dataOffset = this.DataOffset (type);
				} else
					return;

				// check the sequence prefix (protect multiple client instances)
				ushort seqPrefix = BitConverter.ToUInt16 (packetData, dataOffset + 4);
				ushort seq = BitConverter.ToUInt16 (packetData, dataOffset + 6);
				if (seqPrefix != this.sequencePrefix)
					return; // not ours

				PacketInformation info;
				// TryRemove lets only one path report a sequence: whichever of the reply, the
				// timeout sweep or a send failure removes it first.
				if (this.pending.TryRemove (seq, out info)) { // was in our pending collection
					info.SetDidReplyAtTimestamp (now);
					info.SetReplyAddress (source);
					if (this.OnPacketResponse != null)
						this.OnPacketResponse (this, info);
				}
			} catch (Exception e) {
				// Exceptions, such as an index out of range from a truncated packet, go to
				// ContextException instead of escaping into the native callback.
				this.ContextException (e, MethodEditor.managerMap);
			}
		}
		#endregion

		#region Message Delegate

		/// <summary>
		/// Raised for replies, for timeouts and for send failures, each from a different thread.
		/// </summary>
		public event EventHandler<PacketInformation> OnPacketResponse;

		public decimal PacketsSent { get; set; }
		#endregion

		#region Sending
		/// <summary>
		/// Unbounded queue: SendPackets produces into it and SendLoop is its only consumer.
		/// </summary>
		private readonly BlockingCollection<PacketInformation> sendQueue = new BlockingCollection<PacketInformation>();

		public Action ThreadPrioritySetter { get; set; }

		/// <summary>
		/// True when more than 10 requests are still waiting to be sent; SendPackets does not check
		/// it.
		/// </summary>
		public bool IsOverScheduled { get { return this.sendQueue.Count > 10; } }

		public void SendPackets(params PacketInformation[] packetRequests)
		{
			foreach (PacketInformation req in packetRequests)
				this.sendQueue.Add (req);
		}

		private void SendLoop(CancellationToken cancellationToken)
		{
			Thread.CurrentThread.Name = string.Format("{0} Outbound thread", "IxdaRex");
			try {
				int hatError = 0;
				bool hatFailed = true, symSuccess = true;

				// for every packet sent in the collection...
				foreach (PacketInformation packetInfo in this.sendQueue.GetConsumingEnumerable (cancellationToken)) {

					// get a sequence number for this packet
					ushort seq = ++this.sequence;
					// Sequences run from 1 to 65535. When the counter reaches 65535 it is reset to
					// 0, so after 65534 → 65535 the next sequence is 1.
					if (this.sequence == ushort.MaxValue) // circular seq space
						this.sequence = 0;

					// track pending requests
					this.pending.TryAdd (seq, packetInfo);

					// Reset so that a failure reports only this packet's error code; it is
					// overwritten only when a call fails.
					hatError = int.MaxValue;
					switch (packetInfo.TargetAddress.AddressFamily) {
					case AddressFamily.InterNetwork:
						// hatFailed receives SetHatV4's result, which is true on success, and the
						// send is attempted only then.
						if ((hatFailed = this.SetHatV4 (packetInfo.Hop, ref hatError))) {
							symSuccess = this.SendV4 (packetInfo, seq, ref hatError);
						}
						break;
					case AddressFamily.InterNetworkV6:
						if ((hatFailed = this.SetHatV6 (packetInfo.Hop, ref hatError))) {
							symSuccess = this.SendV6 (packetInfo, seq, ref hatError);
						}
						break;
					default:
						throw new Exception (string.Format("unknown address family {0}", packetInfo.TargetAddress.AddressFamily));
					}

					// A failed entry is removed from pending so the timeout sweep cannot report it
					// a second time. If symSuccess is still true, the set step failed; for
					// example, a failed SetHatV4 with code 1 yields "Couldn't set hat for Hop:
					// <strerror text>. (1).".
					if (!hatFailed || !symSuccess) {
						PacketInformation abandonedPacket;
						if (this.pending.TryRemove (seq, out abandonedPacket)) {
							string error = string.Format ("Couldn't {0} for {1}: {3}. ({2}).",
								symSuccess ? "set hat": "send packet",
								packetInfo.TargetAddress.AddressFamily == AddressFamily.InterNetwork ? "Hop" : "Target",
								hatError,
								DescribeError(hatError)
							);
							packetInfo.SetDidTimeout (error);

							if (this.OnPacketResponse != null)
								this.OnPacketResponse (this, packetInfo);
						}
						// symSuccess is assigned only when the set step succeeds, so without this
						// reset a stale false would mislabel a later set failure as a send
						// failure.
						hatFailed = symSuccess = true;
					} else {
						// Wakes the timeout thread, which may be waiting indefinitely, so it
						// recomputes the earliest deadline including this packet.
						outEvent.Set (); // an event is scheduled. wake up the timeout thread.
					}
				} // block for the next item to send
			} catch (OperationCanceledException) {
				return; // cancelled; so be it
			}
		}

		/// <summary>
		/// Passes the hop value as an int to setsockopt on the IPv4 descriptor with the options
		/// shown; on -1 the last error code is stored in errCode.
		/// </summary>
		private bool SetHatV4(ushort hat, ref int errCode)
		{
			int hatInt = hat;
			int result = ProjectHelper.setsockopt (this.socketV4Handle,
				SocketOptionLevel.IP,
				SocketOptionName.ReuseAddress,
				ref hatInt,
				sizeof (int)
			             );
			if (result == -1) {
				errCode = Marshal.GetLastWin32Error ();
				return false;
			}
			return true;
		}

		private bool SetHatV6(ushort hat, ref int errCode)
		{
			int hatInt = hat;
			int result = ProjectHelper.setsockopt (this.socketV6Handle,
				SocketOptionLevel.IPv6,
				SocketOptionName.ReuseAddress,
				ref hatInt,
				sizeof (int)
			             );
			if (result == -1) {
				errCode = Marshal.GetLastWin32Error ();
				return false;
			}
			return true;
		}

		private bool SendV4(PacketInformation info, ushort seq, ref int errCode)
		{
			// The payload is the packet size minus 28 bytes (20 for the IPv4 header, 8 for the
			// ICMP header); PacketSize 64 gives 36 bytes.
			byte[] sendBytes = new PathEventArgs.MethodTree {
				managerMap = PathEventArgs.AddinSite.categoryInstance,
				cth = 0,
				cti = this.sequencePrefix,
				categoryInstance = seq,
				ctj = TemplateStream.GetIdleData (info.PacketSize - 28, info.Cargo)
			}.IncreaseConfig ();

			var sockaddr = new FunctionContext (info.TargetAddress);

			// The sent time is recorded before sendto, so it precedes transmission.
			info.SetSentNow ();
			int sendResult = ProjectHelper.sendto (
				this.socketV4Handle,
				sendBytes,
				sendBytes.Length,
				0,
				ref sockaddr,
				FunctionContext.Size);
			if (sendResult == -1) {
				errCode = Marshal.GetLastWin32Error ();
				return false;
			}
			return true;
		}

		private bool SendV6(PacketInformation info, ushort seq, ref int errCode)
		{
			// The payload is the packet size minus 48 bytes (40 for the IPv6 header, 8 for the
			// ICMPv6 header); PacketSize 64 gives 16 bytes.
			byte[] sendBytes = new PathEventArgs.FormDictionary {
				managerMap = PathEventArgs.NodeSerializer.childTimer,
				cte = 0,
				categoryInstance = this.sequencePrefix,
				timerPosition = seq,
				ctg = TemplateStream.GetIdleData (info.PacketSize - 48, info.Cargo)
			}.IncreaseConfig ();

			var sockaddr = new StoreAttribute (info.TargetAddress);

			info.SetSentNow ();
			int sendResult = ProjectHelper.sendto (
				this.socketV6Handle,
				sendBytes,
				sendBytes.Length,
				0,
				ref sockaddr,
				StoreAttribute.Size);
			if (sendResult == -1) {
				errCode = Marshal.GetLastWin32Error ();
				return false;
			}
			return true;
		}
		#endregion

		#region Timeout

		/// <summary>
		/// Starts on first use; later calls do nothing while the service is started.
		/// </summary>
		public void EnsureStarted()
		{
			if (!this.started)
				this.Start ();
		}

		/// <summary>
		/// Each pass scans pending: entries with a timestamp of 0 are skipped, deadlines at or
		/// before now are collected, and the earliest future deadline is kept. Collected entries
		/// are then reported as timed out. If nothing is pending, the thread waits for outEvent. If
		/// the earliest deadline is under 500000 ticks (50 ms) away, it sleeps a fixed 50 ms.
		/// Otherwise it waits on outEvent for up to that long, so a new send can wake it early.
		/// </summary>
		private void TimeoutLoop(CancellationToken cancellationToken)
		{
			Thread.CurrentThread.Name = string.Format("{0} Exception thread", "IxdaRex");

			var timeoutWaiter = new ManualResetEventSlim ();
			while (!cancellationToken.IsCancellationRequested) {

				// create a sweep of expired packets from pending
				var expiredKeys = new List<ushort> ();
				long now = PluginProvider.IncreaseConfig ();
				long minTimeout = long.MaxValue; // min timeout time
				// ConcurrentDictionary enumeration tolerates concurrent adds and removes, so
				// entries changed during the scan may be missed until the next pass.
				foreach (KeyValuePair<ushort, PacketInformation> kvp in this.pending) {
					long candidateTimeoutSchedule = kvp.Value.TimeoutTimestamp;
					if (candidateTimeoutSchedule == 0) // hasn't been sent yet
						continue;
					if (candidateTimeoutSchedule <= now)
						expiredKeys.Add (kvp.Key);
					else {
						if (candidateTimeoutSchedule < minTimeout)
							minTimeout = candidateTimeoutSchedule;
					}
				}

				// publish this packet as timed out
				foreach (ushort key in expiredKeys) {
					PacketInformation expiredPacket;
					if (this.pending.TryRemove (key, out expiredPacket)) {
						expiredPacket.SetDidTimeout ();
						if (this.OnPacketResponse != null)
							this.OnPacketResponse (this, expiredPacket);
					}
				}

				if (minTimeout > now) { // if something active...
					// wait and process expiring items in the next loop
					if (minTimeout == long.MaxValue) {
						outEvent.WaitOne ();
					} else {
						long duration = minTimeout - now;
						if (duration < 500000)
							timeoutWaiter.Wait (TimeSpan.FromTicks (500000)); // wait out the rest of the resolution
						else {
							var wait = TimeSpan.FromTicks (duration);
							this.outEvent.WaitOne (wait); // do not adjust with 'wait - resolution'
						}
					}
				}
				// end of iteration. run it again.
			}
		}
		#endregion

		#region Handles

		public event TextFileScope ContextException;

		private ushort sequence, sequencePrefix;

		/// <summary>
		/// Keyed by sequence and shared by the send, run-loop and timeout threads; each entry is
		/// removed once, by whichever TryRemove succeeds first.
		/// </summary>
		private readonly ConcurrentDictionary<ushort, PacketInformation> pending = new ConcurrentDictionary<ushort, PacketInformation>();

		/// <summary>
		/// socketV4 and socketV6 are CFSocket references; the Handle fields are their native
		/// descriptors from CopyResource.
		/// </summary>
		private IntPtr socketV4, socketV4Handle, socketV6, socketV6Handle;

		private GCHandle selfHandle;
		/// <summary>
		/// Auto-reset: each Set releases one wait and then clears itself.
		/// </summary>
		private readonly AutoResetEvent outEvent = new AutoResetEvent(false);

		private IntPtr contextPtr;

		private CancellationTokenSource thCancel;

		private bool started;

		private CFRunLoop runLoop;
		#endregion

		#region Native Shortcuts

		/// <summary>
		/// Maps .NET address families to Darwin values; on Darwin, IPv6 is 30, and ParseEndpoint
		/// checks for the same values.
		/// </summary>
		private static int NativeFamily (AddressFamily family)
		{
			switch (family) {
			case AddressFamily.Unspecified:
				return 0;
			case AddressFamily.Unix:
				return 1;
			case AddressFamily.InterNetwork:
				return 2;
			case AddressFamily.AppleTalk:
				return 16;
			case AddressFamily.InterNetworkV6:
				return 30;
			default:
				throw new ArgumentException ();
			}
		}

		private static int NativeSocketType (SocketType type)
		{
			if (type == (SocketType)0)
				return 0;
			switch (type) {
			case SocketType.Unknown:
				return 0;
			case SocketType.Stream:
				return 1;
			case SocketType.Dgram:
				return 2;
			case SocketType.Raw:
				return 3;
			case SocketType.Rdm:
				return 4;
			case SocketType.Seqpacket:
				return 5;
			default:
				throw new ArgumentException ();
			}
		}

		/// <summary>
		/// Returns 20 for the first six listed types and 48 for every other type, including
		/// unlisted ones.
		/// </summary>
		private short DataOffset(PathEventArgs.AddinSite type)
		{
			switch (type) {
			case PathEventArgs.AddinSite.managerMap:
				return 20;
			case PathEventArgs.AddinSite.categoryInstance:
				return 20;
			case PathEventArgs.AddinSite.timerPosition:
				return 20;
			case PathEventArgs.AddinSite.captionHandle:
				return 20;
			case PathEventArgs.AddinSite.childTimer:
				return 20;
			case PathEventArgs.AddinSite.managerPosition:
				return 20;
			case PathEventArgs.AddinSite.nameAvailable:
				return 48;
			case PathEventArgs.AddinSite.generatorLength:
				return 48;
			case PathEventArgs.AddinSite.dataMap:
				return 48;
			case PathEventArgs.AddinSite.sessionCache:
				return 48;
			case PathEventArgs.AddinSite.propStoreHandle:
				return 48;
			default:
				return 48;
			}
		}

		/// <summary>
		/// Returns 0 for childTimer and managerPosition and 48 otherwise; ProcessResponse accepts
		/// only managerPosition (0) and timerPosition (48).
		/// </summary>
		private short DataOffset(PathEventArgs.NodeSerializer type)
		{
			switch (type) {
			case PathEventArgs.NodeSerializer.childTimer:
				return 0;
			case PathEventArgs.NodeSerializer.managerPosition:
				return 0;
			case PathEventArgs.NodeSerializer.managerMap:
				return 48;
			case PathEventArgs.NodeSerializer.categoryInstance:
				return 48;
			case PathEventArgs.NodeSerializer.timerPosition:
				return 48;
			case PathEventArgs.NodeSerializer.captionHandle:
				return 48;
			default:
				return 48;
			}
		}

		#region Statics

		private static string DescribeError(int error)
		{
			return Marshal.PtrToStringAuto (strerror (error));
		}

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		private extern static nint CFSocketSendData (IntPtr s, IntPtr address = default(IntPtr), IntPtr data = default(IntPtr), double timeout = 0);
		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		private extern static nint CFSocketSendData (IntPtr s, ref FunctionContext address, IntPtr data = default(IntPtr), double timeout = 0);

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		private extern static IntPtr CFSocketCreateRunLoopSource (IntPtr allocator, IntPtr s, nint order);

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		private extern static IntPtr CFSocketGetNative (IntPtr sock);

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		private extern static IntPtr CFSocketCreate (IntPtr allocator, int family, int type, int proto, nuint callBackTypes, StreamProvider function, IntPtr context);

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		private extern static nint CFDataGetLength (IntPtr theData);

		[DllImport ("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation")]
		private extern static IntPtr CFDataGetBytePtr (IntPtr theData);

		[DllImport ("/usr/lib/libSystem.dylib", SetLastError = true)]
		private extern static IntPtr strerror (int error);

		/// <summary>
		/// Copies the CFData contents into a new managed array of the reported length; zero length
		/// yields an empty array.
		/// </summary>
		private static byte[] CopyData (IntPtr pData)
		{
			var length = (int) CFDataGetLength (pData);
			byte[] managed = new byte[length];

			IntPtr unmanaged = CFDataGetBytePtr (pData);

			Marshal.Copy (unmanaged, managed, 0, managed.Length);

			return managed;
		}

		/// <summary>
		/// Reads a BSD sockaddr: byte 1 is the family, and bytes 2–3 are the big-endian port. The
		/// IPv4 address is at byte 4 (4 bytes), and the IPv6 address is at byte 8 (16 bytes), after
		/// the flow info. For example, bytes 2–3 of 0x01 0xBB give port 443. Any other family
		/// throws.
		/// </summary>
		private static IPEndPoint ParseEndpoint (IntPtr address)
		{
			var addressBytes = CopyData (address);

			// http://lwip.wikia.com/wiki/Raw/IP#Example_code
			if (addressBytes [1] == 30) { // IPv6
				const int sockoff = 2;
				int port = (addressBytes [sockoff + 0] << 8) + addressBytes [sockoff + 1];
				var data = new byte[16];
				const int addroff = 8;
				Buffer.BlockCopy (addressBytes, addroff, data, 0, 16);
				return new IPEndPoint (new IPAddress (data), port);
			} else if (addressBytes [1] == 2) { // IPv4
				const int sockoff = 2;
				int port = (addressBytes [sockoff + 0] << 8) + addressBytes [sockoff + 1];
				var data = new byte[4];
				const int addroff = 4;
				Buffer.BlockCopy (addressBytes, addroff, data, 0, 4);
				return new IPEndPoint (new IPAddress (data), port);
			}

			throw new ArgumentException ();
		}

		public static IntPtr CopyResource(IntPtr address)
		{
			return CFSocketGetNative (address);
		}
		#endregion
		#endregion
	}
}
