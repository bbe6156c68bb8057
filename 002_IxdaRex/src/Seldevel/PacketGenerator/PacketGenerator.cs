using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

using Jint;
using Jint.Native;

using Newtonsoft.Json.Linq;

using IxdaRex;

namespace Seldevel.PacketGenerator
{
    /// <summary>
    /// Runs a script engine that handles queued packet requests one at a time and raises responses
    /// and errors back to the host.
    /// </summary>
    public class JavascriptPacketGen : IPacketGenerator
    {
        public event TextFileScope ContextException;
        public event EventHandler<PacketInformation> OnPacketResponse;
        public event Action AboutToExecuteJSEngine; 

        public bool IsDebugging;
        public decimal PacketsSent { get; set; }
        protected bool _started;
        public bool IsOverScheduled { get { return false; } }

        private Engine _engine;
        public Engine Engine
        {
            get { return _engine; }
        }
        public Action ThreadPrioritySetter { get; set; }
        public Func<string> GetEngineJavascriptCode { get; set; }
        BufferBlock<PacketInformation> _packetRequests;
        CancellationTokenSource _cancelToken;

        ConcurrentExclusiveSchedulerPair _syncCtx;


        PacketGenInfo _genInfo;
        string _engineJsCode;

        public JavascriptPacketGen(PacketGenInfo genInfo = null)
        {
            _genInfo = genInfo;
        }

        public void EnsureStarted()
        {
            if (!_started)
                Start();
        }
        public void Start()
        {
            if (_started)
                throw new Exception("JavascriptPacketGenerator.Run while already running.");

            _engineJsCode = GetEngineJavascriptCode();
            if (string.IsNullOrWhiteSpace(_engineJsCode))
                throw new Exception("PinPoint FlashROute engine JS is empty.");

            _started = true;
            _cancelToken = new CancellationTokenSource();
            _packetRequests = new BufferBlock<PacketInformation>();
            _syncCtx = new ConcurrentExclusiveSchedulerPair();

            // The servicer task below is scheduled on this context, so its work runs on the
            // context's own queue thread instead of the caller's thread.
            SynchronizationContext.SetSynchronizationContext(new SingleThreadSynchronizationContext());

            // Must be created after the context is set, because FromCurrentSynchronizationContext
            // captures the current context at this point.
            var jsEngineTask = Task.Factory.StartNew(() =>
            {
                ThreadPrioritySetter();
                PacketSendServicer();
            }, _cancelToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.FromCurrentSynchronizationContext());

            Type[] allowedTypes =
            {
                typeof(System.Threading.Thread),
                typeof(PacketInformation),
            };

            // Scripts may reach CLR types only from the assemblies that hold the listed types.
            _engine = new Engine(cfg => cfg.AllowClr(allowedTypes.Select(t => t.GetTypeInfo().Assembly).ToArray())
                                           .DebugMode(IsDebugging));

            _engine.SetValue("self", this);

            _engine.SetValue("toHex", new Action<Task, Func<JsValue, JsValue[], JsValue>>(JsAwait));
            _engine.SetValue("console", new Action<object>(Console.WriteLine));
            _engine.SetValue("jsOnPacketResponse", new Action<PacketInformation>(p => OnPacketResponse(this, p)));

            // Raised before the script runs so subscribers can prepare the engine first.
            if (AboutToExecuteJSEngine != null)
                AboutToExecuteJSEngine();

            // The script must define engineInit and packetResponse; both are invoked by name.
            _engine.Execute(_engineJsCode);

            var r = _engine.Invoke("engineInit");
        }
        /// <summary>
        /// Continues the script callback after the task finishes; an exception from the task or
        /// callback is not returned to the caller because the method is async void.
        /// </summary>
        public async void JsAwait(Task task, Func<JsValue, JsValue[], JsValue> callback)
        {
            await task;
            callback(null, null);
        }

        /// <summary>
        /// Stop sending packets.
        /// </summary>
        public void Stop()
        {
            // Stop works even when not started, but then the request queue and token are null.
            if (_started)
                _started = false;

            // Completing the queue lets the servicer loop end once queued packets are drained.
            _packetRequests.Complete();
            _cancelToken.Cancel();
        }

        /// <summary>
        /// Requires Start first, since the queue exists only after it; Post returns false once Stop
        /// has completed the queue.
        /// </summary>
        public void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (PacketInformation p in packetRequests)
                _packetRequests.Post(p);
        }

        async void PacketSendServicer()
        {
            try
            {
                // OutputAvailableAsync returns false once the queue is completed and empty, which
                // ends the loop.
                while (await _packetRequests.OutputAvailableAsync())
                {
                    PacketInformation packet = await _packetRequests.ReceiveAsync();

                    try
                    {
                        _engine.Invoke("packetResponse", packet);
                    }
                    catch (Exception e)
                    {
                        packet.SetNotParticipating(MethodEditor.managerMap);
                        OnPacketResponse(this, packet);

                        // Script errors often arrive wrapped, so the inner exception is reported
                        // when present.
                        if (e.InnerException != null)
                            e = e.InnerException;
                        ContextException(e, packet.CollectorId);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception e)
            {
                ContextException(e, MethodEditor.managerMap);
            }
        }
        /// <summary>
        /// Runs posted callbacks in order on one long-running thread.
        /// </summary>
        sealed class SingleThreadSynchronizationContext : SynchronizationContext, IDisposable
        {
            private BlockingCollection<Tuple<SendOrPostCallback, object>> _queue =
                new BlockingCollection<Tuple<SendOrPostCallback, object>>();

            public SingleThreadSynchronizationContext()
            {
                Task t = Task.Factory.StartNew(ServiceQueue, TaskCreationOptions.LongRunning);
            }

            void ServiceQueue()
            {
                foreach (var workItem in _queue.GetConsumingEnumerable())
                    workItem.Item1(workItem.Item2);
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                // After Dispose, TryAdd fails and the callback is silently dropped.
                _queue.TryAdd(Tuple.Create(d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                base.Send(d, state);
            }

            public void Dispose()
            {
                this._queue.CompleteAdding();
            }
        }
    }

    public class PacketGenInfo
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public JObject OtherParameters;
        public VectorInfo SettingMetaFactory { get; set; }
        public Func<PacketGenInfo, IPacketGenerator> CreateGenerator { get; set; }
        public Func<PacketGenInfo, IPacketGeneratorSettings> CreateSettings { get; set; }

        /// <summary>
        /// CreateSettings and SettingMetaFactory must both be set, or this call throws.
        /// </summary>
        public Seldevel.Settings.IMetaStuff GetSettingMeta()
        {
            return this.SettingMetaFactory(this, this.CreateSettings(this));
        }
    }
}
