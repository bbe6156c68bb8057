/*
 * Holds one route: its hosts keyed by hop number, database and route IDs, a popularity value with
 * a change flag, and a completion flag. Hop-number lookups go straight to the hosts while the
 * route is incomplete. Once IsComplete is set, the first lookup builds a map from host ID to hop,
 * and later lookups reuse it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using Seldevel.Model;

namespace IxdaRex
{
	public sealed class ActionInvoker
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int dbId;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool popularityUpdated;

		private int popularity;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private RouteHosts hosts;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool isComplete;

		/// <summary>
		/// Stays -1 until assigned; the copy made by the static IncreaseConfig keeps this default.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private int routeId = -1;

		/// <summary>
		/// Filled lazily by IncreaseConfig(int, out ushort), and only after IsComplete is set; it
		/// is never rebuilt, so it reflects Hosts as enumerated at that first lookup.
		/// </summary>
		private Dictionary<int, ushort> hopNumbersByHostID;	// route hop number by host ID

		public ActionInvoker()
		{
			Hosts = new RouteHosts();
		}

		public ActionInvoker(int capacity)
		{
			Hosts = new RouteHosts(capacity);
		}

		private ActionInvoker(RouteHosts hosts)
		{
			Hosts = hosts;
		}

		public ActionInvoker(EditorScope[] hosts)
		{
			Hosts = new RouteHosts(hosts);
		}

		public int DbId
		{
			get { return dbId; }
			set { dbId = value; }
		}

		public int RouteId
		{
			get { return routeId; }
			set { routeId = value; }
		}

		public bool PopularityUpdated
		{
			get { return popularityUpdated; }
			set { popularityUpdated = value; }
		}

		public int get_IncreaseConfig()
		{
			return popularity;
		}

		public void set_IncreaseConfig(int value)
		{
			// The flag is raised only on a real change and is never cleared here; callers reset it
			// through PopularityUpdated.
			if (popularity != value)
			{
				popularity = value;
				PopularityUpdated = true;
			}
		}

		public RouteHosts Hosts
		{
			get { return hosts; }
			private set { hosts = value; }
		}

		public bool IsComplete
		{
			get { return isComplete; }
			set { isComplete = value; }
		}

		/// <summary>
		/// Copies only Hosts; DbId, popularity, IsComplete and the flags start fresh in the copy.
		/// </summary>
		public static ActionInvoker IncreaseConfig(ActionInvoker route)
		{
			return new ActionInvoker(route.Hosts.Copy());
		}

		public bool IncreaseConfig(int hostID, out ushort hopNumber)
		{
			// Before completion each call asks Hosts directly, so hops added in the meantime are
			// found.
			if (!IsComplete)
				return Hosts.TryGetHopNumber(hostID, out hopNumber);

			if (hopNumbersByHostID == null)
			{
				hopNumbersByHostID = new Dictionary<int, ushort>();

				// If two hosts share a HostID, the hop enumerated later overwrites the earlier
				// one.
				foreach (KeyValuePair<ushort, EditorScope> kvp in Hosts)
					hopNumbersByHostID[kvp.Value.HostID] = kvp.Key;
			}

			return hopNumbersByHostID.TryGetValue(hostID, out hopNumber);
		}

		public override int GetHashCode()
		{
			return Hosts.GetHashCode();
		}

		public override string ToString()
		{
			StringBuilder names = new StringBuilder();
			names.AppendFormat(BuilderResolver.IncreaseConfig(96388), RouteId);

			return names.ToString();
		}
	}
}
