/*
 * Holds mutable latency, jitter and packet-loss figures, and derives loss and latency flags and a
 * loss percentage from the two counters. The constructor runs Reset, so a new instance starts from
 * the same defaults as a reset one.
 */
using System.Diagnostics;

namespace IxdaRex
{
	public sealed class DeploymentContext
	{
		/// <summary>
		/// Reset clears this flag, but nothing in this class sets it.
		/// </summary>
		public bool Modified;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int bucketNumber;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private float averageLatency;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private float averageLatencyConnector;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private short latencyCount;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private float jitter;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private float jitterConnector;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool hasNotParticipating;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private short lostPacketCount;

		public int BucketNumber
		{
			get
			{
				return bucketNumber;
			}
			set
			{
				bucketNumber = value;
			}
		}
		public float AverageLatency
		{
			get
			{
				return averageLatency;
			}
			set
			{
				averageLatency = value;
			}
		}
		public float AverageLatencyConnector
		{
			get
			{
				return averageLatencyConnector;
			}
			set
			{
				averageLatencyConnector = value;
			}
		}
		public short LatencyCount
		{
			get
			{
				return latencyCount;
			}
			set
			{
				latencyCount = value;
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
		public float JitterConnector
		{
			get
			{
				return jitterConnector;
			}
			set
			{
				jitterConnector = value;
			}
		}
		public bool HasNotParticipating
		{
			get
			{
				return hasNotParticipating;
			}
			set
			{
				hasNotParticipating = value;
			}
		}
		public short LostPacketCount
		{
			get
			{
				return lostPacketCount;
			}
			set
			{
				lostPacketCount = value;
			}
		}

		public DeploymentContext()
		{
			Reset();
		}

		/// <summary>
		/// Depends only on LostPacketCount and ignores HasNotParticipating.
		/// </summary>
		public bool HasLoss
		{
			get
			{
				return LostPacketCount > 0;
			}
		}
		/// <summary>
		/// True only when at least one latency sample was counted and the context is not flagged as
		/// not participating.
		/// </summary>
		public bool HasLatency
		{
			get
			{
				if (LatencyCount > 0)
				{
					return !HasNotParticipating;
				}
				return false;
			}
		}
		/// <summary>
		/// Loss is measured against all packets, received plus lost. With LatencyCount 3 and
		/// LostPacketCount 1 this gives 100 * 1 / 4 = 25. The short counters are added as int
		/// before the cast, so their sum cannot wrap a short. With no received samples, any loss is
		/// 100 and no loss is 0, which avoids a 0/0.
		/// </summary>
		public float PacketLossPercent
		{
			get
			{
				if (LatencyCount == 0)
				{
					if (LostPacketCount <= 0)
					{
						return 0f;
					}
					return 100f;
				}
				return 100f * ((float)LostPacketCount / (float)(LatencyCount + LostPacketCount));
			}
		}
		/// <summary>
		/// The connector values become NaN rather than 0, which marks them as unset. BucketNumber
		/// is left as it is.
		/// </summary>
		public void Reset()
		{
			Modified = false;
			Jitter = 0f;
			JitterConnector = float.NaN;
			AverageLatency = GroupLoader.categoryInstance;
			AverageLatencyConnector = float.NaN;
			HasNotParticipating = false;
			LostPacketCount = 0;
			LatencyCount = 0;
		}
	}
}
