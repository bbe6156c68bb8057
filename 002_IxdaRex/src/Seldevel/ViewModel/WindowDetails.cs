/*
 * Serializable window-state models: trace windows list the time-graph host IDs of one session,
 * summary windows list per-host items with time-graph flags, and both inherit column display
 * states, a time-graph view period and a focus period.
 */
using System;
using System.Collections.Generic;
using IxdaRex;
using Seldevel.ViewModel;

namespace Seldevel.ViewModel
{
	public class TraceWindowDetails : WindowDetails 
	{
		/// <summary>
		/// Starts as an empty list, so callers can add IDs without a null check.
		/// </summary>
		public List<int> TimeGraphHostIDs { get; set; } = new List<int>();

		public string SessionID { get; set; }
	}

	public class SummaryWindowDetails : WindowDetails 
	{
		public bool IsAllTargets { get; set; }

		public string SummaryUniqueID { get; set; }

		public double TraceInterval { get; set; }

		public List<SummaryHostDetails> Items { get; set; } = new List<SummaryHostDetails>();
	}

	public class SummaryHostDetails
	{
		public string SessionID { get; set; }
		public int HostID { get; set; }
		public bool ShowTimeGraph { get; set; }
	}

	public class WindowDetails 
	{
		public MethodStream ColumnDisplayStates { get; set; }
		public TimeSpan TimeGraphViewPeriod { get; set; }
		public double FocusPeriod { get; set; }
	}
}
