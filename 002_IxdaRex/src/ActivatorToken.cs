/*
 * Sends ICMP and ICMPv6 echo requests over raw sockets, or over datagram sockets when a raw socket
 * cannot be created, and reports each request at most once as replied, failed or timed out.
 * SendPackets validates requests and queues them. The send thread numbers each request with a
 * 16-bit sequence, records it in pendingPackets, applies the hop value and socket options, then
 * calls sendto. Receive threads queue raw buffers with timestamps, and the reply thread parses
 * them and matches each back to a pending entry by identifier and sequence. The timeout thread
 * sleeps until the nearest deadline and expires what is left; whichever thread removes an entry
 * first publishes it through OnPacketResponse.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Net.NetworkInformation;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	public sealed partial class ActivatorToken: IPacketGenerator
	{
		private enum IpOption
		{
			ttl = 9,
			dontFragment = 22,
			TypeOfService = 35,
		}

		private enum FcntlCommand
		{
			GetDescriptorFlags = 1,
		}

		// AF_INET6 as defined by the macOS socket API
		private const AddressFamily DarwinInterNetworkV6 = (AddressFamily)30;

		/// <summary>
		/// With command 1 (F_GETFD), fcntl returns the descriptor's flags, or -1 on error;
		/// IsSocketValid accepts only a result of exactly 0.
		/// </summary>
		[DllImport("libc", EntryPoint = "fcntl", SetLastError = true)]
		private static extern int Fcntl(IntPtr socket, FcntlCommand command);

		#region Consumable Properties

		public static string managerMap;

		private static AddressFamily defaultAddressFamily;
		private static SocketType defaultSocketType;

		private decimal packetsSent;
		public decimal PacketsSent
		{
			get { return packetsSent; }
			set { packetsSent = value; }
		}

		private Action threadPrioritySetter;
		public Action ThreadPrioritySetter
		{
			get { return threadPrioritySetter; }
			set { threadPrioritySetter = value; }
		}

		public event EventHandler<PacketInformation> OnPacketResponse;

		public event TextFileScope ContextException;

		private bool supportsIPv4;
		public bool SupportsIPv4
		{
			get { return supportsIPv4; }
			private set { supportsIPv4 = value; }
		}

		private bool supportsIPv6;
		public bool SupportsIPv6
		{
			get { return supportsIPv6; }
			private set { supportsIPv6 = value; }
		}

		/// <summary>
		/// Works as a back-pressure hint: it is true once more than 10 requests wait in the send
		/// queue, so 11 queued gives true and 10 gives false.
		/// </summary>
		public bool IsOverScheduled
		{
			get { return packetsToSend.Count > 10; }
		}
		#endregion

		/// <summary>
		/// SendLoop increments this before use and resets it to 0 at ushort.MaxValue, so issued IDs
		/// run from 1 to 65535 and then restart at 1. Each ID is both the echo sequence field and
		/// the pendingPackets key.
		/// </summary>
		private ushort sequenceNumber;
		/// <summary>
		/// Written into every echo request and compared against each reply, so ProcessRepliesLoop
		/// drops replies that carry any other identifier.
		/// </summary>
		private ushort identifier;
		private CancellationToken cancellationToken;
		private bool isStarted;
		private byte[] ipv4Buffer;
		private byte[] ipv6Buffer;
		private string boundAddress;

		/// <summary>
		/// Both queues are read with GetConsumingEnumerable, so Stop's CompleteAdding is what ends
		/// SendLoop and ProcessRepliesLoop once the queues drain.
		/// </summary>
		private BlockingCollection<PacketInformation> packetsToSend = new BlockingCollection<PacketInformation>();
		private BlockingCollection<ReceivedPacket> receivedPackets = new BlockingCollection<ReceivedPacket>();
		/// <summary>
		/// Shared by the send, reply and timeout threads. TryRemove decides which of them owns a
		/// packet, so each entry is published at most once.
		/// </summary>
		private ConcurrentDictionary<ushort, PacketInformation> pendingPackets = new ConcurrentDictionary<ushort, PacketInformation>();
		private readonly CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Wakes TimeoutLoop so it recomputes its next deadline; SendLoop sets it after each
		/// successful send, and Stop sets it on shutdown.
		/// </summary>
		private readonly AutoResetEvent timeoutSignal = new AutoResetEvent(false);
		private IntPtr ipv4Socket = IntPtr.Zero;
		private IntPtr ipv6Socket = IntPtr.Zero;

		// Startup & Shutdown

		public void EnsureStarted()
		{
			// Once isStarted is true, later calls return at once and do not start anything again.
			if (isStarted)
				return;

			Start();
		}

		public void Stop()
		{
			if (!isStarted) return;

			isStarted = false;

			// The order matters: completing the queues ends the two consuming loops, cancelling
			// stops the receive and timeout loops, and the Set releases TimeoutLoop if it is
			// blocked in an untimed WaitOne.
			receivedPackets.CompleteAdding();
			packetsToSend.CompleteAdding();

			cancellationTokenSource.Cancel();
			timeoutSignal.Set();

			ProjectHelper.IncreaseConfig(ipv4Socket);
			ProjectHelper.IncreaseConfig(ipv6Socket);
		}

		// IPv4

		private void PrepareSocketCreation()
		{
		}

		//We'll try RAW first and fall back on DGRAM if the RAW socket can't be created.
		private IntPtr CreateIPv4Socket(SocketType socketType = SocketType.Raw)
		{
			PrepareSocketCreation();

			var socket = ProjectHelper.IncreaseConfig(AddressFamily.InterNetwork, socketType, ProtocolType.Icmp);

			// Only the raw attempt falls back. A -1 descriptor leads to one retry as SOCK_DGRAM,
			// and that result is returned even if it is also -1.
			if (socketType == SocketType.Raw && socket.ToInt64() == -1)
			{
				return CreateIPv4Socket(SocketType.Dgram);
			}

			return socket;
		}

		// IPv6

		private IntPtr CreateIPv6Socket(SocketType socketType = SocketType.Raw)
		{
			PrepareSocketCreation();

			var socket = ProjectHelper.IncreaseConfig(DarwinInterNetworkV6, socketType, ProtocolType.IcmpV6);

			if (socketType == SocketType.Raw && socket.ToInt64() == -1)
			{
				return CreateIPv6Socket(SocketType.Dgram);
			}

			return socket;
		}

		// Socket validation

		private bool TryReplaceWithDgramIPv4Socket(ref IntPtr socket)
		{
			// Replaces the handle only when it fails validation. Returns false both when the
			// original handle was valid and when the datagram replacement is also invalid.
			if (!IsSocketValid(socket))
			{
				socket = ProjectHelper.IncreaseConfig(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Icmp);
				if (IsSocketValid(socket))
					return true;
			}
			return false;
		}

		private bool TryReplaceWithDgramIPv6Socket(ref IntPtr socket)
		{
			// Same rule as the IPv4 variant, using the Darwin IPv6 family and ICMPv6.
			if (!IsSocketValid(socket))
			{
				socket = ProjectHelper.IncreaseConfig(DarwinInterNetworkV6, SocketType.Dgram, ProtocolType.IcmpV6);
				if (IsSocketValid(socket))
					return true;
			}
			return false;
		}

		private bool IsSocketValid(IntPtr socket)
		{
			// A zero handle is rejected without any call. A nonzero handle whose fcntl result is
			// not 0 is passed to ProjectHelper.IncreaseConfig before the method returns false.
			if (socket != IntPtr.Zero)
			{
				if (Fcntl(socket, FcntlCommand.GetDescriptorFlags) == 0)
					return true;

				ProjectHelper.IncreaseConfig(socket);
				return false;
			}
			return false;
		}

		#region Worker Methods (Threads)

		private void RunIPv4ReceiveThread()
		{
			// ThreadPrioritySetter is invoked without a null check, so it must be assigned before
			// any worker thread starts.
			ThreadPrioritySetter();
			ReceiveIPv4Loop();
		}

		private void RunIPv6ReceiveThread()
		{
			ThreadPrioritySetter();
			ReceiveIPv6Loop();
		}

		private void RunSendThread()
		{
			ThreadPrioritySetter();
			SendLoop();
		}

		// Send

		public void SendPackets(params PacketInformation[] packetRequests)
		{
			// Each request is checked on its own. A failure goes to ContextException with that
			// request's CollectorId and the loop moves on, so valid requests in the same call are
			// still queued.
			foreach (var packetRequest in packetRequests)
			{
				try
				{
					switch (packetRequest.TargetAddress.AddressFamily)
					{
						case AddressFamily.InterNetwork:
							if (SupportsIPv4 == false)
							{
								if (boundAddress != null)
									throw new Exception("Tried to send a packet but Talleria is not bound to an address of that family: " + boundAddress + ".");
								else
									throw new Exception("Tried to send an IPv4 packet but Talleria is not bound to an IPv4 address.");
							}
							// 28 bytes covers the 20-byte IPv4 header plus the 8-byte ICMP header.
							// SendIPv4Packet uses PacketSize minus 28 as payload, so a PacketSize
							// of 64 gives 36 data bytes.
							if (packetRequest.PacketSize < 28)
								throw new ArgumentException("The value: " + 28 + " must be at least as large as an ICMP header.");
							break;
						case AddressFamily.InterNetworkV6:
							if (SupportsIPv6 == false)
							{
								if (boundAddress != null)
									throw new Exception("Tried to send a packet but Talleria is not bound to an address of that family: " + boundAddress + ".");
								else
									throw new Exception("Tried to send an IPv6 packet but Talleria is not bound to an IPv6 address.");
							}
							// 48 bytes covers the 40-byte IPv6 header plus the 8-byte ICMPv6
							// header. A PacketSize of 64 leaves 16 payload bytes in
							// SendIPv6Packet.
							if (packetRequest.PacketSize < 48)
								throw new ArgumentException("The value: " + 48 + " must be at least as large as an ICMPv6 header.");
							break;
						default:
							throw new ArgumentException(nameof(packetRequest.TargetAddress.AddressFamily) + " was set to: " + packetRequest.TargetAddress.AddressFamily + " instead of AddressFamily.InterNetwork or AddressFamily.InterNetworkV6.");
					}
					packetsToSend.Add(packetRequest);
				}
				catch (Exception ex)
				{
					ContextException(ex, packetRequest.CollectorId);
				}
			}
		}

		private void TimeoutLoop()
		{
			Thread.CurrentThread.Name = string.Format("Timeout Thread [{0}]", "clases.bmnd");

			var shortWaitEvent = new ManualResetEventSlim();

			//On each timeout occurrence we will check all packet request timeouts, remove any timed out packets
			//and finally see when the soonest packets timeout will be.
			while (!cancellationToken.IsCancellationRequested)
			{
				//Get a list
				var timedOutKeys = new List<ushort>();

				var currentTimestamp = PluginProvider.IncreaseConfig();
				var nearestTimeoutTimestamp = Int64.MaxValue;

				foreach (var packetRequest in pendingPackets)
				{
					var packetTimeout = packetRequest.Value.TimeoutTimestamp;
					// A timestamp of 0 marks a packet with no deadline: it is never expired here
					// and does not shorten the wait.
					if (packetTimeout == 0)
						continue;

					if (packetTimeout <= currentTimestamp)
					{
						timedOutKeys.Add(packetRequest.Key);
						continue;
					}

					if (packetTimeout < nearestTimeoutTimestamp)
						nearestTimeoutTimestamp = packetTimeout;
				}

				// TryRemove fails when a reply or a send failure claimed the entry between the
				// scan and this point, so the packet is not published a second time as a timeout.
				foreach (var timedOutKey in timedOutKeys)
				{
					if (pendingPackets.TryRemove(timedOutKey, out PacketInformation timedOutPacket))
					{
						timedOutPacket.SetDidTimeout();
						OnPacketResponse?.Invoke(this, timedOutPacket);
					}
				}

				if (nearestTimeoutTimestamp <= currentTimestamp) continue;

				//No timeouts, relax
				if (nearestTimeoutTimestamp == Int64.MaxValue)
				{
					// With no deadline pending, the thread blocks until SendLoop or Stop sets
					// timeoutSignal.
					timeoutSignal.WaitOne();
					continue;
				}

				//Calculate wait time
				long waitTime = nearestTimeoutTimestamp - currentTimestamp;

				//For wait times under 50 milliseconds we use our ManualResetEventSlim.
				if (waitTime < 500000)
				{
					// Timestamps are used as 100 ns ticks, so 500000 is 50 ms. shortWaitEvent is
					// local and never set, so the wait lasts the full 50 ms; for example, 20 ms
					// remaining still waits 50 ms.
					shortWaitEvent.Wait(TimeSpan.FromTicks(500000));
					continue;
				}

				//For larger wait times we use the AutoResetEvent
				var nextTimeout = TimeSpan.FromTicks(waitTime);
				// A signal from SendLoop cuts this wait short so a newly added, nearer deadline is
				// picked up. Otherwise the thread wakes at the nearest deadline; for example,
				// 3000000 ticks waits 300 ms.
				timeoutSignal.WaitOne(nextTimeout);
			}
		}

		/// <summary>
		/// Consumes the queued packet requests and sends each of them.
		/// </summary>
		private void SendLoop()
		{
			Thread.CurrentThread.Name = string.Format("Packet Send Thread [{0}]", "clases.bmnd");

			try
			{
				int socketErrorThatPreventedSend = 0;
				bool ttlSetSuccess = true, sendSuccess = true;

				foreach (var packetInformation in packetsToSend.GetConsumingEnumerable())
				{
					//Obtain unique identifier for the packet
					var uniqueID = ++sequenceNumber;
					// Trace: at 65534 the increment yields ID 65535, then the counter resets to 0,
					// so the next ID is 1 and ID 0 is never issued.
					if (sequenceNumber == ushort.MaxValue)
						sequenceNumber = 0;

					//Add packet to the pending packets
					if (!pendingPackets.TryAdd(uniqueID, packetInformation))
						throw new Exception("Pkt. ID was already pending. This should normally _never_ happen.");

					//Set TTL on socket, then send packet
					if (packetInformation.TargetAddress.AddressFamily == AddressFamily.InterNetwork)
					{
						//ipv4
						if (ttlSetSuccess = SetIPv4Ttl(packetInformation.Hop,
								ref socketErrorThatPreventedSend))
						{
							// The send runs only after the hop value has been applied, because
							// that option is set on the shared socket and affects the next sendto.
							sendSuccess = SendIPv4Packet(packetInformation, uniqueID,
								ref socketErrorThatPreventedSend);
						}

					}
					else {
						//ipv6
						if (ttlSetSuccess = SetIPv6HopLimit(packetInformation.Hop,
								ref socketErrorThatPreventedSend))
						{
							sendSuccess = SendIPv6Packet(packetInformation, uniqueID,
								ref socketErrorThatPreventedSend);
						}
					}

					//Make the timeout thread re-evaluate its countdown if both steps succeeded
					if (sendSuccess && ttlSetSuccess)
						timeoutSignal.Set();

					//Send failed, remove from pending packets and deal with the packet
					else if (pendingPackets.TryRemove(uniqueID, out PacketInformation sendFailPacket))
					{
						// The message names the TTL step when that step failed and the send
						// otherwise, together with the saved error number, or -1 when the send
						// threw.
						string errorMessage =
							string.Format("Attempted to {0} on {1} socket but failed. Err: {2} may be helpful for debuggers.",
								ttlSetSuccess ? "send data" : "set TTL",
								packetInformation.TargetAddress.AddressFamily == AddressFamily.InterNetwork ? "IPv4" : "IPv6",
								socketErrorThatPreventedSend
						);

						// The failed packet is marked as timed out with the message and published
						// the same way as a timeout, so subscribers see one response per request.
						sendFailPacket.SetDidTimeout(errorMessage);

						//Publish
						if (OnPacketResponse == null)
							continue;

						OnPacketResponse(this, sendFailPacket);
					}
				}
			}
			catch (OperationCanceledException) { /*Ignore cancellations when shutting down*/}
		}

		private void ReceiveIPv4Loop()
		{
			Thread.CurrentThread.Name = string.Format("IPv4 Receive Thread [{0}]", "clases.bmnd");

			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					var sourceAddress = new FunctionContext(IPAddress.Any);
					// Each receive gets a new 1024-byte buffer, so the queued ReceivedPacket keeps
					// its data without the next read overwriting it.
					byte[] buffer = IconFactory.IncreaseConfig(1024);

					int receivedBytes = ProjectHelper.IncreaseConfig(ipv4Socket, buffer, buffer.Length, 0, ref sourceAddress, ref FunctionContext.managerMap);
					// The timestamp is taken right after the blocking receive returns and before
					// queueing, so queueing delay does not enter the reply time.
					long timestamp = PluginProvider.IncreaseConfig();

					// The receive can return after Stop has cancelled; this check keeps that last
					// read from being queued.
					if (cancellationToken.IsCancellationRequested)
						break;

					// Any non-negative result is queued with the whole buffer; the byte count
					// itself is not stored.
					if (receivedBytes >= 0)
						receivedPackets.TryAdd(new ReceivedPacket(timestamp, sourceAddress.cyb, buffer));
				}
				catch (OperationCanceledException) { }
				catch (Exception ex)
				{
					ContextException(ex, MethodEditor.managerMap);
				}
			}
		}

		private void ReceiveIPv6Loop()
		{
			Thread.CurrentThread.Name = string.Format("IPv6 Receive Thread [{0}]", "clases.bmnd");

			while (!cancellationToken.IsCancellationRequested)
			{
				try
				{
					var sourceAddress = new StoreAttribute(IPAddress.IPv6Any);
					byte[] buffer = IconFactory.IncreaseConfig(1024);

					// Same flow as ReceiveIPv4Loop, using the IPv6 socket address structure and
					// its length.
					int receivedBytes = ProjectHelper.IncreaseConfig(ipv6Socket, buffer, buffer.Length, 0, ref sourceAddress, ref StoreAttribute.managerMap);
					long timestamp = PluginProvider.IncreaseConfig();

					if (cancellationToken.IsCancellationRequested)
						break;

					if (receivedBytes >= 0)
						receivedPackets.TryAdd(new ReceivedPacket(timestamp, sourceAddress.cyf, buffer));
				}
				catch (Exception ex)
				{
					ContextException(ex, MethodEditor.managerMap);
				}
			}
		}

		/// <summary>
		/// Matches received replies to the pending packets and publishes them.
		/// </summary>
		private void ProcessRepliesLoop()
		{
			Thread.CurrentThread.Name = string.Format("Reply Processing Thread [{0}]", "clases.bmnd");

			short headerOffset = 0;
			ushort replyIdentifier = 0;
			ushort replySequence = 0;

			try
			{
				foreach (var receivedPacket in receivedPackets.GetConsumingEnumerable())
				{
					try
					{
						var replyAddress = new IPAddress(receivedPacket.Address);

						if (replyAddress.AddressFamily == AddressFamily.InterNetwork)
						{
							// On the IPv4 socket the buffer starts with a 20-byte IP header, so
							// the ICMP type is read at byte 20. Only type 0 and sessionCache go
							// further.
							var messageType = (PathEventArgs.AddinSite)receivedPacket.Buffer[20];
							if (messageType != 0 && messageType != PathEventArgs.AddinSite.sessionCache)
								continue;

							headerOffset = GetIPv4HeaderOffset(messageType);
						}
						else if (replyAddress.AddressFamily == AddressFamily.InterNetworkV6)
						{
							// IPv6 buffers start directly at the ICMPv6 header, so the type is
							// byte 0.
							var messageType = (PathEventArgs.NodeSerializer)receivedPacket.Buffer[0];
							if (messageType != PathEventArgs.NodeSerializer.managerPosition && messageType != PathEventArgs.NodeSerializer.timerPosition)
								continue;

							headerOffset = GetIPv6HeaderOffset(messageType);
						}

						// Identifier and sequence sit 4 and 6 bytes into the echo header. With
						// offset 20 they are read from bytes 24 and 26, and with offset 48 from
						// bytes 52 and 54. BitConverter uses the machine's byte order.
						replyIdentifier = BitConverter.ToUInt16(receivedPacket.Buffer, headerOffset + 4);
						replySequence = BitConverter.ToUInt16(receivedPacket.Buffer, headerOffset + 6);

						// Raw ICMP sockets receive all ICMP traffic on the host, so this
						// identifier check drops replies meant for other senders.
						if (replyIdentifier != identifier)
							continue;

						// The sequence is the pendingPackets key. If the timeout thread already
						// removed the entry, the late reply is dropped.
						if (pendingPackets.TryRemove(replySequence, out PacketInformation repliedPacket))
						{
							repliedPacket.SetDidReplyAtTimestamp(receivedPacket.Timestamp);
							repliedPacket.SetReplyAddress(replyAddress);
							OnPacketResponse?.Invoke(this, repliedPacket);
						}
					}
					catch (Exception ex)
					{
						ContextException(ex, MethodEditor.managerMap);
					}
				}
			}
			catch (OperationCanceledException) { }
		}

		/// <summary>
		/// For the two listed types the echo header starts at byte 0; every other accepted type is
		/// read from byte 48.
		/// </summary>
		private short GetIPv6HeaderOffset(PathEventArgs.NodeSerializer messageType)
		{
			switch (messageType)
			{
				case PathEventArgs.NodeSerializer.childTimer:
				case PathEventArgs.NodeSerializer.managerPosition:
					return 0;
				default:
					return 48;
			}
		}

		/// <summary>
		/// For the six listed types the echo header is read right after the 20-byte IP header;
		/// every other type is read at byte 48.
		/// </summary>
		private short GetIPv4HeaderOffset(PathEventArgs.AddinSite messageType)
		{
			switch (messageType)
			{
				case PathEventArgs.AddinSite.managerMap:
				case PathEventArgs.AddinSite.categoryInstance:
				case PathEventArgs.AddinSite.timerPosition:
				case PathEventArgs.AddinSite.captionHandle:
				case PathEventArgs.AddinSite.childTimer:
				case PathEventArgs.AddinSite.managerPosition:
					return 20;
				default:
					return 48;
			}
		}

		#endregion

		#region IPv4 Send & Receive

		private bool SendIPv4Packet(PacketInformation packetInformation, ushort uniqueID, ref int socketErrorNumber)
		{
			try
			{
				//Encode packet according to the ICMP specification https://tools.ietf.org/html/rfc792

				byte[] encodedPacket = new PathEventArgs.MethodTree()
				{
					managerMap = PathEventArgs.AddinSite.categoryInstance, // Echo Request
					cth = 0,
					cti = identifier,
					categoryInstance = uniqueID,
					// Length of data part as specified by packetInformation
					ctj = TemplateStream.IncreaseConfig(packetInformation.PacketSize - 28, packetInformation.Cargo)
				}.IncreaseConfig();


				// Get target address as socket address structure for the sendto() call

				var targetSocketAddress = new FunctionContext(packetInformation.TargetAddress);


				// Set Type of Service
				int typeOfServiceValue = packetInformation.ToS;
				// ToS and DontFragment are set on the shared socket before each send, so each
				// packet carries its own settings rather than the previous packet's.
				ProjectHelper.IncreaseConfig(ipv4Socket, SocketOptionLevel.IP, SocketOptionName.TypeOfService, ref typeOfServiceValue, 4);

				// Disallow or Allow DontFragment behaviour
				int dontFragmentOption = packetInformation.AllowFragmentation ? 0 : 1;

				// AllowFragmentation true maps to 0, which clears DontFragment, and false maps to
				// 1.
				ProjectHelper.IncreaseConfig(ipv4Socket, SocketOptionLevel.IP, SocketOptionName.DontFragment, ref dontFragmentOption, 4);


				// Send the packet using sendto() directly

				packetInformation.SetSentNow();

				// SetSentNow runs just before sendto, so the send time excludes encoding and
				// option setup. A -1 result stores the last error number for SendLoop's message.
				int sentBytes = ProjectHelper.IncreaseConfig(ipv4Socket, encodedPacket, encodedPacket.Length, 0, ref targetSocketAddress, FunctionContext.managerMap);
				if (sentBytes == -1)
				{
					socketErrorNumber = Marshal.GetLastWin32Error();
					return false;
				}
			}
			catch (Exception ex)
			{
				ContextException(ex, packetInformation.CollectorId);
				// -1 marks an exception rather than a socket error; the exception itself goes to
				// ContextException.
				socketErrorNumber = -1;
				return false;
			}
			return true;
		}

		#endregion

		#region IPv6 Send & Receive

		private bool SendIPv6Packet(PacketInformation packetInformation, ushort uniqueID, ref int socketErrorNumber)
		{
			try
			{
				//Encode packet according to the ICMPv6 specification https://tools.ietf.org/html/rfc4443#section-4.1
				var echoRequest = new PathEventArgs.FormDictionary()
				{
					managerMap = PathEventArgs.NodeSerializer.childTimer, // Echo Request
					cte = 0,
					categoryInstance = identifier,
					timerPosition = uniqueID,
					// Length of data part as specified by packetInformation
					ctg = TemplateStream.IncreaseConfig(packetInformation.PacketSize - 48, packetInformation.Cargo)
				};

				// The request is encoded after it is built. On this path no ToS or fragmentation
				// option is applied before sending.
				byte[] encodedPacket = echoRequest.IncreaseConfig();
				//Get target address as socket address structure for the sendto() call
				var targetSocketAddress = new StoreAttribute(packetInformation.TargetAddress);

				//Sends the packet.
				packetInformation.SetSentNow();
				// A -1 from sendto saves the last error number and returns false, so SendLoop
				// removes the packet from pending and publishes it as failed.
				var sentBytes = ProjectHelper.IncreaseConfig(ipv6Socket, encodedPacket, encodedPacket.Length, 0, ref targetSocketAddress, StoreAttribute.managerMap);

				if (sentBytes == -1)
				{
					socketErrorNumber = Marshal.GetLastWin32Error();
					return false;
				}
			}
			catch (Exception ex)
			{
				ContextException(ex, packetInformation.CollectorId);
				socketErrorNumber = -1;
				return false;
			}
			return true;
		}

		private bool SetIPv4Ttl(ushort hop, ref int socketError)
		{
			//The TTL is the number of hops the packet may travel
			int value = hop;
			// The hop count is passed as a 4-byte int option value. A -1 result saves the error
			// number and makes SendLoop skip the send.
			var setOptionResult = ProjectHelper.IncreaseConfig(ipv4Socket, SocketOptionLevel.IP, SocketOptionName.ReuseAddress, ref value, 4);
			if (setOptionResult == -1)
			{
				socketError = Marshal.GetLastWin32Error();
				return false;
			}
			return true;
		}

		private bool SetIPv6HopLimit(ushort hop, ref int socketError)
		{
			//The hop limit is the number of hops the packet may travel
			int value = hop;
			// Same flow as SetIPv4Ttl, at the IPv6 option level on the IPv6 socket.
			var setOptionResult = ProjectHelper.IncreaseConfig(ipv6Socket, SocketOptionLevel.IPv6, SocketOptionName.ReuseAddress, ref value, 4);
			if (setOptionResult == -1)
			{
				socketError = Marshal.GetLastWin32Error();
				return false;
			}
			return true;
		}

		#endregion

		//Helper classes
		private sealed class ReceivedPacket
		{
			/// <summary>
			/// Holds one received datagram: the timestamp taken right after the receive, the source
			/// address bytes, and the full 1024-byte buffer, which is not trimmed to the received
			/// length.
			/// </summary>
			public ReceivedPacket(long timestamp, byte[] address, byte[] buffer)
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
