/*
 * Holds the per-hop replies of one trace as an array of address/latency slots, together with
 * status flags about the trace target. A null slot means no reply is recorded for that hop. The
 * slot count starts at the constructor's size and can be extended with Grow. TargetProbeResult and
 * TargetPositioningHop use NaN and 65535 to mean "not set", and the HasTargetProbeResult and
 * HasTargetPositioningHop properties test those values. The route, hosts and host latencies are
 * all reached through the ActivityTree passed in. The hop queries pair each slot index with the
 * host at the same hop in TraceRoute.Hosts.
 */
using Priority_Queue;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;


namespace IxdaRex
{
	public sealed class AddinEditor
	{
		
		/// <summary>
		/// One hop's reply, holding the responding address and its latency; an unfilled hop is a
		/// null slot in Results, not an empty instance.
		/// </summary>
		public sealed class FormTree
		{
			public FormTree()
			{
			}

			
			public IPAddress Address;

			
			public float Latency;
		}

		
		/// <summary>
		/// IsAtMaxHops compares the slot count with this value plus one, so with 63 it is true at
		/// 64 slots; the field is static and writable, so a change affects every instance.
		/// </summary>
		public static int MaxHopIndex = 63;
		
		
		public AddinEditor(ActivityTree trace, ActionInvoker matchingRoute, ushort size)
		{
			// All slots start null; a size of 0 gives an empty array that Grow can extend later.
			Results = new AddinEditor.FormTree[(int)size];
			Trace = trace;
			// NaN means "no target probe result", which is what HasTargetProbeResult tests.
			TargetProbeResult = float.NaN;
			MatchingRoute = matchingRoute;
			// 65535 means "no positioning hop"; while it holds, the bound in LastValidHop excludes
			// no index.
			TargetPositioningHop = 65535;
		}
		
		
		public ushort LastValidHop
		{
			get
			{
				ushort result;
				// Scans from the highest slot down and returns the first one that is filled, not
				// rejected by GroupLoader.CopyResource on its latency, and not above
				// TargetPositioningHop; with a positioning hop of 5 and filled slots 3 and 8, slot
				// 8 is passed over and 3 is returned.
				for (int i = (int)IconScope.IncreaseConfig(Results) - 1; i >= 0; i--)
				{
					if (Results[i] != null && !GroupLoader.CopyResource(Results[i].Latency) && i <= (int)TargetPositioningHop)
					{
						result = (ushort)i;
						return result;
					}
				}
				// When no slot qualifies the result is 0, the same value a valid hop 0 would give.
				result = 0;
				return result;
			}
		}
		
		
		public bool PacketsWereRefused
		{
			get
			{
				return this.packetsWereRefused;
			}
			set
			{
				this.packetsWereRefused = value;
			}
		}
		
		
		public bool IsAtMaxHops
		{
			get
			{
				return (int)IconScope.IncreaseConfig(Results) == (AddinEditor.MaxHopIndex + 1);
			}
		}
		
		
		public bool AllResultsPresent
		{
			get
			{
				// Enumerable.All yields true for an empty array, so a zero-size result set counts
				// as complete.
				return Enumerable.All<FormTree>(Results, new Func<AddinEditor.FormTree, bool>(AddinEditor.IsNotNull));
			}
		}
		
		
		public int CountResultsFrom(IPAddress address)
		{
			// The helper carries the address into its Matches predicate; null slots never count as
			// matches.
			AddinEditor.NetworkContext networkContext = new AddinEditor.NetworkContext();
			networkContext.address = address;
            return Enumerable.Count<AddinEditor.FormTree>(this.Results, new Func<AddinEditor.FormTree, bool>(networkContext.Matches));
		}
		
		
		public bool HasTargetPositioningHop
		{
			get
			{
				return TargetPositioningHop != 65535;
			}
		}
		
		
		public bool HasTargetProbeResult
		{
			get
			{
				return !float.IsNaN(TargetProbeResult);
			}
		}
		
		
		public AddinEditor.FormTree[] Results
		{
			get
			{
				return this.results;
			}
			private set
			{
				this.results = value;
			}
		}
		
		
		public GroupHelper HostLatencies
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
				return this.targetPositioningHop;
			}
			set
			{
				this.targetPositioningHop = value;
			}
		}
		
		
		public float TargetProbeResult
		{
			get
			{
				return this.targetProbeResult;
			}
			set
			{
				this.targetProbeResult = value;
			}
		}
		
		
		public bool ReportedFinalDestination
		{
			get
			{
				return this.reportedFinalDestination;
			}
			set
			{
				this.reportedFinalDestination = value;
			}
		}
		
		
		public ActionInvoker TraceRoute
		{
			get
			{
				return Trace.Route;
			}
		}
		
		
		public ActionInvoker MatchingRoute
		{
			get
			{
				return this.matchingRoute;
			}
			set
			{
				this.matchingRoute = value;
			}
		}
		
		
		public ActivityTree Trace
		{
			get
			{
				return this.trace;
			}
			private set
			{
				this.trace = value;
			}
		}
		
		
		public bool AddedToEntities
		{
			get
			{
				return this.addedToEntities;
			}
			set
			{
				this.addedToEntities = value;
			}
		}
		
		
		public void Grow(int count)
		{
            AddinEditor.FormTree[] resized = this.Results;
            // Array.Resize keeps the existing slots at their indexes and fills the added ones with
            // null.
            Array.Resize<AddinEditor.FormTree>(ref resized, (int)IconScope.IncreaseConfig(this.Results) + count);
            this.Results = resized;
		}
		
		
		public void UpdateHostLatencies()
		{
			// The route's hosts and the latency store both come from Trace, so this uses whatever
			// that trace holds at call time.
			this.HostLatencies.dyq(this.TraceRoute.Hosts);
		}
		
		 
		public List<EditorScope> GetHostsFrom(IPAddress address)
		{
			var hosts = new List<EditorScope>();
            // The loop starts at index 1, so slot 0 is never examined, and a matching slot is only
            // returned if the route has a host at the same hop index.
            for (ushort num = 1; num < IconScope.IncreaseConfig(this.Results); num = (ushort)(num + 1))
			{
				if (this.Results[(int)num] != null)
				{
					if (this.Results[(int)num].Address.Equals(address))
					{
						if (this.TraceRoute.Hosts.HasHostAtHop(num))
						{
							hosts.Add(this.TraceRoute.Hosts[num]);
						}
					}
				}
			}
			return hosts;
		}
		
		
		private static bool IsNotNull(AddinEditor.FormTree result)
		{
			return result != null;
		}

		
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool packetsWereRefused;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private AddinEditor.FormTree[] results;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ushort targetPositioningHop;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private float targetProbeResult;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool reportedFinalDestination;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ActionInvoker matchingRoute;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ActivityTree trace;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool addedToEntities;

		
		/// <summary>
		/// Holds the address that Matches compares each result against for CountResultsFrom.
		/// </summary>
		private sealed class NetworkContext
		{
			public NetworkContext()
			{
			}

			
			internal bool Matches(AddinEditor.FormTree result)
			{
				return result != null && result.Address.Equals(address);
			}

			
			internal IPAddress address;
		}
	}
}
