/*
 * Produces traceroute-style hop results by asking an HTTP endpoint about each request, then
 * replays each result after a delay. SendPackets fills in the request and adds it to a sorted
 * queue keyed by the tick at which it should fire. A long-running task started by Start drains
 * that queue and raises OnPacketResponse. The queue is locked by both sides, and an AutoResetEvent
 * wakes the task early. Requests sent before Start are only delivered once Start runs.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Seldevel.PacketGenerator;
using System.Net.Http;
using System.Net;
using Newtonsoft.Json;
namespace IxdaRex
{
    
    public sealed class CommandLayout : IPacketGenerator
    {
        public delegate string DeviceInvoker();
        
        
        public static int portNumber = 7466;
        
        /// <summary>
        /// The default delegate throws, so GetProxyUri must be assigned before SendPackets. The
        /// exception is caught by the general handler there and sent to ContextException.
        /// </summary>
        public static DeviceInvoker GetProxyUri = delegate {
throw new Exception("You must specify a ProxyUriGenerator, or use another constructor.");
        };
        
        private sealed class MethodSet
        {
            public string filterAvailable;
            /// <summary>
            /// Starts as NaN, so a reply without this field does not equal the timeout value
            /// checked in SendPackets.
            /// </summary>
            public float bmo = Single.NaN;
        }
        
        private decimal _totalPacketsSent;
        
        public decimal PacketsSent {get {
return _totalPacketsSent;
} set {
_totalPacketsSent = value;
}}
        
        public Action ThreadPrioritySetter {get; set;}
        
        public bool IsOverScheduled {get {
return false;
}}
        
        /// <summary>
        /// Keys are due times in DateTime ticks, kept in ascending order. Add rejects a key that is
        /// already present.
        /// </summary>
        private SortedList<long, PacketInformation> responseQueue = new SortedList<long, PacketInformation>();
        private AutoResetEvent _delayedTransmitter = new AutoResetEvent(false);
        private CancellationToken _cancellationToken;
        private HttpClient _client = new HttpClient();
        
        public event EventHandler<PacketInformation> OnPacketResponse;
        
        public event VectorContext ContextException;
        
        private readonly CancellationTokenSource _cancellationSource = new CancellationTokenSource();
        
        private bool _started;
        
        public void Start ()
{
this._started = true;
this._cancellationToken = this._cancellationSource.Token;
Task.Factory.StartNew((Action) (() => this.DelayedTransmitter ()), TaskCreationOptions.LongRunning);
}
        
        public void EnsureStarted ()
{
if (!this._started) {
        this.Start ();
}
}
        
        public void Stop ()
{
if (!this._started) {
        return;
}
this._started = false;
this._cancellationSource.Cancel ();
}
        
        private void DelayedTransmitter ()
{
// Each pass fires every due entry, then sleeps until the earliest remaining entry or for 2 seconds
// if the queue is empty. Set in SendPackets cuts the sleep short.
while (!this._cancellationToken.IsCancellationRequested)
{
TimeSpan waitTime;
long currentTicks = DateTime.Now.Ticks;
lock (this.responseQueue)
{
// Walking backwards lets RemoveAt(i) run without shifting the indexes still to be visited.
// Handlers run while the lock is held.
for (int i = this.responseQueue.Keys.Count - 1; i >= 0; i--)
{
long time = this.responseQueue.Keys [i];
if (time <= currentTicks) {
        PacketInformation packet = this.responseQueue.Values [i];
        if (this.OnPacketResponse != null) {
                this.OnPacketResponse (this, packet);
        }
        this.responseQueue.RemoveAt (i);
}
}
// Any entry left here is due later than currentTicks, so the wait is positive.
if (this.responseQueue.Count > 0) {
        long time = this.responseQueue.Keys [0];
        long waitingTicks = time - currentTicks;
        waitTime = TimeSpan.FromTicks (waitingTicks);
} else {
        waitTime = TimeSpan.FromSeconds (2);
}
}
this._delayedTransmitter.WaitOne (waitTime);
}
}
        
        public void SendPackets (params PacketInformation[] packetRequests)
{
for (int i = 0; i < packetRequests.Length; i++)
{
PacketInformation request = packetRequests [i];
string dataUri;
Uri requestUri;
string rawResponse;
MethodSet responseObject;
float latency;
try {
        dataUri = GetProxyUri ();
        // The proxy prefix, port and target address are joined with no separator, and the hop
        // becomes the ttl query value.
        requestUri = new Uri (String.Format ("{0}{1}{2}?ttl={3}", dataUri, portNumber, request.TargetAddress, request.Hop));
        // Result blocks this thread until the whole body has arrived.
        rawResponse = _client.GetStringAsync (requestUri).Result;
        responseObject = JsonConvert.DeserializeObject<MethodSet> (rawResponse);
        latency = responseObject.bmo;
        // A latency of -32768 is read as a timeout, so no address is parsed.
        if (latency == -32768f) {
                request.SetDidTimeout ();
        } else {
                IPAddress replyAddress = System.Net.IPAddress.Parse (responseObject.filterAvailable);
                request.SetReplyAddress (replyAddress);
                request.SetLatency (latency);
        }
} catch (WebException) {
        request.SetDidTimeout ();
} catch (OperationCanceledException) {
        ;
} catch (Exception ex) {
        ContextException (ex, request.CollectorId);
}
// Any path that set no reply address, including the caught exceptions, ends up as a timeout, so
// every request still gets queued.
var replyAddress2 = request.ReplyAddress;
if (replyAddress2 == null) {
        request.SetDidTimeout ();
}
TimeSpan waitTime;
// For example, a latency of 12.5 ms schedules delivery 125,000 ticks from now, while a timeout
// waits the request's full Timeout.
if (request.IsTimeout) {
        waitTime = request.Timeout;
} else {
        float lagInMilliseconds = request.Latency;
        waitTime = TimeSpan.FromMilliseconds (lagInMilliseconds);
}
long currentTime = DateTime.Now.Ticks;
long triggeringTime = currentTime + waitTime.Ticks;
lock (responseQueue)
{
responseQueue.Add (triggeringTime, request);
}
}
_delayedTransmitter.Set ();
}
}
}
