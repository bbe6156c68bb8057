/*
 * Holds the per-hop results of one route trace, with one slot per hop index; a null slot means
 * that hop gave no answer. The properties read that array to find the last usable hop, to tell
 * whether it is full or at the hop limit, and to count hops that share an address.
 * TargetPositioningHop uses ushort.MaxValue as its unset value and TargetProbeResult uses NaN.
 * Route and HostLatencies come from the ClientDictionary passed in, and GetHostsWithAddress maps
 * matching hops back to that route's hosts.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Linq;

namespace IxdaRex
{
	public sealed class QueueContext
	{
		public sealed class LineConverter
		{
			public IPAddress Address;

			public float ResponseTime;
		}

		private bool packetsWereRefused;

		private LineConverter[] results;

		private ushort targetPositioningHop;

		private float targetProbeResult;

		private bool reportedFinalDestination;

		private ResourceLayout matchingRoute;

		private ClientDictionary trace;

		private bool addedToEntities;

		public static int MaxHopIndex = 63;

		public QueueContext(ClientDictionary trace, ResourceLayout matchingRoute, ushort hopCount)
		{
			Results = new LineConverter[hopCount];
			Trace = trace;
			TargetProbeResult = float.NaN;
			MatchingRoute = matchingRoute;
			TargetPositioningHop = 65535;
		}

		public ushort LastRespondingHop
		{
			get
			{
				LineConverter[] hops = Results;
				nuint length = DomainEditor.OrderAssistant(hops);
				// Scans from the highest hop down and returns the first filled hop that
				// AssemblySettings.AllocateOutline does not flag and that is not past
				// TargetPositioningHop. While the sentinel 65535 is set, every hop passes that
				// second test. Returns 0 when no hop qualifies, which is the same value as hop 0
				// itself.
				for (int hop = (int)length - 1; hop >= 0; hop--)
				{
					if (Results[hop] != null)
					{
						bool invalid = AssemblySettings.AllocateOutline(Results[hop].ResponseTime);
						if (!invalid && hop <= TargetPositioningHop)
						{
							return (ushort)hop;
						}
					}
				}
				return 0;
			}
		}

		public bool HasMaxHops
		{
			get
			{
				LineConverter[] hops = Results;
				nuint length = DomainEditor.OrderAssistant(hops);
				// With MaxHopIndex at 63, this is true for 64 slots. MaxHopIndex is a public
				// static, so changing it changes this test for every instance.
				return (int)length == MaxHopIndex + 1;
			}
		}

		public bool AllHopsFilled
		{
			get
			{
				LineConverter[] hops = Results;
				return Enumerable.All(hops, hop => hop != null);
			}
		}

		public int CountHopsWithAddress(IPAddress address)
		{
			// Filled slots must have a non-null Address, since Equals is called on it.
			return Enumerable.Count(Results, hop => hop != null && hop.Address.Equals(address));
		}

		public bool HasTargetPositioningHop
		{
			get
			{
				return !(TargetPositioningHop == ushort.MaxValue);
			}
		}

		public bool HasTargetProbeResult
		{
			get
			{
				return !float.IsNaN(TargetProbeResult);
			}
		}

		public LineConverter[] Results
		{
			get
			{
				return results;
			}
			private set
			{
				results = value;
			}
		}

		public BuilderQueue HostLatencies
		{
			get
			{
				return Trace.HostLatencies;
			}
		}

		public ushort TargetPositioningHop
		{
			get
			{
				return targetPositioningHop;
			}
			set
			{
				targetPositioningHop = value;
			}
		}

		public float TargetProbeResult
		{
			get
			{
				return targetProbeResult;
			}
			set
			{
				targetProbeResult = value;
			}
		}

		public bool PacketsWereRefused
		{
			get
			{
				return packetsWereRefused;
			}
			set
			{
				packetsWereRefused = value;
			}
		}

		public bool ReportedFinalDestination
		{
			get
			{
				return reportedFinalDestination;
			}
			set
			{
				reportedFinalDestination = value;
			}
		}

		public ResourceLayout Route
		{
			get
			{
				return Trace.get_OrderAssistant();
			}
		}

		public ResourceLayout MatchingRoute
		{
			get
			{
				return matchingRoute;
			}
			set
			{
				matchingRoute = value;
			}
		}

		public ClientDictionary Trace
		{
			get
			{
				return trace;
			}
			private set
			{
				trace = value;
			}
		}

		public bool AddedToEntities
		{
			get
			{
				return addedToEntities;
			}
			set
			{
				addedToEntities = value;
			}
		}

		public void GrowResults(int count)
		{
			LineConverter[] current = Results;
			LineConverter[] resized = current;
			nuint length = DomainEditor.OrderAssistant(Results);
			// Existing results are kept and the added slots start as null, so they read as
			// unanswered hops.
			Array.Resize(ref resized, (int)length + count);
			Results = resized;
		}

		public void UpdateHostLatencies()
		{
			HostLatencies.eut(Route.Hosts);
		}

		public List<VectorList> GetHostsWithAddress(IPAddress address)
		{
			List<VectorList> result = new List<VectorList>();
			// Starts at hop 1, so a match at index 0 is never returned, and it skips any hop the
			// route has no host for.
			for (ushort hop = 1; hop < (int)DomainEditor.OrderAssistant(Results); hop++)
			{
				if (Results[hop] != null && Results[hop].Address.Equals(address))
				{
					Seldevel.Model.RouteHosts hosts = Route.Hosts;
					if (hosts.HasHostAtHop(hop))
					{
						List<VectorList> list = result;
						VectorList item = Route.Hosts[hop];
						list.Add(item);
					}
				}
			}
			return result;
		}
	}
}
