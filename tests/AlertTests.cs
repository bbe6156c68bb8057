using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Seldevel.Alerts;
using Seldevel.Alerts.Actions;
using Seldevel.Settings.Server;
using Xunit;

namespace IxdaRex.Tests
{
    public class AlertTests
    {
        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        [Fact]
        public async Task WebRestCallSendsTheRenderedRequestWhenItFires()
        {
            int port = FreePort();
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/alert/");
                listener.Start();
                var action = new WebRestCall
                {
                    Alert = new Alert { Name = "slow hop" },
                    RestAddress = "http://127.0.0.1:" + port + "/alert/?name={{AlertName}}",
                    RestMethod = "POST",
                    RestDataType = "JSON",
                    Body = "{\"message\":\"{{AlertName}} fired\"}"
                };
                action.Start();
                action.PerformAction(FileDictionary.timerPosition, true, null);

                var next = listener.GetContextAsync();
                Assert.Same(next, await Task.WhenAny(next, Task.Delay(10000)));
                var request = next.Result.Request;
                string body = new StreamReader(request.InputStream).ReadToEnd();
                next.Result.Response.Close();
                action.Stop();

                Assert.Equal("queued", action.LastPerformResultDescription);
                Assert.Equal("POST", request.HttpMethod);
                Assert.Equal("slow hop", request.QueryString["name"]);
                Assert.Equal("{\"message\":\"slow hop fired\"}", body);
            }
        }

        [Fact]
        public async Task EmailGoesThroughTheSmtpServerTheSettingsName()
        {
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            var session = Task.Run(() =>
            {
                using (var client = server.AcceptTcpClient())
                using (var stream = client.GetStream())
                {
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    var writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                    var log = new StringBuilder();
                    writer.WriteLine("220 test");
                    for (string line; (line = reader.ReadLine()) != null; )
                    {
                        log.AppendLine(line);
                        if (line == "DATA")
                        {
                            writer.WriteLine("354 go on");
                            while ((line = reader.ReadLine()) != ".")
                                log.AppendLine(line);
                        }
                        writer.WriteLine(line == "QUIT" ? "221 bye" : "250 ok");
                        if (line == "QUIT")
                            break;
                    }
                    return log.ToString();
                }
            });
            var settings = new EmailSettings
            {
                SmtpServer = "127.0.0.1",
                ServerPort = ((IPEndPoint)server.LocalEndpoint).Port,
                UseStartTls = false,
                ReturnAddress = "alerts@example.test"
            };

            await SmtpUtil.SendEmail(settings, "ops@example.test, noc@example.test", "Alert fired", "latency over limit", null);
            string log = await session;
            server.Stop();

            Assert.Contains("MAIL FROM:<alerts@example.test>", log);
            Assert.Contains("RCPT TO:<ops@example.test>", log);
            Assert.Contains("RCPT TO:<noc@example.test>", log);
            Assert.Contains("Subject: Alert fired", log);
            Assert.Contains("latency over limit", log);
        }
    }
}
