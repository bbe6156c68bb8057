/*
 * Turns a trace archive into the binary trace file on a caller's stream. The static IncreaseConfig
 * runs the private constructor on a thread-pool task while locking the archive's Entities. The
 * constructor builds the header, the JSON context and the sample tables, then writes them in a
 * fixed order. BuildTraces walks the selected traces, adding a hop map per new route through
 * MapHosts and latencies per distinct host occurrence through AppendLatencies. Everything after
 * the header passes through deflate when the header's compressed flag is set.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;

using Seldevel.Model;

using Newtonsoft.Json;

namespace IxdaRex {
    public sealed class NetworkTree {
        private AssemblyStack header;
        private ContextHelper context;

        private uint controlId;
        /// <summary>
        /// Each entry covers a run of consecutive traces sharing one Route object and holds a
        /// hostSeries index per hop.
        /// </summary>
        private List<ResourceDesigner> hostMaps;
        /// <summary>
        /// One time per sample slot, including the extra slot placed before each start trace and
        /// before the first trace.
        /// </summary>
        private double[] sampleTimes;
        /// <summary>
        /// One series per host-and-occurrence key, shared by every map whose route reaches that
        /// key.
        /// </summary>
        private List<ServerAttribute> hostSeries;
        private List<ToolbarTree> sampleComments;

        private NetworkTree(
            ToolboxStream tabArchive,
            System.IO.Stream stream,
            string base64ControlByte,
            PcitureResolver platform,
            string os,
            string build,
            int commentsOffset = -1,
            FunctionHelper pingCollectionInfo = null) {
            // A null or empty control string gives id 0. Otherwise its UTF-8 bytes go through
            // ControlSerializer.RebuildControl and the result is cast to uint.
            controlId = (string.IsNullOrEmpty(base64ControlByte))
                ? 0
                : (uint)ControlSerializer.RebuildControl(Encoding.UTF8.GetBytes(base64ControlByte));

            BuildHeader(tabArchive.Entities);
            BuildContext(tabArchive.Entities, tabArchive.Hosts, platform, os, build);

            // All four tables must be complete before writing starts, because each count is
            // written ahead of its entries.
            BuildData(tabArchive, commentsOffset, pingCollectionInfo);

            // Write
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true);
            // The header is always written uncompressed, since the reader needs IsCompressed
            // before it can decide how to read the rest.
            header.IncreaseConfig(writer);
            System.IO.Compression.DeflateStream deflate = null;
            if (header.IsCompressed) {
                // 0x78 0x9C is a zlib stream header. DeflateStream emits raw deflate data, so
                // these two bytes are written by hand in front of it.
                byte[] zlibMarker = new byte[2];
                zlibMarker[0] = 0x78; zlibMarker[1] = 0x9C;
                writer.Write(zlibMarker);
                // Flushing and disposing the writer puts the header and marker on the stream
                // before any compressed byte. Its leaveOpen flag keeps the stream usable for
                // deflate.
                writer.Flush();
                writer.Dispose();
                deflate = new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Compress, true);
                writer = new BinaryWriter(deflate, Encoding.UTF8, true);
            }

            context.IncreaseConfig(writer);
            writer.Write(controlId);

            // The series count comes before the maps, but the series bodies come only after the
            // sample times.
            writer.Write(hostSeries.Count);
            writer.Write(hostMaps.Count);
            foreach (var h in hostMaps) {
                writer.Write(h.HopCount);
                writer.Write(h.SampleStart);
                writer.Write(h.SampleEnd);

                // Indexes go out as raw memory, four bytes per hop in the machine's byte order.
                byte[] indexBuff = new byte[h.HopCount * sizeof(int)];

                int[] iArr = h.HostIndexes.ToArray();
                Buffer.BlockCopy(iArr, 0, indexBuff, 0, indexBuff.Length);

                writer.Write(indexBuff);
            }

            // The count written is one less than the number of times that follow.
            writer.Write(sampleTimes.Length - 1);

            byte[] timeArr = new byte[sampleTimes.Length * sizeof(double)];
            Buffer.BlockCopy(sampleTimes, 0, timeArr, 0, timeArr.Length);
            writer.Write(timeArr);

            foreach (var s in hostSeries) {
                SolutionTable.IncreaseConfig(writer, s.IPAddress);
                SolutionTable.IncreaseConfig(writer, s.HostName);
                SolutionTable.IncreaseConfig(writer, s.UniqueID);
                writer.Write(s.SampleCount);
                writer.Write(s.StartOffset);

                // Exactly SampleCount shorts are copied, two bytes each. Latencies must hold at
                // least that many, or BlockCopy throws.
                int iBytes = s.SampleCount * sizeof(short);
                byte[] lArr = new byte[iBytes];
                short[] shortArr = s.Latencies.ToArray();
                Buffer.BlockCopy(shortArr, 0, lArr, 0, lArr.Length);

                writer.Write(lArr);
            }

            writer.Write(sampleComments.Count);
            foreach (var c in sampleComments) {
                SolutionTable.IncreaseConfig(writer, c.Comment);
                writer.Write(c.SampleNum);
                writer.Write(c.HostNum);
            }

            // Disposing the writer leaves deflate open. Disposing deflate then pushes out the
            // remaining compressed data, and the caller's stream stays open.
            writer.Flush();
            writer.Dispose();
            if (deflate != null) (deflate as IDisposable).Dispose();
        }

        public static Task IncreaseConfig(
            ToolboxStream tabArchive,
            System.IO.Stream stream,
            string base64ControlByte,
            PcitureResolver platform,
            string os,
            string build,
            int commentsOffset = -1,
            FunctionHelper pingCollectionInfo = null) {
            // The task completes once the file is fully written, and any exception from building
            // or writing ends it with that exception. The lock excludes other code locking the
            // same Entities object while the archive is read.
            return Task.Run(() => {
                lock (tabArchive.Entities) {
                    new NetworkTree(
                        tabArchive,
                        stream,
                        base64ControlByte,
                        platform,
                        os,
                        build,
                        commentsOffset,
                        pingCollectionInfo);
                }
            });
        }

        private void BuildHeader(ConnectionList traceData) {
            header = new AssemblyStack();
            header.FileId = 0xFF;
            header.HeaderString = BuilderResolver.IncreaseConfig(100730);
            // 4.10m equals AssemblyStack.nameAvailable, so the header carries no name strings,
            // matching what AssemblyStack writes.
            header.FileVersion = 4.10m;
            header.IsCompressed = true;
        }

        private void BuildContext(ConnectionList traceData, Hosts hosts, PcitureResolver platform, string os, string build) {
            DateTime now = DateTime.Now;

            // Metadata
            context = new ContextHelper();
            context.Version = 1.00m;
            context.Platform = platform;
            context.OS = os;
            context.Build = build;
            context.OriginalTarget = hosts.TargetHost.AliasName;
            context.TargetIP = hosts.TargetHost.IPAddress.ToString();
            context.TargetName = hosts.TargetHost.HostName;
            // Built from the standard offset in hours, which ignores daylight saving. The text is
            // passed through a BuilderResolver replacement before ConfigSet formats it.
            context.TimeZone = ConfigSet.IncreaseConfig(BuilderResolver.IncreaseConfig(100779), TimeZoneInfo.Local.BaseUtcOffset.TotalHours.ToString().Replace(BuilderResolver.IncreaseConfig(8025), BuilderResolver.IncreaseConfig(78253)));
            // Unlike TimeZone, this uses the offset in effect now, so daylight saving is included.
            context.TimeOffset = (short)TimeZone.CurrentTimeZone.GetUtcOffset(now).TotalMinutes;
            // SolutionTable converts the UTC time to local time before counting days.
            context.TimeOfSave = SolutionTable.IncreaseConfig(DateTime.UtcNow);
        }

        private string FormatAddress(IPAddress address) {
            // When PackageResolver's check holds, a fixed BuilderResolver string replaces the
            // address text.
            if (PackageResolver.IncreaseConfig(address)) return BuilderResolver.IncreaseConfig(3805);
            return address.ToString();
        }

        private void BuildData(ToolboxStream tabArchive, int commentsOffset = -1, FunctionHelper pos = null) {
            sampleComments = new List<ToolbarTree>();
            hostSeries = new List<ServerAttribute>();
            hostMaps = new List<ResourceDesigner>();
            IEnumerable<ActivityTree> e = (TreeNodeToken.IncreaseConfig(pos, StoreEditor.managerMap))
                ? tabArchive.IncreaseConfig(pos)
                : tabArchive.IncreaseConfig(commentsOffset);

            int len = e.Count();
            // An empty selection throws FormTable before any table is built.
            if (len == 0) throw new FormTable(BuilderResolver.IncreaseConfig(100786));
            // One time per trace, plus one per start trace, plus one for the first trace if it is
            // not a start trace. For example, five traces, all complete, where the first and third
            // are start traces give 5 + 2 = 7 times. BuildTraces fills slots 0 through 6.
            // Incomplete traces are counted here but skipped by BuildTraces, so their slots stay
            // 0.0.
            int times = len + e.Count(t => t.IsStartTrace);
            if (!e.First().IsStartTrace) times++;

            sampleTimes = new double[times];

            BuildTraces(tabArchive, e);
            BuildComments(tabArchive);
        }

        private void BuildComments(ToolboxStream tabArchive) {
            IconList comment;

            using (var comments = tabArchive.Entities.Comments.GetEnumerator()) {
                while (comments.MoveNext()) {
                    comment = comments.Current;
                    ToolbarTree sComment = new ToolbarTree();
                    // A negative result becomes its bitwise complement, so every comment gets a
                    // non-negative index. For example, -3 becomes 2.
                    int sample = tabArchive.Entities.SampleSets.PrintOptions(comment.Date);
                    if (sample < 0) sample = ~sample;

                    sComment.SampleNum = sample;
                    sComment.Comment = comment.Contents;
                    sampleComments.Add(sComment);
                }
            }
        }

        private void BuildTraces(ToolboxStream tabArchive, IEnumerable<ActivityTree> traces) {
            // Keys persist across all traces, so a host occurrence seen on several routes keeps
            // one series.
            Dictionary<string, int> hostKeys = new Dictionary<string, int>(tabArchive.Hosts.Count);
            ActivityTree lastTrace = null;
            ResourceDesigner lastMap = null;
            int tracesProcessed = 0, timesProcessed = 0;

            foreach (ActivityTree trace in traces) {
                if (!trace.IsComplete) continue;

                // Routes are compared by reference, so a different Route object with the same hops
                // still starts a new map.
                bool sameRoute = lastTrace != null && object.ReferenceEquals(trace.Route, lastTrace.Route);

                if (!sameRoute) {
                    ushort len = trace.Route.Hosts.LastHopNumber;

                    lastMap = new ResourceDesigner {
                        SampleStart = tracesProcessed,
                        HopCount = trace.Route.Hosts.LastHopNumber,
                        HostIndexes = new int[len]
                    };
                    hostMaps.Add(lastMap);

                    MapHosts(tabArchive, trace, tracesProcessed, hostKeys, tabArchive.Entities, lastMap, len);
                }

                // A start trace, or the first trace, first takes a slot for the time DomainQueue
                // derives from its date and interval. After the first sample, this also skips a
                // sample position. For example, start traces at the first and second positions
                // give times at slots 0–3 and samples at positions 0 and 2, leaving a break at 1.
                if (trace.IsStartTrace || timesProcessed == 0) {
                    // Append previous cycle's time, and the trace base time.
                    sampleTimes[timesProcessed] = SolutionTable.IncreaseConfig(DomainQueue.IncreaseConfig(trace.TraceDatime, trace.TraceInterval));
                    timesProcessed++;
                    // ...but only if necessary
                    if (tracesProcessed != 0) tracesProcessed++;
                }

                // Proper index for map is post-increased
                lastMap.SampleEnd = tracesProcessed + 1;

                sampleTimes[timesProcessed] = SolutionTable.IncreaseConfig(trace.TraceDatime);
                timesProcessed++;

                tracesProcessed++;

                // Append data normally
                AppendLatencies(trace, tracesProcessed, hostKeys, tabArchive.Entities, tabArchive.Hosts);

                lastTrace = trace;
            }
        }

        private void MapHosts(
            ToolboxStream tabArchive,
            ActivityTree trace,
            int tracesProcessed,
            Dictionary<string, int> hostKeys,
            ConnectionList db,
            ResourceDesigner map,
            ushort hopCount) {
            // Counts how many times each host has appeared so far on this route. For example, a
            // host at hops 3 and 5 gets occurrence numbers 1 and 2, and so two separate series.
            Dictionary<EditorScope, int> hostMatches = new Dictionary<EditorScope, int>();
            for (int j = 0; j < hopCount; j++) {

                // Filling out host
                string hostKey = string.Empty;

                EditorScope host;

                // Hop numbers are one-based, while HostIndexes is zero-based. An unreported hop
                // maps to the archive's EmptyHost.
                if (!trace.Route.Hosts.TryGetHost((ushort)(j + 1), out host)) {
                    // If no host, we'll just insert a null placeholder.
                    host = tabArchive.Hosts.EmptyHost;
                }

                int matchingHosts;

                if (hostMatches.TryGetValue(host, out matchingHosts)) {
                    matchingHosts++;
                } else {
                    matchingHosts = 1;
                }

                hostMatches[host] = matchingHosts;

                hostKey = string.Concat(host.HostID, BuilderResolver.IncreaseConfig(52443), matchingHosts);

                int hIndex;
                if (!hostKeys.TryGetValue(hostKey, out hIndex)) {
                    // The id joins a BuilderResolver prefix, the hex of HostID's bytes and the hex
                    // of tabArchive's hash code. Each hex part has a BuilderResolver string
                    // removed.
                    string uuid = BuilderResolver.IncreaseConfig(100855) + BitConverter.ToString(BitConverter.GetBytes(host.HostID)).Replace(BuilderResolver.IncreaseConfig(3805), string.Empty) + BuilderResolver.IncreaseConfig(3805) + BitConverter.ToString(BitConverter.GetBytes(tabArchive.GetHashCode())).Replace(BuilderResolver.IncreaseConfig(3805), string.Empty);

                    // New series are appended, so the index is the count before the add.
                    hIndex = hostSeries.Count;

                    hostKeys.Add(hostKey, hIndex);

                    // A new series starts at the current map's SampleStart. PackageResolver's
                    // check blanks the name, as it replaces the address in FormatAddress.
                    ServerAttribute hmap = new ServerAttribute {
                        IPAddress = FormatAddress(host.IPAddress),
                        HostName = (PackageResolver.IncreaseConfig(host.IPAddress)) ? string.Empty : host.PreferredName,
                        UniqueID = uuid,
                        StartOffset = tracesProcessed,
                        Latencies = new List<short>(tracesProcessed)
                    };

                    hostSeries.Add(hmap);
                }

                map.HostIndexes[j] = hIndex;
            }
        }

        private void AppendLatencies(ActivityTree trace, int tracesProcessed, Dictionary<string, int> hostKeys, ConnectionList db, Hosts hosts) {
            // Occurrence numbers must be counted as MapHosts counted them, or the key lookup below
            // misses.
            Dictionary<EditorScope, int> hostMatches = new Dictionary<EditorScope, int>();
            foreach (var kvp in trace.Route.Hosts) {
                ushort hostNumber = kvp.Key;
                EditorScope host = kvp.Value;

                // Filling out host
                string hostKey = string.Empty;

                int matchingHosts = 0;

                if (hostMatches.TryGetValue(host, out matchingHosts)) {
                    matchingHosts++;
                } else {
                    matchingHosts = 1;
                }

                hostMatches[host] = matchingHosts;

                hostKey = string.Concat(host.HostID, BuilderResolver.IncreaseConfig(52443), matchingHosts);

                float lat;
                // A hop with no measured latency is stored as GroupLoader.categoryInstance, which
                // SolutionTable encodes as a reserved code.
                if (!trace.HostLatencies.TryGetValue(hostNumber, out lat)) {
                    lat = GroupLoader.categoryInstance;
                }

                // This throws KeyNotFoundException if MapHosts never created the key.
                ServerAttribute hmap = hostSeries[hostKeys[hostKey]];

                // The series already reaches this position. That is tolerated only for EmptyHost;
                // any other host throws FormTable.
                if ((hmap.SampleCount + hmap.StartOffset) >= tracesProcessed) {
                    if (!object.ReferenceEquals(host, hosts.EmptyHost)) throw new FormTable(BuilderResolver.IncreaseConfig(100864));
                    continue;
                }

                // At a start trace after the first, the skipped position gets
                // GroupLoader.captionHandle before this trace's own latency is added.
                if (trace.IsStartTrace && tracesProcessed > 2) {
                    hmap.IncreaseConfig(tracesProcessed - 2, SolutionTable.PackageContext.captionHandle);

                    hmap.Latencies.Add(SolutionTable.IncreaseConfig(GroupLoader.captionHandle));
                    hmap.SampleCount++;
                } else {
                    hmap.IncreaseConfig(tracesProcessed - 1, SolutionTable.PackageContext.captionHandle);
                }

                hmap.Latencies.Add(SolutionTable.IncreaseConfig(lat));
                hmap.SampleCount++;
            }
        }
    }
}
