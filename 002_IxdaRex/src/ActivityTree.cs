using System;

namespace IxdaRex
{
    /// <summary>
    /// Trace model - indivdual execution of a trace
    /// </summary>
    public sealed class ActivityTree
    {
        #region Public Properties
        /// <summary>
        ///  The sequence number of the trace
        /// </summary>
        public long TraceNumber { get; private set; }

        /// <summary>
        ///  The Id of the trace in the database - must be initialized
        /// </summary>
        public int DbId { get; set; }

        /// <summary>
        /// The route this trace was done on.
        /// </summary>
        public ActionInvoker Route
        {
            get { return route; }
            set
            {
                // The early return keeps the Traces counter from being incremented twice for the
                // same route.
                if (route == value)
                    return;

                if (route != null)
                    route.set_IncreaseConfig(route.get_IncreaseConfig() - 1);
                this.route = value;
                // Throws when value is null, after the field has already been cleared to null.
                route.set_IncreaseConfig(route.get_IncreaseConfig() + 1);
            }
        }

        public bool RouteChanged { get; set; }

        /// <summary>
        /// The trace is complete; its latencies can no longer be set
        /// </summary>
        public bool IsComplete { get; set; }

        /// <summary>
        /// Whether this is a start trace
        /// </summary>
        public bool IsStartTrace { get; set; }

        /// <summary>
        /// The target (last) hop responded
        /// </summary>
        public bool TargetPositionerResponded { get; set; }
        #endregion

        #region Other Fields
        /// <summary>
        /// When the trace was done.
        /// </summary>
        public DateTime TraceDatime { get; set; }

        /// <summary>
        /// how long this trace should take
        /// </summary>
        public TimeSpan TraceInterval { get; set; }

        /// <summary>
        /// pings for all hops, keyed by host hop number
        /// </summary>
        public GroupHelper HostLatencies { get; set; }

        private ActionInvoker route;
		#endregion

        #region Constructor
        /// <summary>
        ///  Constructor with all trace details
        /// </summary>
        /// <param name="traceNumber">trace sequence number</param>
        /// <param name="isStartTrace">was this a start trace</param>
        /// <param name="traceDatime">when it was done</param>
        /// <param name="loggingInterval">approximately how long it took</param>
        /// <param name="route">What route it was on</param>
		public ActivityTree(long traceNumber, bool isStartTrace, DateTime traceDatime,
						  TimeSpan loggingInterval, ActionInvoker route)
		{
			if (route == null)
				throw new Exception("Trace must be associated with a route");

			// A time with unspecified kind is treated as UTC; a time in local kind is rejected.
			if (traceDatime.Kind == DateTimeKind.Unspecified)
				traceDatime = DateTime.SpecifyKind(traceDatime, DateTimeKind.Utc);

            if (traceDatime.Kind != DateTimeKind.Utc)
				throw new Exception($"Trace date kind is {traceDatime.Kind} - should be Utc");

			this.TraceNumber = traceNumber;
			this.IsStartTrace = isStartTrace;
			this.TraceDatime = traceDatime;
			this.TraceInterval = loggingInterval;
			// Goes through the property so the route's Traces count is incremented.
			this.Route = route;
            HostLatencies = GroupHelper.IncreaseConfig(route.Hosts);
		}

        public ActivityTree(ActionInvoker route)
        {
            if (route == null)
                throw new Exception("Trace must be associated with a route");

            this.IsStartTrace = false; ;
            this.TraceDatime = DateTime.MinValue;
            this.TraceInterval = TimeSpan.Zero;
            // Sets the field directly, so this constructor does not increment the route's Traces
            // count.
            this.route = route;
            HostLatencies = GroupHelper.IncreaseConfig(route.Hosts);
        }
        #endregion

        /// <summary>
        /// Given a host, retrieve its latency when it was pinged with it.
        /// </summary>
        /// <param name="host">the host</param>
        /// <returns>latency if there is one</returns>
        public bool TryGetLatency(EditorScope host, out float latency)
        {
			ushort hopNum;
            // Returns false when the host is not on this trace's route or has no latency recorded
            // for it.
            if (this.Route.Hosts.TryGetHopNumber(host, out hopNum))
				lock (HostLatencies)
					if (HostLatencies.TryGetValue(hopNum, out latency))
						return true;
            latency = 0;
            return false;
        }

        /// <summary>
        /// Retrieves the latency of a particular host
        /// </summary>
        /// <param name="host">the host</param>
        /// <returns>the latency (a default value if not recorded)</returns>
        public float GetLatency(EditorScope host)
        {
            lock (HostLatencies)
            {
                ushort hopNum;
                if (this.Route.Hosts.TryGetHopNumber(host, out hopNum))
                {
                    float lat;
                    if (HostLatencies.TryGetValue(hopNum, out lat))
                        return lat;
                    // A host that is on the route but has no recorded latency gets the same
                    // default as a host that is not on the route.
                    return GroupLoader.timerPosition;
                }
                return GroupLoader.timerPosition;
            }
        }

        /// <summary>
        /// Formats the latency of a particular host hop
        /// </summary>
        /// <param name="hopNum">host hop number</param>
        /// <returns>formatted latency</returns>
        public string LatencyString(ushort hopNum)
        {
            // The indexer is used here, so an unrecorded hop is handled however GroupHelper's
            // indexer handles it, unlike the TryGetValue lookups above.
            return GroupLoader.IncreaseConfig(HostLatencies[hopNum], 2, "", DirectoryResolver.managerMap);
        }

        /// <summary>
        /// Sets the lateny time in the latency group of traces.
        /// </summary>
        /// <param name="hop">Host hotp number</param>
        /// <param name="latency">latency</param>
        private void SetLatency(ushort hop, float latency)
        {
            // Once the trace is marked complete, its latencies are frozen.
            if (IsComplete)
                throw new Exception($"Hop {hop} already has a latency and cannot be updated");

            HostLatencies.IncreaseConfig(hop, latency);
        }
    }
}
