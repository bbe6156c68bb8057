using System;
using System.Net;
using System.Net.Sockets;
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

    public class RemotingTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        private static BasicTcpServer StartServer(out int port)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            ContractHelper.Init(ConstructType.Server);
            var server = new BasicTcpServer(new APIInfo("Test", 1, 1));
            new CounterService(server);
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
