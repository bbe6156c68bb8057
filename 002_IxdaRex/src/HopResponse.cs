/*
 * Holds one hop's reply data, and Apply copies it into a PacketInformation; a Latency of exactly
 * -1 means a timeout, and then no reply address is set.
 */
using System.Net;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
	public sealed class HopResponse
	{
		public IPAddress ReplyAddress;
		public int Ttl;
		public int Sequence;
		public int Count;
		public bool Enabled;
		public int[] Values;
		public float Latency;

		public void Apply (PacketInformation packet)
		{
			if (Latency == -1f) {
				packet.SetDidTimeout ();
			} else {
				packet.SetLatency (Latency);
				packet.SetReplyAddress (ReplyAddress);
			}
		}
	}
}
