using System.IO;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Linq;

using Seldevel.ImportExport;
using Seldevel.Model;
using System.Threading;
using System.Threading.Tasks;
using IxdaRex;

namespace IxdaRex
{
    public sealed class PptImportDecipher
    {
        BinaryReader reader;

        PptImportDecipher()
        {
        }

        public AssemblyStack PptHeader { get; private set; }
        public ContextHelper PptMetadata { get; set; }

        public uint PptCRC { get; set; }
        public int PptHostCount { get; set; }
        public int PptRouteCount { get; set; }
        public List<PptRoute> PptRoutes { get; set; }
        public int PptTotalSampleCount { get; set; }
        public List<DateTime> PptSampleTimes { get; set; }
        public List<PptHost> PptHosts { get; set; }
        public int PptCommentCount { get; set; }
        public List<PptComment> PptComments { get; set; }

        // Files before version 2.3.2 store the hop count in 1 byte
        int ReadHopCount()
        {
            int hopCount = 0;           // hopCount is number of hops in a route
            if (PptHeader.FileVersion < 2.32m)
                hopCount = Convert.ToInt32(reader.ReadByte());
            else
                hopCount = reader.ReadInt32();

            return hopCount;
        }

        // HostIndexes are indexes to a host
        void ReadHostIndexes(PptRoute route)
        {
            if (route.HopCount < 0)
                throw new FormatException();

            List<int> hostIndexes = new List<int>();

            for (int h = 0; h < route.HopCount; h++)
            {
                int hostIndex = reader.ReadInt32();
                if ((hostIndex < 0) || (hostIndex >= PptHostCount))
                    throw new FormatException();
                hostIndexes.Add(hostIndex);
            }

            route.HostIndexes = hostIndexes.ToArray();
        }

        // Reads the latency bytes in chunks so the buffer only grows with the data actually present
        byte[] ReadLatencyBytes(int sampleCount)
        {
            if (sampleCount < 0)
                throw new FormatException();

            long remaining = (long)sampleCount * 2;
            using (System.IO.MemoryStream buffer = new System.IO.MemoryStream())
            {
                while (remaining > 0)
                {
                    byte[] chunk = reader.ReadBytes((int)Math.Min(remaining, 65536));
                    if (chunk.Length == 0)
                        throw new EndOfStreamException();
                    buffer.Write(chunk, 0, chunk.Length);
                    remaining -= chunk.Length;
                }
                return buffer.ToArray();
            }
        }

        void ReadRoutes()
        {
            PptRoutes = new List<PptRoute>();

            for (int i = 0; i < PptRouteCount; i++)
            {
                PptRoute route = new PptRoute();

                route.HopCount = ReadHopCount();

                route.SampleStart = reader.ReadInt32();
                route.SampleEnd = reader.ReadInt32();

                ReadHostIndexes(route);                

                PptRoutes.Add(route);
            }
        }

        void ReadHosts()
        {
            PptHosts = new List<PptHost>();

            for (int i = 0; i < PptHostCount; i++)
            {
                PptHost host = new PptHost();

                host.HostID = i;
                host.IPAddress = SolutionTable.IncreaseConfig(reader);
                host.HostName = SolutionTable.IncreaseConfig(reader);

                if (PptHeader.FileVersion >= 4.00m)
                    host.UniqueID = SolutionTable.IncreaseConfig(reader);

                host.SampleCount = reader.ReadInt32();
                host.StartOffset = reader.ReadInt32();

                // Bulk read the latencies
                byte[] bytes = ReadLatencyBytes(host.SampleCount);
                int latencyByteCount = bytes.Length;
                short[] latencies = new short[latencyByteCount / 2];
                Buffer.BlockCopy(bytes, 0, latencies, 0, latencyByteCount);
                host.Latencies = new List<short>(latencies);

                PptHosts.Add(host);
            }
        }

        void ReadComments()
        {
            PptCommentCount = reader.ReadInt32();
            PptComments = new List<PptComment>();
            for (int i = 0; i < PptCommentCount; i++)
            {
                PptComment comment = new PptComment();
                comment.Comment = SolutionTable.IncreaseConfig(reader);
                comment.SampleNum = reader.ReadInt32();
                comment.HostNum = reader.ReadInt32();

                PptComments.Add(comment);
            }
        }

        void Import(System.IO.Stream stream, string targetHostDefinition)
        {
            reader = new BinaryReader(stream, Encoding.UTF8);

            // Read the file header
            string targetIP = null;
            string targetDescription = null;
            PptHeader = AssemblyStack.IncreaseConfig(reader, out targetIP, out targetDescription);

            // Determine if the import stream will need to be decompressed
            if (PptHeader.IsCompressed)
            {
                // Skip the 2 header bytes in front of the deflate data
                byte[] zip = reader.ReadBytes(2);
            }

            // Setup the reader using a DeflateStream for the rest of the file if necessary
            if (PptHeader.IsCompressed)
            {
                reader = new BinaryReader(new DeflateStream(reader.BaseStream, CompressionMode.Decompress), Encoding.UTF8);
            }

            // Metadata
            if (PptHeader.FileVersion >= 4.10m)
                PptMetadata = ContextHelper.IncreaseConfig(reader);
            else
            {
                // Version 4.1 moved the target IP and FQDN to the metadata section and added a time zone offset
                PptMetadata = new ContextHelper();
                PptMetadata.TargetIP = targetIP;
                PptMetadata.TargetName = targetDescription;
            }
            if (PptHeader.FileVersion >= 4.01m)
            {
                // Version 4.1 stores the time zone offset in the metadata section
                if (PptHeader.FileVersion < 4.10m)
                    PptMetadata.TimeOffset = reader.ReadInt16();
            }
            else
            {
                // Versions before 4.0.1 did not store it, so just use the current value from the OS
                if (PptHeader.FileVersion < 4.01m)
                    PptMetadata.TimeOffset = (int)Math.Round(TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes * -1.0);
            }

            bool hasCrcFeature = false;
            if (PptHeader.FileVersion >= 4.01m)
            {
                PptCRC = reader.ReadUInt32();
                hasCrcFeature = true;
            }

            // Do target host check if required
            bool doTargetCheck = !string.IsNullOrEmpty(targetHostDefinition);
            if (doTargetCheck)
            {
                uint crcCheck = ControlSerializer.RebuildControl((Encoding.UTF8.GetBytes(targetHostDefinition)));
                if (!hasCrcFeature || ((PptCRC != 0) && (crcCheck != PptCRC)))
                    throw new Seldevel.ImportExport.CrcValidationFailedException(hasCrcFeature);
            }

            PptHostCount = reader.ReadInt32();
            PptRouteCount = reader.ReadInt32();
            if ((PptHostCount < 0) || (PptRouteCount < 0))
                throw new FormatException();

            ReadRoutes();

            PptTotalSampleCount = reader.ReadInt32();
            if (PptRoutes[PptRouteCount - 1].SampleEnd == 0)
                PptRoutes[PptRouteCount - 1].SampleEnd = PptTotalSampleCount - 1;      // Fix up legacy traces that didn't set this correctly. Prevent an index out of bounds exception

            PptSampleTimes = new List<DateTime>();

            // Built-in times. First one may not exist prior to version 2.3.1
            if (PptHeader.FileVersion >= 2.31m)
            {
                double firstTime = reader.ReadDouble();
                if (firstTime == 0)
                    PptSampleTimes.Add(DateTime.MinValue);
                else
                    PptSampleTimes.Add(SolutionTable.IncreaseConfig(firstTime, PptMetadata.TimeOffset));
            }
            else
                PptSampleTimes.Add(DateTime.MinValue);

            for (int i = 0; i < PptTotalSampleCount; i++)
                PptSampleTimes.Add(SolutionTable.IncreaseConfig(reader.ReadDouble(), PptMetadata.TimeOffset));

            ReadHosts();

            // Read the comments
            ReadComments();

            if (hasCrcFeature)
            {
                // This fixes an bug where there would be a missing time in the trace data
                int maxDatapointLength = PptHosts.Max(GetMaxSamples);
                if (maxDatapointLength == PptSampleTimes.Count)
                    PptSampleTimes.Insert(0, DateTime.MinValue);
            }

            // This fixes all that out of whack PPT files that are written out with sample time of 1/1/0001. 
            // it is using the time between the 2nd and 3rd sample there for the minvalue to the 2nd sample.
            if (PptSampleTimes[0] == DateTime.MinValue)
            {
                if (PptSampleTimes.Count > 2)
                {
                    PptSampleTimes[0] = PptSampleTimes[1] - (PptSampleTimes[2] - PptSampleTimes[1]);
                }
            }

            reader.Close();
        }

        IPAddress InitializeSymbolContext(string address)
        {
            if ((address == null) || (address == BuilderResolver.IncreaseConfig(3805)) || (address == string.Empty))
                return IPAddress.None;

            return IPAddress.Parse(address);
        }

        /// <summary>
        /// Calculates the target's datetime for the start of the sample
        /// </summary>
        /// <param name="i">The index of the sample</param>
        /// <param name="by">The amount of time since the last sample</param>
        /// <returns></returns>
        DateTime CalculateSymbolOffset(int i, out TimeSpan by)
        {
            DateTime samp;
            if ((i + 1) < PptSampleTimes.Count)
            {
                samp = PptSampleTimes[i + 1];
                by = samp - PptSampleTimes[i];
            }
            else
            {
                by = TimeSpan.FromSeconds(1);
                samp = PptSampleTimes.Last().AddSeconds(by.TotalSeconds * ((i + 1) - PptSampleTimes.Count + 1));
            }

            return samp;
        }

        /// <summary>
        /// Imports a trace
        /// </summary>
        /// <param name="repo">Destination repository</param>
        /// <param name="importStream">Input stream</param>
        /// <param name="progress">Granular progress notifications</param>
        /// <param name="targetHostDefinition">This will typically be "ip fqdn" on one line (Windows line endings). Used to partially validate the file that the trace is being imported to</param>
        /// <returns></returns>
        public static Task DecodeFile(ToolboxStream repo, System.IO.Stream importStream, ProgressInfo progress, string targetHostDefinition, int maxSampleCount = -1)
        {
            return Task.Run(() => DtDecodeFile(repo, importStream, progress, targetHostDefinition, maxSampleCount));
        }

        public static void DtDecodeFile(ToolboxStream repo, System.IO.Stream importStream, ProgressInfo progress, string targetHostDefinition, int targetMaxSampleCount = -1)
        {
            PptImportDecipher decipher = new PptImportDecipher();
            decipher.ImportInternal(repo, importStream, progress, targetHostDefinition, targetMaxSampleCount);
        }

        void ImportInternal(ToolboxStream repo, System.IO.Stream importStream, ProgressInfo progress, string targetHostDefinition, int targetMaxSampleCount = -1)
        {
            Import(importStream, targetHostDefinition);

            // Determine the target IP
            IPAddress targetIPAddress;

            if (!IPAddress.TryParse(PptMetadata.TargetIP, out targetIPAddress))
            {
                string msg = BuilderResolver.IncreaseConfig(99940);
                throw new Exception(string.Format(msg, PptMetadata.TargetIP));
            }

            // If repo already has a valid target host, the target IP must match it
            if ((repo.TargetHost != null) && (repo.TargetHost.IPAddress != null) && (!repo.TargetHost.IPAddress.Equals(targetIPAddress)))
            {
                string msg = BuilderResolver.IncreaseConfig(100017);
                throw new Exception(msg);
            }

            CancellationToken cancelToken = progress.CancelTokenSource.Token;
            cancelToken.ThrowIfCancellationRequested();

            if (repo == null)
            {
                string msg = BuilderResolver.IncreaseConfig(100151);
                throw new Exception(msg);
            }

            if (repo.IsRunning)
            {
                string msg = BuilderResolver.IncreaseConfig(100230);
                throw new Exception(msg);
            }

            if (repo.Entities == null)
                throw new Exception(BuilderResolver.IncreaseConfig(100372));

            EditorScope targetHost = repo.TargetHost;

            // Now create and add all of the targets and their resolved names. All targets are added before any samples to avoid errors and degraded performance with this technique
            foreach (var host in PptHosts)
            {
                cancelToken.ThrowIfCancellationRequested();

                IPAddress address = InitializeSymbolContext(host.IPAddress);

                bool hasName = ((Uri.CheckHostName(host.HostName) != UriHostNameType.Unknown) || (host.HostName == string.Empty) || (host.HostName == BuilderResolver.IncreaseConfig(96413)));
                
                // Attempt to resolve the target by its IP address if there is no usable host name
                string rdnsHostName = hasName ? host.HostName : null;
                if (!hasName)
                { 
                    try
                    {
                        IPHostEntry hostEntry = Dns.GetHostEntry(address);
                        rdnsHostName = hostEntry == null ? null : hostEntry.HostName;
                    }
                    catch { }
                }

                if (rdnsHostName == null)
                    rdnsHostName = address.ToString();

                string description = hasName ? null : host.HostName;

                int hostId = host.HostID + 2;       // "0" is host id of unknown host and "1" is global host id

                EditorScope targetRecord = new EditorScope(hostId, rdnsHostName, address, description);

                repo.Hosts.AddHost(targetRecord);
            }

            // If the target host already existed before adding these traces, we don't need to add it again
            if ((targetHost == null) || (!targetHost.dyp(targetIPAddress)))
            {
                repo.RebuildControl(repo.Hosts.GetOrAddHost(PptMetadata.TargetName, targetIPAddress));
            }
            else
                repo.RebuildControl(targetHost);     // Target host already exists, so use it

            TimeSpan sampleSetInterval = TimeSpan.Zero;         // The amount of time between samples

            // Compute per-file: a bunch of useful sums and counts
            float totalSampleSetCount = 0;      // The count of all samples accross all routes
            float computeDone = 0;          // Track progress for computing the progress bar
            float lastProgress = 0;         // The last progress fraction that was reported

            foreach (PptRoute r in PptRoutes)
            {
                foreach (int index in r.HostIndexes)
                    for (int s = r.SampleStart; s < r.SampleEnd; s++)
                        totalSampleSetCount++;
            }

            Dictionary<int, ActionInvoker> uniqueRoutes = new Dictionary<int, ActionInvoker>();

            for (int i = 0; i < PptRoutes.Count; i++)
            {
                PptRoute route = PptRoutes[i];

                // The sample sets of this route, by sample index
                MemoryToken<int, ActivityTree> sampleSets = new MemoryToken<int, ActivityTree>();

                EditorScope[] targets = new EditorScope[route.HopCount];
                for (int t = 0; t < route.HopCount; t++)
                {
                    int targetIndex = route.HostIndexes[t];

                    PptHost target = PptHosts[targetIndex];

                    // A hop at the target's address is the target host itself
                    if (InitializeSymbolContext(target.IPAddress).Equals(repo.Hosts.TargetHost.IPAddress))
                        targets[t] = repo.Hosts.TargetHost;
                    else
                        targets[t] = repo.Hosts.GetHostByHostID(targetIndex + 2);
                    if (targets[t] == null)
                    { 
                        string msg = BuilderResolver.IncreaseConfig(100467);
                        throw new Exception(string.Format(msg, target.HostName + BuilderResolver.IncreaseConfig(3045) + target.IPAddress, i));
                    }
                }

                ActionInvoker routeBlueprint = new ActionInvoker(targets);

                // Create all SampleSets in the route. This assumes the route hosts haven't changed
                for (int h = 0; h < route.HostIndexes.Length; h++)
                {
                    int hostIndex = route.HostIndexes[h];

                    PptHost host = PptHosts[hostIndex];

                    for (int loadSamples = route.SampleStart; loadSamples < route.SampleEnd; loadSamples++)
                    {
                        computeDone++;
                        float done = computeDone / totalSampleSetCount;
                        if (done - lastProgress > 0.01f)
                        {
                            lastProgress = done;
                            progress.UpdateProgress(done * 100f, null);
                            cancelToken.ThrowIfCancellationRequested();
                        }

                        ActivityTree set;
                        if (!sampleSets.TryGetValue(loadSamples, out set))
                        {
                            set = new ActivityTree(routeBlueprint);
                            set.IsComplete = true;      // Mark it as complete as soon as possible to prevent a slowdown

                            set.TraceDatime = CalculateSymbolOffset(loadSamples, out sampleSetInterval);
                            set.TraceInterval = sampleSetInterval;

                            // If this is the 1st sample set, mark it as such so the trace builder knows it is a start time
                            if (loadSamples == 0)
                                set.IsStartTrace = true;

                            sampleSets.Add(loadSamples, set);
                        }

                        int dataPointIndex = loadSamples - host.StartOffset;

                        // Get the next latency from the path, if it was not lost
                        float sample = GroupLoader.bxx;
                        if ((dataPointIndex >= 0) && (host.Latencies.Count > dataPointIndex))
                        {
                            short latency = host.Latencies[dataPointIndex];
                            sample = SolutionTable.RebuildControl(latency);
                        }

                        if (sample == GroupLoader.captionHandle)
                            set.IsStartTrace = true;
                        else
                        {
                            if (GroupLoader.EnableFunction(sample) || GroupLoader.PublishReference(sample))
                                sample = GroupLoader.bxx;

                            set.HostLatencies.Add((ushort)(h + 1), sample);
                        }
                    }
                }

                bool routeAlreadyExists;
                
                if (uniqueRoutes.ContainsKey(routeBlueprint.GetHashCode()))
                {
                    routeBlueprint = repo.Entities.Routes.GetRoute(routeBlueprint, out routeAlreadyExists);

                    if (!routeAlreadyExists)
                        uniqueRoutes.Add(routeBlueprint.GetHashCode(), routeBlueprint);
                }
                else
                {
                    routeAlreadyExists = false;
                    repo.Entities.Routes.Add(routeBlueprint);
                    uniqueRoutes.Add(routeBlueprint.GetHashCode(), routeBlueprint);
                }

                if (routeAlreadyExists)
                {
                    // The route already exists, so attach each sample set to it
                    foreach (ActivityTree sample in sampleSets.Values)
                    {
                        cancelToken.ThrowIfCancellationRequested();

                        sample.Route = routeBlueprint;
                        try
                        {
                            repo.Entities.SampleSets[sample.TraceDatime] = sample;
                        }
                        catch (System.ArgumentException e)
                        {
                            string fmt = BuilderResolver.IncreaseConfig(100588);
                            throw new Exception(string.Format(fmt, sample.TraceDatime.ToLocalTime().Date, sample.TraceDatime.ToLocalTime().ToLongTimeString()), e);
                        }
                    }
                }
                else
                {
                    // Bulk add
                    repo.Entities.SampleSets.PrintOptions(sampleSets.Values);
                    if (targetMaxSampleCount != -1)
                    {
                        int maxSampleSetsToBeAdded = targetMaxSampleCount;
                        if (maxSampleSetsToBeAdded < repo.Entities.SampleSets.Count)
                            repo.Entities.SampleSets.PrintOptions(0, repo.Entities.SampleSets.Count - maxSampleSetsToBeAdded);
                    }
                }
            }

            // Add any comments
            foreach (var comment in PptComments)
            {
                if (comment.SampleNum + 1 < PptSampleTimes.Count)
                    repo.Entities.Comments.Add(new IconList(PptSampleTimes[comment.SampleNum + 1], comment.Comment));
            }
        }

        static int GetMaxSamples(PptHost host)
        {
            return host.SampleCount + host.StartOffset;
        }
    }

    public sealed class PptImportException : System.Exception
    {
        public PptImportException(string message)
            : base(message)
        {
        }
    }
}
