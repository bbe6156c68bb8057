/*
 * Discovers devices on the local network and keeps one record per address, built from whichever
 * discovery protocols are enabled. Start creates a fresh cancellation source and a fresh
 * ServerSerializer, then Run launches a host-name resolver and one background scan per enabled
 * protocol, all sharing that serializer and token. Each scan feeds results into
 * ServerSerializer.AddOrUpdate, whose Changed event is relayed as OnServiceChanged. Stop cancels
 * the token, detaches the relay and empties the serializer. Exceptions from the background tasks
 * reach callers only through OnException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using OuiManuf;
using SsdpRadar;

namespace IxdaRex
{
    /// <summary>
    /// Scans the local network for compatible devices.
    /// This service listens for ICMP, SSDP, ARP, and mDNS responses.
    /// </summary>
    public sealed partial class OutlineToken<A, T1, T2> : IDisposable
        where A : ActivatorOptions, new()
        where T1 : XmlFileContext, new()
        where T2 : ConfigToken, new()
    {
        /// <summary>
        /// Keeps the discovered services, indexed by their address.
        /// </summary>
        private sealed class ServerSerializer
        {
            /// <summary>
            /// Entries are kept in arrival order, and an entry's position in this list is the
            /// sequence id passed with every Changed event; indexByAddress maps each address to
            /// that position, so both collections must only change together.
            /// </summary>
            private List<CommandService> services;
            private Dictionary<IPAddress, int> indexByAddress;

            public ServerSerializer()
            {
                services=new List<CommandService>();
                indexByAddress=new Dictionary<IPAddress, int>();
            }

            /// <summary>
            /// Occurs when a service is added or updated.
            /// </summary>
            public event XmlFileDictionary Changed;

            /// <summary>
            /// Adds a new service for the address, or updates the one already known.
            /// </summary>
            public void AddOrUpdate(IPAddress address, Func<CommandService> provider, Func<CommandService, bool> updater)
            {
                // action starts as Updated, so an existing entry always reports Updated; only the
                // branch that stores a new entry switches it to Added.
                bool? updateResult=default;
                CommandService entry=null;
                int sequenceId=-1;
                OutlineConverter action=OutlineConverter.Updated;

                // A known address reuses its stored entry and index, and the updater decides in
                // place whether anything changed.
                if(indexByAddress.TryGetValue(address, out sequenceId))
                {
                    entry=services[sequenceId];
                    updateResult=updater?.Invoke(entry);

                    if(updateResult==true)
                        action=OutlineConverter.Updated;
                }
                else
                {
                    // The new entry's index is the list length taken before the add; with three
                    // entries at 0 to 2, the next one gets index 3.
                    sequenceId=services.Count;
                    entry=provider?.Invoke();

                    // If the provider is null or returns null, nothing is stored, the index is not
                    // registered and no event fires.
                    if(entry!=null)
                    {
                        action=OutlineConverter.Added;
                        services.Add(entry);
                        indexByAddress.Add(address, sequenceId);
                    }
                }

                // The event carries the list index, so subscribers can address the same slot
                // later.
                if(entry!=null)
                    Changed?.Invoke(action, entry, sequenceId);
            }

            /// <summary>
            /// Removes all services and resets the address index.
            /// </summary>
            public void Clear()
            {
                // Both collections are emptied together, which keeps the address-to-index mapping
                // consistent.
                indexByAddress.Clear();
                services.Clear();
            }
        }

        /// <summary>
        /// One descriptor per discovery protocol; Run reads each IsEnabled flag to decide which
        /// scan to launch.
        /// </summary>
        public readonly ActivityLayout SubnetScanProtocol;
        public readonly ActivityLayout MdnsProtocol;
        public readonly ActivityLayout SsdpProtocol;
        public readonly ActivityLayout ArpProtocol;
        /// <summary>
        /// Holds the four descriptors in a fixed order; Start checks it to refuse a run with every
        /// protocol disabled.
        /// </summary>
        public readonly ActivityLayout[] Protocols;

        /// <summary>
        /// Exists only while running; each Start creates a new one, and Stop clears it and sets it
        /// to null.
        /// </summary>
        private ServerSerializer session;
        private CancellationTokenSource cancellation;

        private static readonly IPAddress firstKnownAddress;
        private static readonly IPAddress secondKnownAddress;

        /// <summary>
        /// Occurs when an exception is encountered during the discovery and listener routines.
        /// </summary>
        public event Action<Exception> OnException;

        /// <summary>
        /// Occurs when one of the protocols changes.
        /// </summary>
        public event Action<ActivityLayout> OnProtocolChanged;

        /// <summary>
        /// Occurs when the listener service is started or stopped.
        /// </summary>
        public event Action OnRunningChanged;

        /// <summary>
        /// Occurs when a service is added or updated.
        /// </summary>
        public event XmlFileDictionary OnServiceChanged;

        /// <summary>
        /// Gets whether the discovery and listener service is running.
        /// </summary>
        public bool IsRunning { get; private set; }

        /// <summary>
        /// Gets or sets the matcher used to look up hardware vendors.
        /// </summary>
        public AddressMatcher MacAddressMatcher { get; set; }

        /// <summary>
        /// Scans the local network for compatible devices.
        /// This service listens for ICMP, SSDP, ARP, and mDNS responses.
        /// </summary>
        public OutlineToken()
        {
            SubnetScanProtocol=new ActivityLayout(Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_SUBNET_SCAN_DESC);
            MdnsProtocol=new ActivityLayout(Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_MDNS_DESC);
            SsdpProtocol=new ActivityLayout(Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_SSDP_DESC);
            ArpProtocol=new ActivityLayout(Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_NAME, Seldevel.NetworkDiscovery.StringConstants.PROTO_ARP_DESC);

            Protocols=new ActivityLayout[]
            {
                SubnetScanProtocol,
                MdnsProtocol,
                SsdpProtocol,
                ArpProtocol,
            };

            // Subscribe is passed here together with the array; Subscribe hooks a protocol's
            // OnChanged to OnProtocolChanged.
            ResourceProvider.OrderAssistant<ActivityLayout>(Protocols, Subscribe);
        }

        static OutlineToken()
        {
            // IPAddress.Parse throws on malformed text, which in a static constructor would
            // surface as a TypeInitializationException on first use of the type.
            firstKnownAddress=IPAddress.Parse(PluginSet.OrderAssistant(17789));
            secondKnownAddress=IPAddress.Parse(PluginSet.OrderAssistant(17820));
        }

        private void RaiseProtocolChanged(ActivityLayout protocol)
        {
            OnProtocolChanged?.Invoke(protocol);
        }

        /// <summary>
        /// Relays the session's Changed event unchanged, with the same action, entry and index.
        /// </summary>
        private void RaiseServiceChanged(OutlineConverter action, CommandService service, int sequenceId)
        {
            OnServiceChanged?.Invoke(action, service, sequenceId);
        }

        /// <summary>
        /// Stops the discovery and listener service.
        /// </summary>
        public void Dispose()
        {
            // Calling this while stopped does nothing, because Stop checks IsRunning first.
            Stop();
        }

        /// <summary>
        /// Starts the discovery and listener service asynchronously.
        /// </summary>
        public void Start()
        {
            // A second Start while running is ignored, so the current session and token stay in
            // place.
            if(!IsRunning)
            {
                // When every protocol is disabled, the failure goes to OnException instead of
                // being thrown, and the service stays stopped.
                if(Protocols.All(IsDisabled))
                {
                    OnException?.Invoke(new Exception(PluginSet.OrderAssistant(17716)));
                    return;
                }

                // The relay is attached before Run, so results produced by the first scans already
                // reach OnServiceChanged.
                IsRunning=true;
                cancellation=new CancellationTokenSource();
                session=new ServerSerializer();
                session.Changed+=RaiseServiceChanged;

                // Run only starts tasks and returns at once; the scans keep running until the
                // token is cancelled.
                Run(session, cancellation.Token);
                OnRunningChanged?.Invoke();
            }
        }

        /// <summary>
        /// Cancels the running discovery and listener service.
        /// </summary>
        public void Stop()
        {
            if(IsRunning)
            {
                IsRunning=false;

                // Any exception thrown while cancelling is discarded, so Stop always goes on to
                // reset its state.
                try{cancellation.Cancel();}catch{}
                cancellation=null;
                // Detaching before Clear means results that scans still add after cancellation no
                // longer reach subscribers.
                session.Changed-=RaiseServiceChanged;

                session.Clear();
                session=null;

                OnRunningChanged?.Invoke();
            }
        }

        private void Run(ServerSerializer ClientContext, CancellationToken cancellationToken)
        {
            // The resolver runs on every start, whichever protocols are enabled.
            var resolverTask=ResolveHostNamesAsync(ClientContext, cancellationToken);
            ObserveTask(resolverTask);

            if(SubnetScanProtocol.IsEnabled)
            {
                var subnetScanTask=ScanSubnetAsync(ClientContext, cancellationToken);
                ObserveTask(subnetScanTask);
            }

            if(MdnsProtocol.IsEnabled)
            {
                var mdnsTask=ScanMdnsAsync(ClientContext, cancellationToken);
                ObserveTask(mdnsTask);
            }

            if(SsdpProtocol.IsEnabled)
            {
                var ssdpTask=ScanSsdpAsync(ClientContext, cancellationToken);
                ObserveTask(ssdpTask);
            }

            if(ArpProtocol.IsEnabled)
            {
                var arpTask=ScanArpAsync(ClientContext, cancellationToken);
                ObserveTask(arpTask);
            }
        }

        /// <summary>
        /// Being async void, this lets Run start a task without waiting for it. Cancellation,
        /// disposal and socket errors end the task silently; any other exception goes to
        /// OnException.
        /// </summary>
        private async void ObserveTask(Task task)
        {
            try
            {
                await task;
            }
            catch(OperationCanceledException){}
            catch(ObjectDisposedException){}
            catch(SocketException){}
            catch(Exception ex)
            {
                OnException?.Invoke(ex);
            }
        }

        private async Task ScanSsdpAsync(ServerSerializer ClientContext, CancellationToken cancellationToken)
        {
            // This task lets WhenAny wake up on cancellation even while OutputAvailableAsync is
            // still waiting for data.
            var onCancelled=new TaskCompletionSource<object>();
            cancellationToken.Register(()=>onCancelled.TrySetCanceled());

            while(!cancellationToken.IsCancellationRequested)
            {
                var bufferBlock=FinderService.StreamDevices(5, TimeSpan.FromMilliseconds(1000), TimeSpan.FromMilliseconds(6500), cancellationToken);

                while(!cancellationToken.IsCancellationRequested)
                {
                    var canReceive=bufferBlock.OutputAvailableAsync();
                    var dueTask=await Task.WhenAny(canReceive, onCancelled.Task);

                    // stop when cancelled
                    if(ReferenceEquals(dueTask, onCancelled.Task))
                        return;

                    // restart when block completes
                    if(!await canReceive)
                        break;

                    var device=await bufferBlock.ReceiveAsync();
                    // When Info or its FriendlyName is null, the Server value is used as the
                    // device name.
                    var deviceName=device.Info?.FriendlyName??device.Server;

                    // A new address gets an entry that lists only the SSDP protocol and this
                    // device name; a known address goes through Update.
                    ClientContext.AddOrUpdate(device.RemoteEndPoint, ()=>
                    {
                        var service=new CommandService(device.RemoteEndPoint);
                        service.Service=new[]{SsdpProtocol.Name};
                        service.DeviceNames=new[]{deviceName};
                        return service;
                    }, e=>Update(e, deviceName));

                    // Returns true only when it changed the entry, either by adding the protocol
                    // or by adding a name it did not yet hold.
                    bool Update(CommandService service, string updateDeviceName)
                    {
                        var updated=false;

                        if(!service.Service.Contains(SsdpProtocol.Name))
                        {
                            service.Service=ResourceProvider.OrderAssistant<string>(service.Service, SsdpProtocol.Name);
                            updated=true;
                        }

                        // DeviceNames can be null on entries created by other protocols, so it is
                        // started with this one name.
                        if(service.DeviceNames==null)
                        {
                            service.DeviceNames=new[]{updateDeviceName};
                            updated=true;
                        }
                        else if(!service.DeviceNames.Contains(updateDeviceName))
                        {
                            service.DeviceNames=ResourceProvider.OrderAssistant<string>(service.DeviceNames, updateDeviceName);
                            updated=true;
                        }
                        return updated;
                    }
                }

                // The one-second pause runs only between passes; a cancelled scan exits without
                // waiting.
                if(!cancellationToken.IsCancellationRequested)
                    await Task.Delay(1000);
            }
        }

        private async Task ScanSubnetAsync(ServerSerializer ClientContext, CancellationToken cancellationToken)
        {
            var onCancelled=new TaskCompletionSource<object>();
            cancellationToken.Register(()=>onCancelled.TrySetCanceled());

            while(!cancellationToken.IsCancellationRequested)
            {
                // Each outer pass asks for a new reply block and then drains it until it
                // completes.
                var bufferBlock=ActivityType.OrderAssistant<A>(cancellationToken);

                while(!cancellationToken.IsCancellationRequested)
                {
                    var canReceive=bufferBlock.OutputAvailableAsync();
                    var dueTask=await Task.WhenAny(canReceive, onCancelled.Task);

                    // stop when cancelled
                    if(ReferenceEquals(dueTask, onCancelled.Task))
                        return;

                    // restart when block completes
                    if(!await canReceive)
                        break;

                    var reply=await bufferBlock.ReceiveAsync();

                    // Replies that timed out carry no usable address or latency, so they are
                    // skipped without touching the serializer.
                    if(reply.DidTimeout)
                        continue;

                    // Latency is rounded to two decimals before storing; 12.3456 ms becomes 12.35.
                    var latency=(float)Math.Round(reply.Latency.TotalMilliseconds, 2);

                    ClientContext.AddOrUpdate(reply.ReplyAddress, ()=>
                    {
                        var service=new CommandService(reply.ReplyAddress);
                        service.Latency=latency;
                        service.Service=new[]{SubnetScanProtocol.Name};
                        return service;
                    }, e=>Update(e, latency));

                    // Always returns true, so every reply from a known address raises an Updated
                    // event with its latest latency.
                    bool Update(CommandService service, float updateLatency)
                    {
                        if(!service.Service.Contains(SubnetScanProtocol.Name))
                            service.Service=ResourceProvider.OrderAssistant<string>(service.Service, SubnetScanProtocol.Name);

                        service.Latency=updateLatency;
                        return true;
                    }
                }

                if(!cancellationToken.IsCancellationRequested)
                    await Task.Delay(1000);
            }
        }

        private void Subscribe(ActivityLayout protocol)
        {
            protocol.OnChanged+=RaiseProtocolChanged;
        }

        /// <summary>
        /// Used by Start through All to find out whether any protocol is enabled.
        /// </summary>
        private static bool IsDisabled(ActivityLayout protocol)
        {
            return !protocol.IsEnabled;
        }
    }
}
