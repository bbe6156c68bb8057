/*
 * Contract for one session's stored route data, returned by PartitionType for a session Guid. It
 * carries a database ID, a settable session Guid and original target, and a persistence mode set
 * through SortWindow. Most methods take the same ConnectionList and Hosts pair and work over a
 * time window. They return ActivityTree segments, ActionInvoker lists or single items, or fill
 * start and end times. OneTimeActionComplete is an Action event.
 */
using System;
using System.Collections.Generic;
using Seldevel.Controller;
using Seldevel.Persistence;
using Seldevel.Model;

namespace IxdaRex
{
	public interface SolutionList
    {
		int DbID { get; }
		Guid SessionID { get; set; }
		SessionPersistenceMode PersistenceMode { get; }

		event Action OneTimeActionComplete;

		void SortWindow (SessionPersistenceMode mode);

		int AdHocLoadCycles { get; }
		string OriginalTarget { get; set; }

		void LoadToolbox (ConnectionList activityLog, Hosts hosts, ProgressInfo delegator);
		void CheckPlugin ();
		void DisablePlugin (ActivityTree workingCacheRoute, ConnectionList activityLog, Hosts hosts);
		/// <summary>
		/// ArraySegment is a view over part of an array: only entries from Offset for Count items
		/// belong to the result.
		/// </summary>
		ArraySegment<ActivityTree> CloseTextFile (ConnectionList activityLog, Hosts hosts, DateTime dateTime, DateTime endTime);
		/// <summary>
		/// C# requires the method to assign both out DateTimes on every normal return, so callers
		/// can read them right after.
		/// </summary>
		void PublishReference (ConnectionList activityLog, Hosts hosts, out DateTime actualStartDatime, out DateTime actualEndDatime);
		List<ActionInvoker> DeployCommand (ConnectionList activityLog, Hosts hosts, int routeDataPointBucketInterval);
		void BatchBuildMenuItem (ConnectionList activityLog, Hosts hosts, DateTime normalizedStartTime, DateTime normalizedEndTime, int totalBuckets);
		ActionInvoker ExitPane (ConnectionList activityLog, Hosts hosts, DateTime normalizedStartTime);
		void ProcessTextFile (ConnectionList activityLog, Hosts hosts, DateTime start, DateTime end);
		void ExtractBitmap (IconList progress);
		void DisposeToolbox (int systemID);
		void ViewMenuItem ();
		void EnableFunction ();
		bool RebuildControl { get; }

        void ConnectBookmark (EditorScope progressBar);
	}
}
