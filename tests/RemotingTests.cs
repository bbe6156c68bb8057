using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Remoting;
using Xunit;

namespace IxdaRex.Tests
{
    public interface ICounterService
    {
        event Action<int> CountChanged;
        int Add(int amount);
    }

    public class CounterService : RemotableService, ICounterService
    {
        private int _count;

        public CounterService(IServerTransport transport) : base(transport, "Counter", true)
        {
        }

        public event Action<int> CountChanged;

        public int Add(int amount)
        {
            _count += amount;
            CountChanged?.Invoke(_count);
            return _count;
        }
    }

    public class CounterProxy : Remotable, ICounterService
    {
        public CounterProxy(string contractID, IClientTransport transport) : base(contractID, transport)
        {
        }

        public event Action<int> CountChanged
        {
            add { SubscribeEvent(value); }
            remove { UnsubscribeEvent(value); }
        }

        public int Add(int amount) => DoRemoteFunction<int>(GetMemberName(), amount);
    }

    public interface IPingServerEvents
    {
        event TemplateConverter SquadListUpdated;
    }

    // The engine's end of IPingServer for the calls under test: TemplateTable itself stops at the hidden strings.
    public class PingServerEnd : RemotableService, IPingServerEvents
    {
        public PingServerEnd(IServerTransport transport) : base(transport, "PingServer", true)
        {
        }

        public event TemplateConverter SquadListUpdated;
        public readonly TaskCompletionSource<string> Closed = new TaskCompletionSource<string>();

        public void CloseCollector(string collectorID) => Closed.TrySetResult(collectorID);

        public void RaiseSquadListUpdated() => SquadListUpdated?.Invoke();
    }

    public interface IReturnService
    {
        object Get(string what);
    }

    // Hands back a server-side progress object or configuration, as the engine's services do.
    public class ReturnService : RemotableService, IReturnService
    {
        public ReturnService(IServerTransport transport) : base(transport, "Return", true)
        {
        }

        public object Get(string what) => what == "progress" ? (object)new Seldevel.Model.ProgressInfo(Transport) : new Seldevel.Settings.ServerConfiguration();
    }

    public class ReturnProxy : Remotable, IReturnService
    {
        public ReturnProxy(string contractID, IClientTransport transport) : base(contractID, transport)
        {
        }

        public object Get(string what) => DoRemoteFunction<object>(GetMemberName(), what);
    }

    public class RemotingTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private static BasicTcpServer StartServer(out int port, Func<IServerTransport, RemotableService> service = null)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            ContractHelper.Init(ConstructType.Server);
            var server = new BasicTcpServer(new APIInfo("Test", 1, 1));
            (service ?? (transport => new CounterService(transport)))(server);
            server.Start(port);
            return server;
        }

        private static async Task<BasicTcpClient> ConnectAsync(int port)
        {
            ContractHelper.Init(ConstructType.Client);
            var client = new BasicTcpClient(new APIInfo("Test", 1, 1));
            await client.Connect(IPAddress.Loopback.ToString(), port);
            return client;
        }

        private static async Task<T> Within<T>(Task<T> task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(Timeout)));
            return await task;
        }

        [Fact]
        public async Task CallReturnsResultAndEventReachesClient()
        {
            using (var server = StartServer(out var port))
            using (var client = await ConnectAsync(port))
            {
                var counter = new CounterProxy(client.GetSingletonServiceIDByName("Counter"), client);
                var changed = new TaskCompletionSource<int>();
                counter.CountChanged += count => changed.TrySetResult(count);

                Assert.Equal(5, counter.Add(5));
                Assert.Equal(5, await Within(changed.Task));
            }
        }

        // The UI's proxy for the engine (ComponentEditor.ConnectToService): its events are heard under the server's
        // event names, and closing a target window's collector names the collector.
        [Fact]
        public async Task PingServerProxyHearsEventsAndClosesCollectorByID()
        {
            PingServerEnd end = null;
            using (var server = StartServer(out var port, transport => end = new PingServerEnd(transport)))
            using (var client = await ConnectAsync(port))
            {
                var loader = new PartitionLoader(client.GetSingletonServiceIDByName("PingServer"), client);
                var updated = new TaskCompletionSource<bool>();
                loader.SquadListUpdated += () => updated.TrySetResult(true);

                loader.CloseCollector("collector-1");
                Assert.Equal("collector-1", await Within(end.Closed.Task));

                end.RaiseSquadListUpdated();
                Assert.True(await Within(updated.Task));
            }
        }

        [Fact]
        public async Task BlockingCallRightAfterConnectWorksWithoutSynchronizationContext()
        {
            using (var server = StartServer(out var port))
            {
                Assert.Equal(5, await Within(Task.Run(async () =>
                {
                    using (var client = await ConnectAsync(port))
                        return new CounterProxy(client.GetSingletonServiceIDByName("Counter"), client).Add(5);
                })));
            }
        }

        // ContractHelper scans the entry assembly, so this runs in a domain whose entry is the program: its Main stops
        // at the hidden-string table and leaves the main loop's context on the thread, which is cleared here.
        private static void ReturnAcrossTheWire()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            using (var server = StartServer(out var port, transport => new ReturnService(transport)))
            {
                var connect = ConnectAsync(port);
                Assert.True(connect.Wait(Timeout));
                using (var client = connect.Result)
                {
                    var proxy = new ReturnProxy(client.GetSingletonServiceIDByName("Return"), client);
                    AppDomain.CurrentDomain.SetData("result", proxy.Get("progress").GetType().Name + " " + proxy.Get("config").GetType().Name);
                }
            }
        }

        // The service's objects come back as the UI's ConstructClass for their contract: a proxy, or the UI's configuration.
        [Fact]
        public void ServiceValuesArriveAsTheClientsConstructClasses()
        {
            var domain = AppDomain.CreateDomain("program", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                Assert.ThrowsAny<Exception>(() => domain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IxdaRex.exe")));
                domain.DoCallBack(ReturnAcrossTheWire);
                Assert.Equal("ProgressInfoProxy BaseConfiguration", domain.GetData("result"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        [Fact]
        public async Task CallToUnregisteredServiceFailsWithServiceNotFound()
        {
            using (var server = StartServer(out var port))
            using (var client = await ConnectAsync(port))
            {
                Assert.Throws<Exception>(() => client.GetSingletonServiceIDByName("Missing"));

                var missing = new CounterProxy("Missing-0", client);
                await Assert.ThrowsAsync<ServiceNotFoundException>(() => Within(Task.Run(() => missing.Add(1))));
            }
        }

        [Fact]
        public async Task ServerShutdownRaisesConnectionChanged()
        {
            using (var server = StartServer(out var port))
            using (var client = await ConnectAsync(port))
            {
                var changed = new TaskCompletionSource<ConnectionState>();
                client.ConnectionChangedEvent += (transport, state) => changed.TrySetResult(state);

                server.Shutdown();

                Assert.Equal(ConnectionState.ForcefullyDisconnected, await Within(changed.Task));
                Assert.False(client.IsConnected);
            }
        }
    }
}
