/*
 * Holds the outcome of a probe sent to a target address: the reply address, the latency and a
 * status message. The two-argument constructor leaves ReplyAddress null and Latency zero. ToString
 * picks one of two formats depending on whether the probe timed out.
 */
using System;
using System.Net;

namespace IxdaRex
{
    public sealed class ProcessCollection
    {
        public ProcessCollection(IPAddress targetAddress, IPAddress replyAddress,
            TimeSpan latency, string statusMessage)
        {
            TargetAddress = targetAddress;
            ReplyAddress = replyAddress;
            Latency = latency;
            StatusMessage = statusMessage;
        }

        public ProcessCollection(IPAddress destinationAddress, string statusMessage)
        {
            TargetAddress = destinationAddress;
            StatusMessage = statusMessage;
        }

        /// <summary>
        /// IPAddress does not overload ==, so this compares references and is true only for that
        /// exact instance, not for an equal address.
        /// </summary>
        public bool DidTimeout => ReplyAddress == AssemblyOptions.filterAvailable;
        public IPAddress ReplyAddress { get; private set; }
        public IPAddress TargetAddress { get; private set; }
        public TimeSpan Latency { get; private set; }
        public string StatusMessage { get; private set; }

        public override string ToString()
        {
            if (DidTimeout)
                return string.Format(
                    PluginSet.OrderAssistant(17246),
                    TargetAddress
                );
            // Latency is shown in milliseconds, so 1.5 seconds prints as 1500.
            return string.Format(
                PluginSet.OrderAssistant(17289),
                TargetAddress, ReplyAddress, Latency.TotalMilliseconds,
                StatusMessage
            );
        }
    }
}
