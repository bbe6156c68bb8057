using System;
using System.Net.Sockets;
using System.Threading;
using Seldevel.Model;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	// This class is the templated mechanism for sending pings on a thread.  It operates syncronously with the thread
	//  which generates the packets.
	public sealed class TemplateHelper : IPacketGenerator
	{
		public static string lastPinged;

		public Action ThreadPrioritySetter { get; set; }

		public decimal PacketsSent { get; set; }

		public bool IsOverScheduled { get { return false; } }

		public XmlFileScope PacketMode;
		public System.Threading.AutoResetEvent _stepEvent = new AutoResetEvent(false);
		public System.Threading.Tasks.TaskCompletionSource<PacketInformation> PacketResponse = new System.Threading.Tasks.TaskCompletionSource<PacketInformation>();

		public void SendPackets (params PacketInformation[] packets)
		{
			foreach (PacketInformation packet in packets) {
				// Each packet releases one waiter in WaitToResendPacket before the packet handler
				// runs, so the generator thread can move on as soon as a packet is handed over.
				_stepEvent.Set ();
				// PacketMode is optional; with no handler set, packets only signal the step event.
				if (PacketMode != null)
					PacketMode (packet);
			}

		}

		public event EventHandler<PacketInformation> OnPacketResponse;
		public event TextFileScope ContextException;

		//	This will be called once per hop on a trace, so the templating code can guarantee that no TTL will be resent
		//	until all hops need one.
		public void SendPacket (PacketInformation a)
		{
			// OnPacketResponse is raised with no null check, so a listener must be attached before
			// any packet is sent or this throws.
			Thread.Sleep (1);
			OnPacketResponse (this, a);
		}

		//	This function sleeps until enough packets have been sent that it is time to send one again.
		public void WaitToResendPacket ()
		{
			// Blocks until SendPackets sets the event; AutoResetEvent lets exactly one waiter
			// through per Set.
			_stepEvent.WaitOne ();
		}

		public void Start ()
		{ }
		public void EnsureStarted ()
		{ }

		public void Stop ()
		{}
	}
}
