using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Seldevel.Controller;
using Seldevel.Model;
using Xunit;

namespace IxdaRex.Tests
{
    public class EngineTests
    {
        static readonly DateTime T0 = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);

        // Trace of 127.0.0.1 below the collector (whose constructor reads a hidden string): the
        // route builder sends one trace through the send loop to the engine's own raw packet
        // generator, which answers every probe from 127.0.0.1, and the finished sample lands in
        // the sample store.
        [Fact]
        public void TraceOfLoopbackEndsAsOneCompleteSampleAtTheTarget()
        {
            var sender = new SymbolSettings(() => { });
            TemplateHelper generator = sender.dzp();
            generator.PacketMode = packet =>
            {
                packet.SetReplyAddress(IPAddress.Loopback);
                packet.SetLatency(0.5f);
                generator.SendPacket(packet);
            };
            var store = new ConnectionList();
            var hosts = new Hosts();
            var target = new EditorScope("localhost", IPAddress.Loopback);
            hosts.SetTargetHost(target);
            var settings = new CollectorSettings { PingTypeID = "SeldevelPg.Raw" };
            var route = new CommandService(store, hosts, sender, "c1", TimeSpan.FromSeconds(1), () => settings, CancellationToken.None);
            sender.IncreaseConfig("c1", new XmlFileInfo { PacketResponseCallback = route.ProcessPacket });
            var done = new ManualResetEventSlim();
            route.TraceCompleted += (s, trace) => done.Set();
            route.Stop();

            route.RunTrace(TimeSpan.Zero, true, DateTime.UtcNow);

            Assert.True(done.Wait(TimeSpan.FromSeconds(20)));
            ActivityTree sample = Assert.Single(store.SampleSets.Values);
            Assert.True(sample.IsComplete);
            Assert.Same(target, sample.Route.Hosts.LastHost);
            Assert.True(sample.TryGetLatency(target, out float latency));
            Assert.Equal(0.5f, latency);
            sender.Dispose();
        }

        // Samples and statistics: the sample store keeps samples ordered by time, moves a sample
        // that arrives at an occupied time one tick later, and finds ranges by binary search.
        [Fact]
        public void SampleStoreOrdersSamplesAndFindsRanges()
        {
            var a = new EditorScope(1, "a", IPAddress.Parse("10.0.0.1"));
            var b = new EditorScope(2, "b", IPAddress.Parse("10.0.0.2"));
            var route = new ActionInvoker(new[] { a, b });
            var store = new ConnectionList();
            var first = new ActivityTree(1, false, T0, TimeSpan.FromSeconds(1), route);
            var second = new ActivityTree(2, false, T0, TimeSpan.FromSeconds(1), route);
            var third = new ActivityTree(3, false, T0.AddSeconds(2), TimeSpan.FromSeconds(1), route);
            store.SampleSets.PrintOptions(first);
            store.SampleSets.PrintOptions(third);
            store.SampleSets.PrintOptions(second);

            Assert.Equal(T0.AddTicks(1), second.TraceDatime);
            Assert.Equal(new[] { first, second, third }, store.SampleSets.Values);
            Assert.Equal(1, store.SampleSets.PrintOptions(T0.AddTicks(1)));
            Assert.Equal(~2, store.SampleSets.PrintOptions(T0.AddSeconds(1)));
            store.SampleSets.DisposeCommand(T0.AddSeconds(1), T0.AddSeconds(5), out int start, out int end);
            Assert.Equal(2, start);
            Assert.Equal(2, end);
            Assert.Equal(T0, store.get_IncreaseConfig());
            Assert.Equal(T0.AddSeconds(2), store.NewestSampleLoadedTo);
        }

        // A start sample that still runs past the end of the range is left out of it.
        [Fact]
        public void RangeLeavesOutAStartSampleRunningPastItsEnd()
        {
            var route = new ActionInvoker(new[] { new EditorScope(1, "a", IPAddress.Parse("10.0.0.1")) });
            var store = new ConnectionList();
            store.SampleSets.PrintOptions(new ActivityTree(1, false, T0, TimeSpan.FromSeconds(1), route));
            store.SampleSets.PrintOptions(new ActivityTree(2, true, T0.AddSeconds(10), TimeSpan.FromSeconds(5), route));

            store.SampleSets.DisposeCommand(T0, T0.AddSeconds(12), out int start, out int end);

            Assert.Equal(0, start);
            Assert.Equal(0, end);
        }

        // A latency is read through the route by host ID: a host that is not on the route has none.
        [Fact]
        public void SampleLatencyIsFoundThroughTheRoute()
        {
            var a = new EditorScope(1, "a", IPAddress.Parse("10.0.0.1"));
            var other = new EditorScope(9, "x", IPAddress.Parse("10.0.0.9"));
            var sample = new ActivityTree(1, false, T0, TimeSpan.FromSeconds(1), new ActionInvoker(new[] { a }));
            sample.HostLatencies[1] = 12.5f;

            Assert.True(sample.TryGetLatency(a, out float latency));
            Assert.Equal(12.5f, latency);
            Assert.False(sample.TryGetLatency(other, out _));
        }

        // Routes match when they agree hop by hop; a hop with no reply address matches anything.
        [Fact]
        public void RoutesMatchOverHopsWithoutReply()
        {
            var a = new EditorScope(1, "a", IPAddress.Parse("10.0.0.1"));
            var none = new EditorScope(2, null, IPAddress.None);
            var b = new EditorScope(3, "b", IPAddress.Parse("10.0.0.2"));
            var c = new EditorScope(4, "c", IPAddress.Parse("10.0.0.3"));

            Assert.True(new RouteHosts(new[] { a, none }).Matches(new RouteHosts(new[] { a, b })));
            Assert.False(new RouteHosts(new[] { a, c }).Matches(new RouteHosts(new[] { a, b })));
        }

        // Export text: the CSV writer puts values of a row one space apart, starts each new row on
        // its own line and writes the text to the stream as UTF-8.
        [Fact]
        public void CsvWriterWritesRowsToTheStream()
        {
            var csv = new DeviceInvoker();
            csv.IncreaseConfig("1");
            csv.RebuildControl("10.0.0.1");
            csv.RebuildControl("12.50");
            csv.IncreaseConfig("2");
            var stream = new System.IO.MemoryStream();

            csv.IncreaseConfig(stream);

            Assert.Equal("1 10.0.0.1 12.50" + Environment.NewLine + "2", Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF'));
        }

        // The CSV export covers the whole session when no focus range is given; focus ranges are
        // equal by their ends.
        [Fact]
        public void FocusRangesAreEqualByTheirEnds()
        {
            var range = new FunctionHelper { Start = 1, End = 2 };

            Assert.False(FunctionHelper.RebuildControl(range, null));
            Assert.True(FunctionHelper.RebuildControl(null, null));
            Assert.True(FunctionHelper.RebuildControl(range, new FunctionHelper { Start = 1, End = 2 }));
            Assert.True(FunctionHelper.CopyResource(range, new FunctionHelper { Start = 1, End = 3 }));
        }

        // Sample sets (.pp2): a file is tied to a machine by the CRC-32 of its text.
        [Fact]
        public void SampleSetLockUsesCrc32()
        {
            Assert.Equal(0xCBF43926u, ControlSerializer.RebuildControl(Encoding.ASCII.GetBytes("123456789")));
            Assert.Equal(0u, ControlSerializer.RebuildControl(new byte[0]));
        }

        // Sample sets (.pp2): latencies are stored as whole milliseconds in a short, with reserved
        // codes for a lost reply and for the filler of a trace start; times as days with an offset.
        [Fact]
        public void SampleSetValuesSurviveTheirFileForm()
        {
            Assert.Equal(13f, SolutionTable.RebuildControl(SolutionTable.IncreaseConfig(12.6f)));
            Assert.Equal(0f, SolutionTable.RebuildControl(SolutionTable.IncreaseConfig(-3f)));
            Assert.Equal(GroupLoader.bxx, SolutionTable.RebuildControl(SolutionTable.IncreaseConfig(GroupLoader.bxx)));
            Assert.Equal(GroupLoader.captionHandle, SolutionTable.RebuildControl(SolutionTable.IncreaseConfig(GroupLoader.captionHandle)));
            int offset = (int)TimeZoneInfo.Local.GetUtcOffset(T0).TotalMinutes;
            DateTime back = SolutionTable.IncreaseConfig(SolutionTable.IncreaseConfig(T0), offset);
            Assert.True(Math.Abs((back - T0).TotalMilliseconds) < 1);
        }
    }
}
