using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WebInterface;
using Xunit;

namespace IxdaRex.Tests
{
    public class WebInterfaceTests
    {
        // The routes name a session by its Guid in the short form; it must come back as the same Guid.
        [Fact]
        public void SessionIdsRoundTripThroughTheirShortForm()
        {
            var guid = Guid.NewGuid();
            Assert.Equal(guid.ToString(), WebServer.GuidFromSession(WebServer.SessionFromGuid(guid.ToString())));
            Assert.Throws<Exception>(() => WebServer.SessionFromGuid("not a guid"));
        }

        // Enabling the server starts it on 127.0.0.1 on its own task; a failure there (here the
        // start-up's hidden strings) reaches OnThreadException and leaves it not running.
        [Fact]
        public async Task EnablingTheServerReportsAStartFailureAndLeavesItStopped()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var failed = new TaskCompletionSource<Exception>();
            WebServer.OnThreadException = ex => failed.TrySetResult(ex);
            WebServer.Settings.Port = port;

            WebServer.ShouldServerBeEnabled = true;

            Assert.Same(failed.Task, await Task.WhenAny(failed.Task, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.False(WebServer.IsRunning());
            Assert.Contains("127.0.0.1:" + port, WebServer.UrlAndPort);
            WebServer.ShouldServerBeEnabled = false;
        }
    }
}
