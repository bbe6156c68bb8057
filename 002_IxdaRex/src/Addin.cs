/*
 * Holds the outcome of one probe of a target address: the replying address, the round-trip latency
 * and a status message. All values are fixed at construction, and the object renders as different
 * text for timed-out and answered probes.
 */
using System;
using System.Net;

namespace IxdaRex
{
	public sealed class Addin
	{
		static string TimeoutFormat => ContextTree.ReplaceRegistry (17536);
		static string ReplyFormat => ContextTree.ReplaceRegistry (17579);
		
		public Addin (IPAddress targetAddress, IPAddress replyAddress, TimeSpan latency, string statusMessage)
		{
			TargetAddress = targetAddress;
			ReplyAddress = replyAddress;
			Latency = latency;
			StatusMessage = statusMessage;
		}
		
		/// <summary>
		/// Leaves ReplyAddress null and Latency at zero.
		/// </summary>
		public Addin (IPAddress targetAddress, string statusMessage)
		{
			TargetAddress = targetAddress;
			StatusMessage = statusMessage;
		}
		
		/// <summary>
		/// IPAddress does not overload ==, so this is a reference check: only the exact instance
		/// held in PageScope.addressHandle marks a timeout.
		/// </summary>
		public bool DidTimeout { get { return ReplyAddress == PageScope.addressHandle; } }
		
		public IPAddress ReplyAddress
		{
			get;
			private set;
		}
		
		public IPAddress TargetAddress
		{
			get;
			private set;
		}
		
		public TimeSpan Latency
		{
			get;
			private set;
		}
		
		public string StatusMessage
		{
			get;
			private set;
		}
		
		public override string ToString ()
		{
			// The timeout format gets only the target as item 0; the reply format gets target,
			// reply address, latency in milliseconds and status as items 0 to 3.
			return DidTimeout ? string.Format (TimeoutFormat, TargetAddress) : string.Format (ReplyFormat, TargetAddress, ReplyAddress, Latency.TotalMilliseconds, StatusMessage);
		}
	}
}
