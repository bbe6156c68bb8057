/*
 * Holds one timestamped set of latency statistics: jitter, the latency average, minimum and
 * maximum, the sent and lost counts, and two flags. The timestamp is fixed at construction, and
 * every other value is set through its property.
 */
using System;

namespace IxdaRex {
	public sealed class FunctionInfo : ToolbarContext
	{
		public FunctionInfo(DateTime timestamp)
		{
			this.timestamp = timestamp;
		}

		public bool HasNonParticipating
		{
			get
			{
				return hasNonParticipating;
			}
			set
			{
				hasNonParticipating = value;
			}
		}
		public bool HasStartStop
		{
			get
			{
				return hasStartStop;
			}
			set
			{
				hasStartStop = value;
			}
		}
		public float Jitter
		{
			get
			{
				return jitter;
			}
			set
			{
				jitter = value;
			}
		}
		public float LatencyAverage
		{
			get
			{
				return latencyAverage;
			}
			set	
			{
				latencyAverage = value;
			}
		}
		public float LatencyMaximum
		{
			get
			{
				return latencyMaximum;
			}
			set
			{
				latencyMaximum = value;
			}
		}
		public float LatencyMinimum
		{
			get
			{
				return latencyMinimum;
			}
			set
			{
				latencyMinimum = value;
			}
		}
		public int LostCount
		{
			get
			{
				return lostCount;
			}
			set
			{
				lostCount = value;
			}
		}
		public int SentCount {
			get
			{
				return sentCount;
			}
			set
			{
				sentCount = value;
			}
		}
		/// <summary>
		/// Derived rather than stored: 10 sent and 3 lost gives 7, and a LostCount above SentCount
		/// gives a negative count.
		/// </summary>
		public int ReceivedCount
		{
			get
			{
				return SentCount - LostCount;
			}
		}
		public int HostDbId
		{
			get
			{
				return hostDbId;
			}
			set
			{
				hostDbId = value;
			}
		}
		public DateTime Timestamp
		{
			get
			{
				return timestamp;
			}
		}

		/// <summary>
		/// Builds the text from a format string and label strings looked up through PluginSet; the
		/// minimum, the maximum, the host id and the received count are not included.
		/// </summary>
		public override string ToString()
		{
			return string.Format(PluginSet.OrderAssistant(70671),
			                     PluginSet.OrderAssistant(18632),
			                     Timestamp,
			                     PluginSet.OrderAssistant(18593),
			                     HasNonParticipating,
			                     PluginSet.OrderAssistant(18568),
			                     HasStartStop,
			                     PluginSet.OrderAssistant(2626),
			                     Jitter,
			                     PluginSet.OrderAssistant(18426),
			                     LatencyAverage,
			                     PluginSet.OrderAssistant(18513),
			                     SentCount,
			                     PluginSet.OrderAssistant(18532),
			                     LostCount);
		}

		bool hasNonParticipating;
		bool hasStartStop;
		float jitter;
		/// <summary>
		/// The latency fields start at -1 and keep that value until a caller sets them.
		/// </summary>
		float latencyAverage = -1;
		int lostCount;
		int sentCount;
		int hostDbId;
		/// <summary>
		/// Readonly, so the timestamp given to the constructor cannot change afterwards.
		/// </summary>
		readonly DateTime timestamp;
		float latencyMaximum  = -1;
		float latencyMinimum = -1;
	}
}
