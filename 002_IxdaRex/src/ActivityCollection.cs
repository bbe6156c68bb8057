/*
 * Copies one hop's reply data onto a PacketInformation request, either as a timeout or as a
 * latency plus reply address.
 */
using System.Net;
using Seldevel.PacketGenerator;
namespace IxdaRex
{
    
    public sealed class ActivityCollection
    {
        public IPAddress replyHost;
        public int hopNumber;
        public int dnsQueryResult;
        public int timeoutLimit;
        public bool isComplete;
        public int[] responseTimeCollection;
        public float overrideResponse;
        
        public void Finalize (PacketInformation request)
{
// An override of exactly -1 marks a timeout, and the reply host is then ignored.
if (this.overrideResponse == -1f) {
request.SetDidTimeout ();
} else {
request.SetLatency (this.overrideResponse);
request.SetReplyAddress (this.replyHost);
}
}
    }
}
