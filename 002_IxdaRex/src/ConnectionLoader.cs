/*
 * Event data holding a trace number, hop number, latency, host details and a flag marking the
 * trace complete.
 */
using System;

namespace IxdaRex
{
    public sealed class ConnectionLoader : EventArgs
    {
        // Properties
        public int TraceNum { get; set; }

        public IconType HostInfo { get; set; }

        public byte HopNum { get; set; }

        public float Latency { get; set; }

        public bool TraceComplete { get; set; }
    }
}
