/*
 * Sends each probe request in turn by running an external process built from a fixed argument
 * template, then reads the text output and records on the PacketInformation whether there was a
 * TTL-expired reply, a timed reply or a timeout. Once the request is parsed, OnPacketResponse is
 * raised. Start and Stop flip a flag and take or cancel a token from one shared token source. An
 * exception on one request goes to ContextException and does not stop the loop.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Threading;
using Seldevel.PacketGenerator;

namespace IxdaRex
{
    public sealed class ContextManager : IPacketGenerator
    {
        /// <summary>
        /// This is created once and never replaced, so after Stop cancels it, a later Start hands
        /// out a token that is already cancelled.
        /// </summary>
        private readonly CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
        private CancellationToken cancelToken;

        public decimal PacketsSent { get; set; }

        public Action ThreadPrioritySetter { get; set; }

        public event ContextException ContextException;

        public bool IsOverScheduled { get; private set; } = false;

        public event EventHandler<PacketInformation> OnPacketResponse;
        private bool IsStarted = false;

        private static string PingArguments = "-n 1 -w {0} -l {3} -i {2} {1} ";

        public ContextManager()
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
                cancelTokenSource.Cancel();
            }
        }

        public void Start()
        {
            IsStarted = true;
            cancelToken = cancelTokenSource.Token;
        }

        private string BuildCommand(string template, IPAddress address, TimeSpan timeout, UInt16 hop, int packetSize)
        {
            return template.Replace("{0}", Math.Round(timeout.TotalSeconds).ToString())
                    .Replace("{1}", hop.ToString())
                    .Replace("{2}", address.ToString())
                    .Replace("{3}", packetSize.ToString());
        }

        /// <summary>
        /// The checks run in a fixed order, so TTL-expired text wins over a latency figure. Output
        /// with neither counts as a timeout, and exactly one outcome is recorded per call.
        /// </summary>
        private void ParseResponse(PacketInformation packetInformation, String results)
        {
            if (results.Contains("TTL expired") == true)
            {
                // The split gives at most three pieces, and the second one, between the first two
                // separators found, is parsed as the replying address.
                string[] ttlSegments = results.Split(new string[] { "From ", ":" }, 3, StringSplitOptions.RemoveEmptyEntries);

                IPAddress Address = IPAddress.Parse(ttlSegments[1]);

                packetInformation.SetDidReplyNow();
                packetInformation.SetReplyAddress(Address);
                return;
            }

            if (results.Contains("time=") == true)
            {
                // The piece between "time=" and the next "ms" is the latency, so "time=12ms" gives
                // 12.
                string[] statisticsSegments = results.Split(new string[] { "time=", "ms" }, 3, StringSplitOptions.RemoveEmptyEntries);

                float latency = float.Parse(statisticsSegments[1]);

                packetInformation.SetLatency(latency);
                packetInformation.SetReplyAddress(packetInformation.TargetAddress);
                return;
            }

            packetInformation.SetDidTimeout();
            return;
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. Requests run strictly one after
        /// another, since each awaits its full process output before the next begins.
        /// </summary>
        public async void SendPackets(params PacketInformation[] packetRequests)
        {
            foreach (var packetInformation in packetRequests)
            {
                try
                {
                    string command = BuildCommand(PingArguments, packetInformation.TargetAddress, packetInformation.Timeout, packetInformation.Hop, packetInformation.PacketSize);

                    // The text before the first space becomes the executable name, and everything
                    // after it becomes the arguments.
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
                    // The send time is stamped just before the process starts, so the measured
                    // span includes process start-up.
                    packetInformation.SetSentNow();
                    p.Start();

                    string line = await p.StandardOutput.ReadToEndAsync();

                    p.Close();

                    ParseResponse(packetInformation, line);

                    if (OnPacketResponse != null)
                    {
                        OnPacketResponse(this, packetInformation);
                    }
                }
                catch (Exception e)
                {
                    // A failure skips only this request, and the loop continues with the remaining
                    // ones.
                    if (ContextException != null)
                    {
                        ContextException(e, MethodEditor.managerMap);
                    }
                }
            }
        }
    }
}
