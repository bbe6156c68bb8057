using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Owin.Hosting;
using Nancy;
using Nancy.Bootstrapper;
using Nancy.Owin;
using Owin;
using Xunit;

namespace IxdaRex.Tests
{
    public class EchoModule : NancyModule
    {
        public EchoModule() : base("/")
        {
            Get["/echo"] = parameters => "echo " + (string)Request.Query["text"];
        }
    }

    // Set up as the web interface's bootstrapper is: no assembly scanning, modules listed by hand.
    public class EchoBootstrapper : DefaultNancyBootstrapper
    {
        protected override IEnumerable<Func<Assembly, bool>> AutoRegisterIgnoredAssemblies
        {
            get { yield return assembly => true; }
        }

        protected override IEnumerable<ModuleRegistration> Modules
        {
            get { yield return new ModuleRegistration(typeof(EchoModule)); }
        }
    }

    public class WebHostTests
    {
        [Fact]
        public void NancyModuleAnswersHttpThroughOwinSelfHostOnLoopback()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = "http://127.0.0.1:" + port + "/";

            using (WebApp.Start(url, app => app.UseNancy(new NancyOptions { Bootstrapper = new EchoBootstrapper() })))
            using (var client = new WebClient())
            {
                Assert.Equal("echo hop 3", client.DownloadString(url + "echo?text=hop%203"));
                var missing = Assert.Throws<WebException>(() => client.DownloadString(url + "nothing-here"));
                Assert.Equal(System.Net.HttpStatusCode.NotFound, ((HttpWebResponse)missing.Response).StatusCode);
            }
        }
    }
}
