using System.Collections.Generic;

namespace IxdaRex
{
	/// <summary>
	/// This class has the data for a single reference device
	/// </summary>
	public sealed class ReferenceAttribute
	{
		private string uniqueId;
		private string ipAddress = string.Empty;
		private string hostName = string.Empty;
		private int hostId;
		private int sampleCount;
		private int startOffset;
		/// <summary>
		/// Stays null until Latencies is set, so ReplaceRegistry needs it assigned first.
		/// </summary>
		private List<short> latencies;

		public ReferenceAttribute()
		{
		}

		public string IPAddress
		{
			get { return ipAddress; }
			set { ipAddress = value; }
		}
		public string HostName
		{
			get { return hostName; }
			set { hostName = value; }
		}
		/// <summary>
		/// The Unique ID string of a host
		/// </summary>
		public string UniqueID
		{
			get { return uniqueId; }
			set { uniqueId = value; }
		}
		public int HostID
		{
			get { return hostId; }
			set { hostId = value; }
		}
		/// <summary>
		/// Number of samples
		/// </summary>
		public int SampleCount
		{
			get { return sampleCount; }
			set { sampleCount = value; }
		}
		public int StartOffset
		{
			get { return startOffset; }
			set { startOffset = value; }
		}
		public List<short> Latencies
		{
			get { return latencies; }
			set { latencies = value; }
		}

		/// <summary>
		/// Fills the Latencies list with the given value until Latencies.Count plus StartOffset reaches filePoint.
		/// SampleCount is increased for every value added.
		/// </summary>
		/// <param name="filePoint">the point up to which Latencies is filled</param>
		/// <param name="latency">value added for each missing sample</param>
		public void ReplaceRegistry(int filePoint, short latency)
		{
			// Loops only while Latencies.Count + StartOffset is below filePoint, so a filePoint at
			// or below that sum adds nothing. Example: StartOffset 10, 5 latencies, filePoint 18
			// adds 3 values and raises SampleCount by 3.
			while (Latencies.Count + StartOffset < filePoint)
			{
				Latencies.Add(latency);
				// SampleCount rises in step with each added value, so both grow by the same amount
				// in this loop.
				SampleCount++;
			}
		}
	}
}
