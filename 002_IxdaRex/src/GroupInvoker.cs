/*
 * Reads a binary trace file into memory and merges it into an open trace database. The file may be
 * deflate-compressed. ReadFile fills the Ppt* properties in the order the file lays them out:
 * header, target metadata, time offset, CRC, host and route counts, routes, sample times, hosts
 * with their 16-bit latencies, and comments. The reader field is shared by the Read* helpers.
 * Import then checks the target IP and the database state, and registers each host. It builds one
 * sample object per sample index for each route, merges those samples into activeFile.Entities,
 * and finally adds the comments. Each call to eyt parses into a fresh instance, so no state
 * carries from one import to the next.
 */
using Seldevel.Model;
using Seldevel.ImportExport;
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Seldevel.Model.Collections;
using Priority_Queue;

namespace IxdaRex {
public sealed class GroupInvoker {
/// <summary>
/// ReadFile first sets this reader and may then swap it for a decompressing reader, so every Read*
/// helper below is only valid after ReadFile has set it.
/// </summary>
private BinaryReader reader;
private GroupInvoker() {}
public ActionToken PptHeader { get; private set; }
public GroupFactory PptMetadata { get; set; }
public UInt32 PptCRC { get; set; }
public Int32 PptHostCount { get; set; }
public Int32 PptRouteCount { get; set; }
public List<WindowDesigner> PptRoutes { get; set; }
public Int32 PptTotalSampleCount { get; set; }
public List<DateTime> PptSampleTimes { get; set; }
public List<ReferenceAttribute> PptHosts { get; set; }
public Int32 PptCommentCount { get; set; }
public List<SolutionManager> PptComments { get; set; }
/// <summary>
/// The hop count's width depends on the file version. When the version test against 2.32 holds, it
/// is one byte (0–255); otherwise it is a signed 32-bit value, which can be negative.
/// </summary>
private int ReadHopCount() {
	int result = 0;
	if (StreamDictionary.ReplaceRegistry(PptHeader.FileVersion, 2.32m))
	{
		result = Convert.ToInt32(reader.ReadByte());
	}
	else
	{
		result = reader.ReadInt32();
	}
	return result;
}
/// <summary>
/// Reads HopCount 32-bit indexes and checks each one against PptHostCount, so the host count must
/// be read before ReadRoutes runs. For example, HopCount 3 means three Int32 reads. A hop count of
/// 0 reads nothing and leaves an array of length 0.
/// </summary>
private void ReadHostIndexes(WindowDesigner pptRoute) {
	if (pptRoute.HopCount < 0)
	{
		throw new InvalidDataException("Invalid hop count in route data.");
	}
	var indexes = new List<int>();
	for (int index0 = 0; index0 < pptRoute.HopCount; ++index0)
	{
		var hostIndex = reader.ReadInt32();
		if (hostIndex < 0 || hostIndex >= PptHostCount)
		{
			throw new InvalidDataException("Invalid host index in route data.");
		}
		indexes.Add(hostIndex);
	}
	pptRoute.HostIndexes = DiskOptions.ReplaceRegistry(pptRoute.HopCount);
	for (int index0 = 0; index0 < indexes.Count; ++index0)
	{
		pptRoute.HostIndexes[index0] = indexes[index0];
	}
}
/// <summary>
/// ReadBytes can return fewer bytes than asked for, for example from a DeflateStream. The loop
/// therefore collects chunks of at most 81920 bytes until count is reached, and throws if a read
/// returns nothing. A count of 0 returns an empty array without reading.
/// </summary>
private byte[] ReadExactBytes(int count) {
	using (var buffer = new MemoryStream())
	{
		while (buffer.Length < count)
		{
			var chunk = reader.ReadBytes((int)Math.Min(count - buffer.Length, 81920));
			if (chunk.Length == 0)
			{
				throw new EndOfStreamException();
			}
			buffer.Write(chunk, 0, chunk.Length);
		}
		return buffer.ToArray();
	}
}
/// <summary>
/// Each route record is laid out as hop count, sample start, sample end, then its host indexes, and
/// these reads must keep that order.
/// </summary>
private void ReadRoutes() {
	PptRoutes = new List<WindowDesigner>();
	for (var i = 0; i < PptRouteCount; ++i)
	{
		var route = new WindowDesigner();
		route.HopCount = ReadHopCount();
		route.SampleStart = reader.ReadInt32();
		route.SampleEnd = reader.ReadInt32();
		ReadHostIndexes(route);
		PptRoutes.Add(route);
	}
}
/// <summary>
/// HostID is the zero-based position in the file. Import adds 2 to it when creating hosts and when
/// looking them up again. The unique ID field is present only when the version test against 4.00
/// holds.
/// </summary>
private void ReadHosts() {
	PptHosts = new List<ReferenceAttribute>();
	for (var i = 0; i < PptHostCount; ++i)
	{
		var host = new ReferenceAttribute();
		host.HostID = i;
		host.IPAddress = PaneDictionary.ReplaceRegistry(reader);
		host.HostName = PaneDictionary.ReplaceRegistry(reader);
		if (DeploymentSettings.ReplaceRegistry(PptHeader.FileVersion, 4.00m))
		{
			host.UniqueID = PaneDictionary.ReplaceRegistry(reader);
		}
		host.SampleCount = reader.ReadInt32();
		host.StartOffset = reader.ReadInt32();
		// This bound keeps SampleCount * 2 from overflowing. The largest accepted value,
		// 1073741823, gives 2147483646 bytes.
		if (host.SampleCount < 0 || host.SampleCount > Int32.MaxValue / sizeof(Int16))
		{
			throw new InvalidDataException("Invalid sample count in host data.");
		}
		var byteCount = host.SampleCount * sizeof(Int16);
		var bytes = ReadExactBytes(byteCount);
		var converted = ComponentConverter.ReplaceRegistry(host.SampleCount);
		// The raw bytes are block-copied, so latencies are read in the machine's byte order. For
		// example, 5 samples take 10 bytes.
		Buffer.BlockCopy(bytes, 0, converted, 0, byteCount);
		host.Latencies = new List<Int16>(converted);
		PptHosts.Add(host);
	}
}
private void ReadComments() {
	PptCommentCount = reader.ReadInt32();
	PptComments = new List<SolutionManager>();
	for (var i = 0; i < PptCommentCount; ++i)
	{
		var comment = new SolutionManager();
		comment.Comment = PaneDictionary.ReplaceRegistry(reader);
		comment.SampleNum = reader.ReadInt32();
		comment.HostNum = reader.ReadInt32();
		PptComments.Add(comment);
	}
}
/// <summary>
/// The order of reads here must match the file layout exactly, because every field is read
/// sequentially from one stream.
/// </summary>
private void ReadFile(Stream fileStream, string hostIP) {
	reader = new BinaryReader(fileStream, Encoding.UTF8);
	// try to read the file header
	string targetIP, targetHost;
	// targetIP and targetHost from the header are used only when the file has no metadata block.
	PptHeader = ActionToken.ReplaceRegistry(reader, out targetIP, out targetHost);
	// if the file is compressed, skip the 2 byte flags
	if (PptHeader.IsCompressed)
	{
		// DeflateStream reads raw deflate data, so these two bytes must be consumed before the
		// stream is wrapped. Once it is wrapped, the replaced reader serves every later read with
		// decompressed data.
		reader.ReadBytes(2);
	}
	// if the file is compressed, set up a deflate stream
	if (PptHeader.IsCompressed)
	{
		reader = new BinaryReader(new DeflateStream(reader.BaseStream, CompressionMode.Decompress), Encoding.UTF8);
	}
	// get target host info
	if (DeploymentSettings.ReplaceRegistry(PptHeader.FileVersion, 4.10m))
	{
		PptMetadata = GroupFactory.ReplaceRegistry(reader);
	}
	else
	{
		PptMetadata = new GroupFactory();
		PptMetadata.TargetIP = targetIP;
		PptMetadata.TargetName = targetHost;
	}
	// apply time zone data
	if (DeploymentSettings.ReplaceRegistry(PptHeader.FileVersion, 4.01m))
	{
		// The offset is read as Int16 only when both version tests hold. In the else-if branch,
		// the offset is taken from the local zone's base offset in minutes with its sign flipped,
		// so UTC+2 gives -120.
		if (StreamDictionary.ReplaceRegistry(PptHeader.FileVersion, 4.10m))
		{
			PptMetadata.TimeOffset = reader.ReadInt16();
		}
	}
	else if (StreamDictionary.ReplaceRegistry(PptHeader.FileVersion, 4.01m))
	{
		PptMetadata.TimeOffset = (int)Math.Round(
			TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes * -1);
	}
	// read or calculate CRC
	var hasCrc = false;
	if (DeploymentSettings.ReplaceRegistry(PptHeader.FileVersion, 4.01m))
	{
		PptCRC = reader.ReadUInt32();
		hasCrc = true;
	}
	// The CRC check runs only when hostIP is non-empty, and it is computed over hostIP's UTF-8
	// bytes. It fails when the file has no CRC, or when the stored CRC is non-zero and differs; a
	// stored value of 0 accepts any host.
	var validateCrc = !String.IsNullOrEmpty(hostIP);
	if (validateCrc)
	{
		var calcCrc = Database.JoinNode(Encoding.UTF8.GetBytes(hostIP));
		if (!hasCrc || (PptCRC != 0 && calcCrc != PptCRC))
		{
			throw new CrcValidationFailedException(hasCrc);
		}
	}
	// get host and route counts
	PptHostCount = reader.ReadInt32();
	PptRouteCount = reader.ReadInt32();
	// At least one route is required, because the last route is indexed right after ReadRoutes. A
	// host count of zero is allowed.
	if (PptHostCount < 0 || PptRouteCount < 1)
	{
		throw new InvalidDataException("Invalid host or route count.");
	}
	// read routes and hosts
	ReadRoutes();
	PptTotalSampleCount = reader.ReadInt32();
	// A last route whose SampleEnd is 0 is given the final sample index. For example, with 100
	// samples it becomes 99.
	if (PptRoutes[PptRouteCount - 1].SampleEnd == 0)
	{
		PptRoutes[PptRouteCount - 1].SampleEnd = PptTotalSampleCount - 1;
	}
	// The list holds a leading start-time entry followed by one time per sample, so sample k's
	// time sits at index k+1. GetSampleTime and the comment import both rely on this.
	PptSampleTimes = new List<DateTime>();
	if (DeploymentSettings.ReplaceRegistry(PptHeader.FileVersion, 2.31m))
	{
		var unixStratTime = reader.ReadDouble();
		if (Equals(unixStratTime, 0.0))
		{
			// trace start time wasn't recorded for first sample
			PptSampleTimes.Add(DateTime.MinValue);
		}
		else
		{
			PptSampleTimes.Add(PaneDictionary.ReplaceRegistry(unixStratTime, PptMetadata.TimeOffset));
		}
	}
	else
	{
		// older files assume that the 1st sample was the beginning of the trace
		PptSampleTimes.Add(DateTime.MinValue);
	}
	for (var i = 0; i < PptTotalSampleCount; ++i)
	{
		PptSampleTimes.Add(PaneDictionary.ReplaceRegistry(reader.ReadDouble(), PptMetadata.TimeOffset));
	}
	ReadHosts();
	ReadComments();
	if (hasCrc)
	{
		// add an extra start time if the host data exceeds the sample times
		var maxSample = PptHosts.Max(h => GetSampleEnd(h));
		// When the furthest host sample end equals the list length, a second placeholder is put at
		// the front, which shifts every sample time one index later.
		if (maxSample == PptSampleTimes.Count)
		{
			PptSampleTimes.Insert(0, DateTime.MinValue);
		}
	}
	// if the first data point's datetime is min value, try to approx a value
	if (PptSampleTimes[0] == DateTime.MinValue)
	{
		// The start time is extrapolated back by one interval, so 10:00:05 and 10:00:10 give
		// 10:00:00. With two or fewer entries it stays MinValue.
		if (PptSampleTimes.Count > 2)
		{
			PptSampleTimes[0] = PptSampleTimes[1].Subtract(
				PptSampleTimes[2].Subtract(PptSampleTimes[1]));
		}
	}
	// Disposing the reader also closes the underlying stream, including the caller's stream,
	// because neither wrapper was opened with leaveOpen.
	reader.Dispose();
}
/// <summary>
/// Null, empty, or the ContextTree value all give IPAddress.None. Any other text goes to
/// IPAddress.Parse, which throws FormatException when the text is malformed.
/// </summary>
private IPAddress ParseIPAddress(string hostIP) {
	if (hostIP != null)
	{
		if (!Equals(hostIP, ContextTree.ReplaceRegistry(2235)))
		{
			if (!Equals(hostIP, string.Empty))
			{
				return IPAddress.Parse(hostIP);
			}
		}
	}
	return IPAddress.None;
}
/// <summary>
/// Returns the time at list index sampleIndex+1, along with the gap from the previous entry. Past
/// the end of the list it assumes 1-second spacing from the last entry. For example, with Count 10,
/// sampleIndex 9 gives last+1s and sampleIndex 10 gives last+2s.
/// </summary>
private DateTime GetSampleTime(int sampleIndex, out TimeSpan interval) {
	DateTime currSampleDatetime;
	var nextIndex = sampleIndex + 1;
	if (nextIndex < PptSampleTimes.Count)
	{
		currSampleDatetime = PptSampleTimes[sampleIndex + 1];
		interval = currSampleDatetime.Subtract(PptSampleTimes[sampleIndex]);
	}
	else
	{
		interval = TimeSpan.FromSeconds(1);
		var lastSampleTimes = PptSampleTimes.Last();
		// calculate interval times for extra sample
		currSampleDatetime = lastSampleTimes
			.AddSeconds((interval.TotalSeconds * (nextIndex - PptSampleTimes.Count + 1)));
	}
	return currSampleDatetime;
}
public static Task ReplaceRegistry(
	SymbolSerializer activeFile,
	Stream valueStream,
	ProgressInfo progressInfo,
	string hostIP,
	int maxSample = -1)
{
	// Runs the import on the thread pool, and any exception surfaces through the returned Task.
	return Task.Run(() => eyt(activeFile, valueStream, progressInfo, hostIP, maxSample));
}
public static void eyt(
	SymbolSerializer activeFile,
	Stream valueStream,
	ProgressInfo progressInfo,
	string hostIP,
	int maxSample = -1)
{
	var pptFile = new GroupInvoker();
	pptFile.Import(activeFile, valueStream, progressInfo, hostIP, maxSample);
}
private void Import(
	SymbolSerializer activeFile,
	Stream valueStream,
	ProgressInfo progressInfo,
	string hostIP,
	int maxSample = -1)
{
	ReadFile(valueStream, hostIP);
	// check if PPT file hostIP argument is valid
	IPAddress ipaddr;
	if (!IPAddress.TryParse(PptMetadata.TargetIP, out ipaddr))
	{
		throw new Exception(
			String.Format("\"{0}\" does not appear to be a valid IP address.\nIn the console command \"pp -a {0}\" please replace \"{0}\" with valid IP address.", 
				PptMetadata.TargetIP));
	}
	// An existing target host with an IP address must match the file's target IP.
	if (activeFile.TargetHost != null && activeFile.TargetHost.IPAddress != null)
	{
		if (!activeFile.TargetHost.IPAddress.Equals(ipaddr))
		{
			throw new Exception("A host already exists with the specified IP address.\nIn the console command \"pp -a\" please delete the file and specify a different IP address.");
		}
	}
	// check for cancel
	var token = progressInfo.CancelTokenSource.Token;
	token.ThrowIfCancellationRequested();
	
	// we cannot import when tracerouter is active
	if (activeFile == null)
	{
		const string message =
			"Database not set. It appears PacketTracerEngine.Database is not set. This is probably a bug.";
		throw new Exception(message);
	}
	if (activeFile.IsRunning)
	{
		const string message = "Please stop the trace before trying to read NetStats Pro file.";
		throw new Exception(message);
	}
	if (activeFile.Entities == null)
	{
		const string message = 
			"Database is malformed. It's likely that the database is from a different version.";
		throw new Exception(message);
	}
	var targetHost = activeFile.TargetHost;
	// restore hosts
	foreach (var macaddr in PptHosts)
	{

		token.ThrowIfCancellationRequested();

		IPAddress ipAddr = ParseIPAddress(macaddr.IPAddress);
		// displayName uses the host name when it is valid. Otherwise it falls back to
		// addressHandle, and then to the IP string if that is null. hostName1 takes the opposite
		// choice.
		var hostValid = !Equals(Uri.CheckHostName(macaddr.HostName), UriHostNameType.Unknown)
			|| Equals(macaddr.HostName, string.Empty)
			|| Equals(macaddr.HostName, ContextTree.ReplaceRegistry(71142));
		string displayName = ContextCollection.addressHandle;
		if (hostValid)
		{
			displayName = macaddr.HostName;
		}
		if (displayName == null)
		{
			displayName = ipAddr.ToString();
		}
		var hostName1 = hostValid
			? ContextCollection.addressHandle
			: macaddr.HostName;

		var hostId = macaddr.HostID;
		// The id HostID+2 must match the hostIndex+2 lookup used when routes are resolved.
		var host = new ViewToken(hostId + 2, displayName, ipAddr, hostName1);
		{
			activeFile.Hosts.AddHost(host);
		}
	}

	// get host data
	if (targetHost != null && targetHost.eym(ipaddr))
	{
		activeFile.JoinNode(targetHost);
	}
	else
	{
		activeFile.JoinNode(
			activeFile.Hosts.GetOrAddHost(
				PptMetadata.TargetName, ipaddr, null, DatabaseFactory.addressHandle));
	}

	TimeSpan sampleInterval = TimeSpan.Zero;
	XmlFileDictionary<int, SolutionSite> sampleDict;
	var currHostByteCount = 0f;
	var hostByteCount = 0f;
	var prevPercent = 0f;
	// get bytes for all hosts
	foreach (var route in PptRoutes)
	{
		foreach (var hostIndex in route.HostIndexes)
		{
			for (var j = route.SampleStart; j < route.SampleEnd; ++j)
			{
				hostByteCount += 1f;
			}
		}
	}

	var sampleDictAux = new Dictionary<int, TextFileSerializer>();
	for (var index = 0; index < PptRoutes.Count; ++index)
	{
		var route = PptRoutes[index];
		sampleDict = new XmlFileDictionary<int, SolutionSite>();

		// retrieve route's hosts
		var routeHosts = new ViewToken[route.HostIndexes.Length];
		for (var i = 0; i < route.HostIndexes.Length; ++i)
		{
			var hostIndex = route.HostIndexes[i];
			var macaddr = PptHosts[hostIndex];
			IPAddress ipaddr1 = ParseIPAddress(macaddr.IPAddress);
			// A host whose IP matches the database target maps to TargetHost rather than being
			// found by id. If no host is found, the import throws, naming the host and the route
			// index.
			var isTarget
				= Equals(ipaddr1, activeFile.Hosts.TargetHost.IPAddress);
			ViewToken host
				= isTarget
					? activeFile.Hosts.TargetHost
					: activeFile.Hosts.GetHostByHostID(hostIndex + 2);
			if (host == null)
			{
				throw new Exception(
					String.Format(
						"Failed to find a host in the database that matches saved data:"
							+ "\nhost: {0}"
							+ "\nroute number: {1}",
						FunctionService.ReplaceRegistry(macaddr.HostName, ContextTree.ReplaceRegistry(1475), macaddr.IPAddress),
						index
					)
				);
			}
			routeHosts[i] = host;
		}
		var key = new TextFileSerializer(routeHosts);
		
		// process sample data
		for (var i = 0; i < route.HostIndexes.Length; ++i)
		{
			var hostIndex = route.HostIndexes[i];
			var macaddr = PptHosts[hostIndex];
			for (var j = route.SampleStart; j < route.SampleEnd; ++j)
			{
				SolutionSite sample;
				currHostByteCount += 1f;
				var percent = currHostByteCount / hostByteCount;
				// Progress is reported only after percent advances by more than 0.01, which limits
				// it to roughly 100 updates.
				if (percent - prevPercent > 0.01f)
				{
					prevPercent = percent;
					progressInfo.UpdateProgress((percent * 100), ContextCollection.addressHandle);
					token.ThrowIfCancellationRequested();
				}
				// One sample is kept per sample index per route. The first host creates it, and
				// later hosts add their latencies to the same object. Index 0 marks the start of
				// the trace.
				if (!sampleDict.TryGetValue(j, out sample))
				{
					sample = new SolutionSite(key);
					sample.IsComplete = true;
					sample.TraceDatime = GetSampleTime(j, out sampleInterval);
					sample.TraceInterval = sampleInterval;
					if (j == 0)
					{
						sample.IsStartTrace = true;
					}
					sampleDict.Add(j, sample);
				}
				// x maps the route's sample index to a position in the host's latency list. For
				// example, StartOffset 5 and j 7 give x 2. An index out of range keeps the default
				// awf.
				var x = j - macaddr.StartOffset;
				var latency = ToolboxQueue.awf;
				if (x >= 0 && macaddr.Latencies.Count > x)
				{
					latency = PaneDictionary.JoinNode(macaddr.Latencies[x]);
				}
				// containerCount marks a trace start instead of storing a latency. Three other
				// values are normalized to awf. Latencies are stored under the 1-based hop
				// position i+1.
				if (latency == ToolboxQueue.containerCount)
				{
					sample.IsStartTrace = true;
				}
				else
				{
					if (latency == ToolboxQueue.idHeader
						|| latency == ToolboxQueue.captionInstance
						|| latency == ToolboxQueue.optionsInitialized)
					{
						latency = ToolboxQueue.awf;
					}
					sample.HostLatencies.ReplaceRegistry((ushort) (i + 1), latency);
				}
			} // end sample
		} // end host

		// Add or replace route key
		bool exists;
		// Keys already seen, tracked by hash code, go through Routes.ReplaceRegistry, which
		// reports whether the key exists. A new key is added with JoinNode and exists is set to
		// false.
		if (sampleDictAux.ContainsKey(key.GetHashCode()))
		{
			key = activeFile.Entities.Routes.ReplaceRegistry(key, out exists);
			// No key yet, Add it
			if (!exists)
				sampleDictAux.Add(key.GetHashCode(), key);
		}
		else
		{
			exists = false;
			activeFile.Entities.Routes.JoinNode(key);
			sampleDictAux.Add(key.GetHashCode(), key);
		}

		// Add Pings to SampleSets
		if (exists)
		{
			// For existing routes, samples are stored one by one by timestamp, and an
			// ArgumentException becomes a duplicate-timestamp message.
			foreach (var sample in sampleDict.ToggleEmulator)
			{
				// check if we have to stop the process
				token.ThrowIfCancellationRequested();
				sample.ReplaceRegistry = key;
				try
				{
					activeFile.Entities.SampleSets[sample.TraceDatime] = sample;
				}
				catch (ArgumentException exception)
				{
					var message = String.Format(
						"Unable to incorporate {0} into {1} because there's already a trace taken at that timestamp.\nYou could ignore this message by passing the -f option to the command line argument (see help pp -f). ",
						sample.TraceDatime.ToLocalTime().Date,
						MenuItemHelper.OrderXmlFile(sample.TraceDatime.ToLocalTime())
						);
					throw new Exception(message, exception);
				}
			}
		}
		else
		{
			activeFile.Entities.SampleSets.ToggleEmulator(sampleDict.ToggleEmulator);

			// Remove part of sampleSet to reach Max Traces
			if ((maxSample != -1) && (maxSample < activeFile.Entities.SampleSets.Count))
			{
				// The call is given start 0 and count minus maxSample. For example, 120 and 100
				// give 20.
				activeFile.Entities.SampleSets.ToggleEmulator(0, activeFile.Entities.SampleSets.Count - maxSample);
			}
		}
	} // end route


	lock (activeFile.Entities)
	{
		foreach (var comment in PptComments)
		{
			// SampleNum -1 maps to the start entry at index 0, so valid values run from -1 to
			// Count-2.
			if (comment.SampleNum >= -1 && comment.SampleNum < PptSampleTimes.Count - 1)
			{
				var msg = new EditorHelper();
				msg.Date = PptSampleTimes[comment.SampleNum + 1];
				msg.Contents = comment.Comment;
				activeFile.Entities.Comments.Add(msg);
			}
		}
	}
}
private static int GetSampleEnd(ReferenceAttribute x) {
	// Returns one past the host's last sample index. For example, 50 samples at offset 10 gives
	// 60.
	return x.SampleCount + x.StartOffset;
}
}
}
