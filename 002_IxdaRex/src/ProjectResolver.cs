using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text;
using Seldevel;

namespace IxdaRex
{
	public sealed class ProjectResolver
	{
		ToolboxFactory Header;

		MethodSet DataHeader;

		uint FileID;

		List<PackageService> PcapInfo = new List<PackageService>(); 
		double[] SampleDates;

		List<ServerStack> Hosts = new List<ServerStack>();
		List<DialogOptions> Comments = new List<DialogOptions>(); 

		/// <summary>
		/// Used internally for starting writing parts of the document on a background thread.
		/// </summary>
		sealed class DirectoryEventArgs
		{
			internal BitmapScope Scope;
			internal System.IO.Stream Stream;
			internal string SessionID;
			internal ConnectionSerializer Platform;
			internal string OS;
			internal string Build;
			internal int ColWidth;
			internal ImageTable SortDescription;

			internal void Save()
			{
				// Entities stays locked for the whole build and write, so the session cannot
				// change while it is being saved.
				lock (Scope.Entities)
				{
					new ProjectResolver(Scope, Stream, SessionID, Platform, OS, Build, ColWidth, SortDescription);
				}
			}
		}

		/// <summary>
		/// Asynchronously writes the document from the specified parameters.
		/// </summary>
		/// <returns>A task for awaiting completion of the document write operation.</returns>
		/// <param name="Scope">Scope.</param>
		/// <param name="Stream">Stream.</param>
		/// <param name="SessionID">Session ID.</param>
		/// <param name="Platform">Platform.</param>
		/// <param name="OS">OS.</param>
		/// <param name="Build">Build.</param>
		/// <param name="colWidth">Col width.</param>
		/// <param name="SortDescription">Sort description.</param>
		public static Task SaveItemAsync(
			BitmapScope Scope, System.IO.Stream Stream, string SessionID, ConnectionSerializer Platform, string OS, string Build, 
			int colWidth = -1, ImageTable SortDescription = null)
		{
			var args = new DirectoryEventArgs
			{
				Scope = Scope,
				Stream = Stream,
				SessionID = SessionID,
				Platform = Platform,
				OS = OS,
				Build = Build,
				ColWidth = colWidth,
				SortDescription = SortDescription
			};

			// The save runs on a thread-pool thread. Exceptions such as an empty session or a
			// changed path surface through the returned task.
			return Task.Run((Action)args.Save);
		}

		ProjectResolver(
			BitmapScope Scope, System.IO.Stream Stream, string SessionID, ConnectionSerializer Platform, string OS, string Build, 
			int colWidth = -1, ImageTable SortDescription = null)
		{
			// A null or empty session ID is stored as file ID 0.
			if (String.IsNullOrEmpty(SessionID))
			{
				FileID = 0;
			}
			else
			{
				var encoding = System.Text.Encoding.UTF8;
				var bytes = encoding.GetBytes(SessionID);
				FileID = (UInt32)DatabaseSet.RegisterFile(bytes);
			}

			//create header
			CreateHeader(Scope.Entities);

			//create file header for file format version 1.0.0
			CreateFileHeader(Scope.Entities, Scope.Hosts, Platform, OS, Build);


			//write samples
			WriteSamples(Scope, colWidth, SortDescription);

			var baseStream = Stream;
			var encoding0 = System.Text.Encoding.UTF8;
			var binaryWriter = new BinaryWriter(baseStream, encoding0, true);

			// The outer header is written uncompressed, before any deflate stream is opened.
			this.Header.WriteHeader(binaryWriter);
			DeflateStream deflateStream = null;
			if (this.Header.IsCompressed)
			{
				// These two bytes are written to the raw stream before compression starts, so they
				// sit outside the deflate data.
				binaryWriter.Write(new byte[] { 120, 156 });
				binaryWriter.Flush();
				// Writers and the deflate stream are all opened with leaveOpen, so the caller's
				// Stream stays open after the save.
				binaryWriter.Dispose();

				deflateStream = new DeflateStream(Stream, CompressionMode.Compress, true);
				var encoding1 = System.Text.Encoding.UTF8;
				binaryWriter = new BinaryWriter(deflateStream, encoding1, true);
			}

			this.DataHeader.WriteHeader(binaryWriter);

			binaryWriter.Write(this.FileID);

			binaryWriter.Write(this.Hosts.Count);
			binaryWriter.Write(this.PcapInfo.Count);

			foreach (var cHost in this.PcapInfo)
			{
				binaryWriter.Write(cHost.HopCount);
				binaryWriter.Write(cHost.SampleStart);
				binaryWriter.Write(cHost.SampleEnd);

				// Host indexes are written as raw 4-byte ints, so the buffer is HopCount * 4
				// bytes, for example 3 hops give 12 bytes.
				var hopSize = cHost.HopCount * sizeof(Int32);
				byte[] hopsBuffer = new byte[hopSize];
				var hosts = cHost.HostIndexes;
				var hostInts = hosts.ToArray();
				Buffer.BlockCopy(hostInts, 0, hopsBuffer, 0, hopsBuffer.Length);
				binaryWriter.Write(hopsBuffer);
			}

			// The count written is the last index, one less than the number of dates.
			binaryWriter.Write(this.SampleDates.Length - 1);
			var sampleBuffer = new byte[this.SampleDates.Length * sizeof(Double)];
			Buffer.BlockCopy(this.SampleDates, 0, sampleBuffer, 0, sampleBuffer.Length);
			binaryWriter.Write(sampleBuffer);

			foreach (var cHost in this.Hosts)
			{
				binaryWriter.WriteString(cHost.IPAddress);
				binaryWriter.WriteString(cHost.HostName);
				binaryWriter.WriteString(cHost.UniqueID);
				binaryWriter.Write(cHost.SampleCount);
				binaryWriter.Write(cHost.StartOffset);

				// Latencies are written as raw 2-byte values, SampleCount * 2 bytes in total.
				var latencyBuffer =  new byte[cHost.SampleCount * sizeof(Int16)];
				var latencies = cHost.Latencies;
				var shortLatencies = latencies.ToArray();
				Buffer.BlockCopy(shortLatencies, 0, latencyBuffer, 0, latencyBuffer.Length);
				binaryWriter.Write(latencyBuffer);
			}

			binaryWriter.Write(this.Comments.Count);
			foreach (var eventInfo in this.Comments)
			{
				binaryWriter.WriteString(eventInfo.Comment);
				binaryWriter.Write(eventInfo.SampleNum); 
				binaryWriter.Write(eventInfo.HostNum);
			}

			binaryWriter.Flush();
			// The writer is disposed before the deflate stream, so buffered data reaches the
			// deflate stream before it writes its final block.
			binaryWriter.Dispose();

			if (deflateStream != null) {
				deflateStream.Dispose ();
			}
		}

		void CreateHeader(PartitionProvider Entities)
		{
			this.Header = new ToolboxFactory()
			{
				FileId = 255,
				HeaderString = "PPPD",
				FileVersion = 4.10m,
				IsCompressed = true //deflate
			};
		}

		void CreateFileHeader(PartitionProvider Entities, Seldevel.Model.Hosts hosts, ConnectionSerializer Platform, string OS, string Build)
		{
			var sessDate = DateTime.Now;
			this.DataHeader = new MethodSet()
			{
				Version = 1.00m,

				Platform = Platform,
				OS = OS,
				Build = Build,

				OriginalTarget = hosts.TargetHost.AliasName,
				TargetIP = hosts.TargetHost.IPAddress.ToString(),
				TargetName = hosts.TargetHost.HostName,
				TimeZone = string.Format ("UTC{0}", TimeZoneInfo.Local.BaseUtcOffset.TotalHours.ToString().Replace("+", "")),
				TimeOffset = (Int16)TimeZoneInfo.Local.GetUtcOffset(sessDate).TotalMinutes,
				TimeOfSave = DateTime.UtcNow.ToDouble()
			};
		}



		string FormatIP(System.Net.IPAddress address)
		{
			if (address.IsUnspecified())
			{
				return "-";
			}

			return address.ToString();
		}

		void WriteSamples(BitmapScope Scope, int colWidth = -1, ImageTable SortDescription = null)
		{
			this.Comments = new List<DialogOptions>();
			this.Hosts = new List<ServerStack>();
			this.PcapInfo = new List<PackageService>();

			IEnumerable<PaneInvoker> samples;

			if (SortDescription != null)
			{
				samples = Scope.ReloadData(SortDescription);
			}
			else
			{
				samples = Scope.ReloadData(colWidth);
			}

			// A session with no samples cannot be saved and throws.
			if (samples.Count() == 0)
			{
				throw new NetworkSite("Session does not contain any samples.");
			}
				
			// One date slot per sample, plus one start slot for each sample that restarts the
			// trace, plus one more when the first sample is not a restart, because the first
			// sample always gets a start slot too. Example: 5 samples with 2 restarts, the first
			// being one of them, gives 5 + 2 = 7 slots.
			int timeOffset = samples.Count () + samples.Count (s => s.IsStartTrace);
			if (!samples.First ().IsStartTrace) {
				timeOffset++;
			}
			this.SampleDates = new double[timeOffset];

			WriteHosts(Scope, samples);
			WriteEvents(Scope);
		}

		void WriteEvents(BitmapScope Scope)
		{
			foreach (var comment in Scope.Entities.Comments)
			{
				var eventInfo = new DialogOptions();
				int sampleNum = Scope.Entities.SampleSets.ShowMenu(comment.Date);
				if (sampleNum < 0)
				{
					// A negative result is replaced by its bitwise complement to give a
					// non-negative sample number, for example -3 becomes 2.
					sampleNum = ~sampleNum;
				}
				eventInfo.SampleNum = sampleNum;

				eventInfo.Comment = comment.Contents;
				this.Comments.Add(eventInfo);
			}
		}

		void WriteHosts(BitmapScope Scope, IEnumerable<PaneInvoker> samples)
		{
			var keyToIndex = new Dictionary<string, int>(Scope.Hosts.Count);
			PaneInvoker lastSample = null;
			PackageService lastPathHop = null;

			int num = 0;
			int dateIndex = 0;
			foreach (PaneInvoker sample in samples)
			{
				// Incomplete samples are skipped and take neither a date slot nor a sample number.
				if (!sample.IsComplete)
				{
					continue;	//let's not save incomplete samples
				}
					
				// A new path record starts whenever the traceroute differs from the one in the
				// previous saved sample.
				if (lastSample == null || sample.Traceroute != lastSample.Traceroute) {
					ushort numHop = sample.Traceroute.Hosts.LastHopNumber;
					lastPathHop = new PackageService {
						SampleStart = num,
						HopCount = sample.Traceroute.Hosts.LastHopNumber,
						HostIndexes = new int[numHop]
					};

					this.PcapInfo.Add (lastPathHop);

					WriteHops (Scope, sample, num, keyToIndex, Scope.Entities, lastPathHop, numHop);
				}

				// Before the first sample and before each restart, a start time is stored: the
				// sample time minus its interval. It fills its own date slot, so later samples
				// shift one position.
				if (sample.IsStartTrace || dateIndex == 0)
				{
					this.SampleDates[dateIndex] = sample.TraceDatime.AddSeconds (-sample.TraceInterval).ToDouble ();
					dateIndex++;

					// Past the first sample, the start slot also takes a sample number. This keeps
					// sample numbers aligned with indexes in SampleDates.
					if (num != 0)
						num++;
				}
				lastPathHop.SampleEnd = num + 1;

				this.SampleDates[dateIndex] = sample.TraceDatime.ToDouble ();
				dateIndex++;
				num++;

				WriteLatencies(sample, num, keyToIndex, Scope.Entities, Scope.Hosts);

				lastSample = sample;
			}
		}

		void WriteHops(BitmapScope Scope, PaneInvoker Sample, Int32 sampleStart, Dictionary<string, Int32> keyToIndex, PartitionProvider Entities, PackageService hop, UInt16 count)
		{
			//write the hosts
			var hostOccurences = new Dictionary<ClientConverter, Int32>();
			for (UInt16 j = 0; j < count; j++)
			{
				string key = default (string);

				ClientConverter host;
				if (!Sample.Traceroute.Hosts.TryGetHost((UInt16)(j + 1), out host))
				{
					// A hop with no host is stored as the shared empty host, so every hop still
					// gets an index.
					host = Scope.Hosts.EmptyHost;
				}

				// The same host can appear more than once in a path. Each appearance gets its own
				// key, for example "7+1" and "7+2", and so its own entry in Hosts. WriteLatencies
				// builds keys the same way, so the two must stay identical.
				int occurenceNum = 0;
				if (hostOccurences.TryGetValue(host, out occurenceNum))
				{
					occurenceNum++;
				}
				else
				{
					occurenceNum = 1;
				}
				hostOccurences [host] = occurenceNum;
				key = String.Format("{0}+{1}", host.HostID, occurenceNum);

				Int32 index;
				if (!keyToIndex.TryGetValue(key, out index))
				{
					string UniqueID = String.Format("{0}-{1}", BitConverter.ToString(BitConverter.GetBytes(host.HostID)).Replace("-", string.Empty), BitConverter.ToString(BitConverter.GetBytes(Scope.GetHashCode())).Replace("-", string.Empty));

					index = this.Hosts.Count;
					keyToIndex.Add(key, index);
					this.Hosts.Add(new ServerStack
					{
						IPAddress = this.FormatIP(host.IPAddress),
						HostName = host.IPAddress.IsUnspecified() ? string.Empty : host.PreferredName,
						UniqueID = UniqueID,
						StartOffset = sampleStart,
						Latencies = new List<Int16>(sampleStart)
					});
				}
				hop.HostIndexes[j] = index;
			}
		}

		void WriteLatencies(PaneInvoker Sample, Int32 sampleStart, Dictionary<string, Int32> keyToIndex, PartitionProvider Entities, Seldevel.Model.Hosts hosts)
		{
			//write the latencies
			var hostOccurences = new Dictionary<ClientConverter, Int32>();
			foreach (var pair in Sample.Traceroute.Hosts)
			{
				UInt16 j = pair.Key;
				ClientConverter host = pair.Value;
				string key = default (string);

				int occurenceNum = 0;
				if (hostOccurences.TryGetValue(host, out occurenceNum))
				{
					occurenceNum++;
				}
				else
				{
					occurenceNum = 1;
				}
				hostOccurences [host] = occurenceNum;
				key = String.Format("{0}+{1}", host.HostID, occurenceNum);
				float tripTime;
				if (!Sample.HostLatencies.TryGetValue(j, out tripTime))
				{
					// A hop with no recorded latency gets a placeholder value.
					tripTime = ContextList.versionLength;
				}
				ServerStack hostInfo = this.Hosts[keyToIndex[key]];
				// A host must not already have a latency at or past this sample number; if it
				// does, the path has changed. Empty hosts can repeat within one path, so they are
				// skipped instead.
				if (hostInfo.SampleCount + hostInfo.StartOffset >= sampleStart)
				{
					if (host != hosts.EmptyHost)
					{	//let it slide for empty hosts
						throw new NetworkSite("Traceroute path changed.");
					}
					continue;
				}
				// After a restart, the start slot before this sample is filled with a placeholder
				// latency. This keeps each host's latency list in step with SampleDates.
				if (Sample.IsStartTrace && sampleStart > 2)
				{	//start trace indicates that the trace was restarted
					hostInfo.AddEmptyLatencies(sampleStart - 2, BitmapType.CommandLoader.rootValues);
					hostInfo.Latencies.Add(ContextList.rootValues.ToShort());
					hostInfo.SampleCount++;
				}
				else
				{
					hostInfo.AddEmptyLatencies(sampleStart - 1, BitmapType.CommandLoader.rootValues);
				}
				hostInfo.Latencies.Add(tripTime.ToShort());
				hostInfo.SampleCount++;
			}
		}
	}
}
