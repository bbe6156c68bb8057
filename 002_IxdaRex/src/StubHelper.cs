/*
 * Runs one external process per request, reads only the first output line and splits it on spaces
 * to store a timeout or an address and latency on the PacketInformation, then raises
 * OnPacketResponse. Requests run one after another because each awaits its output. Start and Stop
 * only toggle a flag, with no cancellation. Errors on a request go to ContextException with that
 * request's CollectorId.
 */
using System;
using System.Net;
using System.Diagnostics;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    public sealed class StubHelper : IPacketGenerator
    {
        public decimal PacketsSent { get; set; }

        public Action ThreadPrioritySetter { get; set; }

        public event TextFileScope ContextException;

        public bool IsOverScheduled { get; private set; } = false;

        public event EventHandler<PacketInformation> OnPacketResponse;
        private bool IsStarted = false;

        private static string PingArguments = "-W {0} -T {1} -n {3} -i {2} {1}";

        public StubHelper()
        {
        }

        public void EnsureStarted()
        {
            if (IsStarted == false)
            {
                Start();
            }
        }

        public void Stop()
        {
            if (IsStarted == true)
            {
                IsStarted = false;
            }
        }

        public void Start()
        {
            IsStarted = true;
        }

        private string BuildCommand(string template, IPAddress address, TimeSpan timeout, UInt16 hop, int packetSize)
        {
            return template.Replace("{0}", Math.Round(timeout.TotalSeconds).ToString())
                    .Replace("{1}", hop.ToString())
                    .Replace("{2}", address.ToString())
                    .Replace("{3}", packetSize.ToString());
        }

        private void ParseResponse(PacketInformation packetInformation, String results)
        {
            string[] responseSegments = results.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (responseSegments[1].Contains("Timeout") == true)
            {
                packetInformation.SetDidTimeout();
            }
            else
            {
                IPAddress Address = IPAddress.Parse(responseSegments[1]);
                float latency = float.Parse(responseSegments[2]);

                packetInformation.SetLatency(latency);
                packetInformation.SetReplyAddress(Address);
            }
        }

        public async void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (var packetInformation in packetRequests)
            {
                try
                {
                    string command = BuildCommand(PingArguments, packetInformation.TargetAddress, packetInformation.Timeout, packetInformation.Hop, packetInformation.PacketSize);

                    var file = command.Split(new char[] { ' ' }, 2);

                    var fileName = file[0];
                    var arguments = file[1];


                    System.Diagnostics.Process p = new System.Diagnostics.Process();
                    p.StartInfo = new ProcessStartInfo()
                    {
                        FileName = fileName,
                        Arguments = arguments,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        UseShellExecute = false,
                    };
                    // No send time is stamped before starting, unlike in ContextManager.
                    p.Start();

                    // Only the first line is read. If the process writes nothing, line is null and
                    // ParseResponse throws, which the catch below reports.
                    string line = await p.StandardOutput.ReadLineAsync();

                    ParseResponse(packetInformation, line);

                    if (OnPacketResponse != null)
                    {
                        OnPacketResponse(this, packetInformation);
                    }
                }
                catch (Exception e)
                {
                    // A malformed line, such as one with fewer than two tokens, throws inside the
                    // try and is reported here instead of stopping the loop.
                    if (ContextException != null)
                    {
                        ContextException(e, packetInformation.CollectorId);
                    }
                }
            }
        }
    }
}
