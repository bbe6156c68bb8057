/*
 * Sends each probe through an HTTP service instead of a socket. SendPackets builds a GET URL from
 * the host delegate, the port, the target address and the hop, then blocks for the JSON reply. It
 * records on the packet either a timeout or a reply address and latency. Every packet is then
 * queued under the Stopwatch timestamp at which its result is due. The loop started by Start
 * raises OnPacketResponse for each entry once that time passes, and the queue lock and the
 * auto-reset event are the only state the two sides share.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    /// <summary>
    /// Packet generator that asks an HTTP service to send each probe and reads the result from its JSON reply.
    /// </summary>
    public sealed class PageStack : IPacketGenerator
    {
        public decimal PacketsSent { get; set; }
        public Action ThreadPrioritySetter { get; set; }

        /// <summary>
        /// SendPackets finishes every request before it returns, so no backlog ever builds up to
        /// report.
        /// </summary>
        public bool IsOverScheduled => false;

        private EventHandler<PacketInformation> m_OnPacketResponse;
        /// <summary>
        /// Subscribing retries the compare-exchange whenever another thread swapped the delegate
        /// between the read and the exchange, so concurrent adds and removes are not lost.
        /// </summary>
        public event EventHandler<PacketInformation> OnPacketResponse
        {
            add { EventHandler<PacketInformation> handler2;
            EventHandler<PacketInformation> handler = m_OnPacketResponse;
            do
            { handler2 = handler;
            handler = Interlocked.CompareExchange(ref m_OnPacketResponse, (EventHandler<PacketInformation>) Delegate.Combine(handler2, value), handler);
            } while (handler != handler2); }
            remove { EventHandler<PacketInformation> handler2;
            EventHandler<PacketInformation> handler = m_OnPacketResponse;
            do
            { handler2 = handler;
            handler = Interlocked.CompareExchange(ref m_OnPacketResponse, (EventHandler<PacketInformation>) Delegate.Remove(handler2, value), handler);
            } while (handler != handler2); }
        }
        private TextFileScope m_ContextException;
        public event TextFileScope ContextException
        {
            add { TextFileScope handler2;
            TextFileScope handler = m_ContextException;
            do
            { handler2 = handler;
            handler = Interlocked.CompareExchange(ref m_ContextException, (TextFileScope) Delegate.Combine(handler2, value), handler);
            } while (handler != handler2); }
            remove { TextFileScope handler2;
            TextFileScope handler = m_ContextException;
            do
            { handler2 = handler;
            handler = Interlocked.CompareExchange(ref m_ContextException, (TextFileScope) Delegate.Remove(handler2, value), handler);
            } while (handler != handler2); }
        }

        /// <summary>
        /// Keys are due timestamps kept in ascending order, so index 0 is always the next due
        /// entry. SortedList.Add throws if the same key is already present.
        /// </summary>
        private readonly SortedList<long, PacketInformation> _responseQueue = new SortedList<long, PacketInformation>();
        private readonly AutoResetEvent _signalNewPacket = new AutoResetEvent(false);
        private readonly HttpClient _httpClient = new HttpClient();

        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private CancellationToken _cancellationToken;

        private static float _lastLatency;

        public static int _servicePort = 7466;

        private bool _isRunning;
        // This is a function pointer
        public static MethodInvoker _hostName = HostNameNotSet;

        public void Start()
        {
            _isRunning = true;
            _cancellationToken = _cancellationTokenSource.Token;

            var responseHandlerTask = Task.Factory.StartNew(ResponseHandlerLoop, TaskCreationOptions.LongRunning);
        }

        public void EnsureStarted()
        {
            if (!_isRunning)
            {
                Start();
            }
        }

        public void Stop()
        {
            if (!_isRunning) return;
            _isRunning = false;
            // The loop sees the cancellation only at the top of its next pass, which can be up to
            // one wait later (2 seconds when the queue is empty).
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// Wait until the next packet is due to arrive, it will be either a timeout or a valid packet
        /// if its not over the timeout
        /// </summary>
        private void ResponseHandlerLoop()
        {
            while(!_cancellationToken.IsCancellationRequested)
            {
                var currentTimestamp = Stopwatch.GetTimestamp();
                TimeSpan waitSpace;

                lock (_responseQueue)
                {
                    // Walks from the highest index down so that RemoveAt(i) only shifts entries
                    // already visited. Handlers run while the lock is held, so an enqueue in
                    // SendPackets waits until they return.
                    for (var i = _responseQueue.Keys.Count - 1; i >= 0; i--)
                    {
                        var key = _responseQueue.Keys[i];
                        if (key <= currentTimestamp)
                        {
                            var packetInformation = _responseQueue.Values[i];
                            m_OnPacketResponse?.Invoke(this, packetInformation);
                            _responseQueue.RemoveAt(i);
                        }
                    }

                    if (_responseQueue.Count > 0)
                    {
                        // Every due entry has been removed, so the difference is positive. For
                        // example, a key 30000 ticks ahead gives TimeSpan.FromTicks(30000), a 3 ms
                        // wait.
                        var earliestTimeout = _responseQueue.Keys[0];
                        var timeoutRemaining = earliestTimeout - currentTimestamp;
                        waitSpace = TimeSpan.FromTicks(timeoutRemaining);
                    }
                    else
                    {
                        waitSpace = TimeSpan.FromSeconds(2);
                    }
                }

                _signalNewPacket.WaitOne(waitSpace);
            }
        }


        public void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (var packet in packetRequests)
            {
                try
                {
                    // The default _hostName throws; the generic catch reports that through
                    // ContextException with the packet's CollectorId.
                    var host = _hostName();
                    var requestUrl = string.Format("http://{0}:{1}/packet?target={2}&ttl={3}", host, _servicePort, packet.TargetAddress, packet.Hop);
                    var uri = new Uri(requestUrl);

                    var response = _httpClient.GetStringAsync(uri);

                    var result = response.Result;

                    var line = JsonConvert.DeserializeObject<ResponsePacket>(result);

                    var responseTime = line.cws;

                    // Only an exact match counts as a timeout; NaN, left when the reply has no
                    // cws, takes the reply branch.
                    if (responseTime == -32768f)
                    {
                        // timeout
                        packet.SetDidTimeout();
                    }
                    else
                    {
                        // A value that cannot be parsed is reported through ContextException, and
                        // the packet then goes through the check below with no new reply address.
                        var responseAddress = IPAddress.Parse(line.managerMap);
                        packet.SetReplyAddress(responseAddress);
                        packet.SetLatency(responseTime);
                    }
                }
                catch (WebException)
                {
                    packet.SetDidTimeout();
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    m_ContextException(e, packet.CollectorId);
                }

                {
                    if (packet.ReplyAddress == null)
                    {
                        packet.SetDidTimeout();
                    }

                    // A timed-out packet waits its Timeout and a reply waits its latency. For
                    // example, 12.5 ms becomes 125000 TimeSpan ticks added to the current
                    // Stopwatch timestamp.
                    var waitSpace = packet.IsTimeout ? packet.Timeout : TimeSpan.FromMilliseconds(packet.Latency);
                    var responseTimestamp = Stopwatch.GetTimestamp();
                    var timeoutTimestamp = responseTimestamp + waitSpace.Ticks;

                    lock (_responseQueue)
                    {
                        _responseQueue.Add(timeoutTimestamp, packet);
                    }
                }
            }

            // Advance the thread schedule to handle the request delay
            _signalNewPacket.Set();
        }

        private static string HostNameNotSet()
        {
            throw new ApplicationException("hostName not set");
        }

        /// <summary>
        /// Json.NET fills these public fields by name from the reply.
        /// </summary>
        private sealed class ResponsePacket
        {
            public string managerMap;
            public float cws = float.NaN;
        }

        public delegate string MethodInvoker();
    }
}
