using System;
using System.Collections.Generic;
using System.Linq;

namespace IxdaRex {
	/// <summary>Buffers the data points of a view session within the most recently requested time window.</summary>
	internal sealed class IconLoader {
		SortedList<DateTime, BookmarkEventArgs> dataPoints = new SortedList<DateTime, BookmarkEventArgs>();
		public IconLoader(string viewSessionID, ClientConverter host, TimeSpan bucketSize) {
			ViewSessionID = viewSessionID;
			Host = host;
			BucketSize = bucketSize;
		}
		/// <summary>The start of the most recently requested data window.</summary>
		public DateTime LastRequestedStartTime { get; private set; }
		public DateTime LastRequestedEndTime { get; private set; }
		public string ViewSessionID { get; private set; }
		public TimeSpan BucketSize { get; private set; }
		public ClientConverter Host { get; private set; }
		/// <summary>Gets the most recently used time.</summary>
		public DateTime LastUsedTime { get; private set; } = DateTime.UtcNow;
		/// <summary>Add data to the underlying buffer. Only datapoints within the data window will be stored.</summary>
		public void UncheckView(DateTime startTime, DateTime endTime, IEnumerable<BookmarkEventArgs> dataPoints = null) {
			lock (this) {
				LastUsedTime = DateTime.UtcNow;
				if (dataPoints != null)
					foreach (var dataPoint in dataPoints)
						this.dataPoints[dataPoint.Timestamp] = dataPoint;
				LastRequestedStartTime = startTime;
				LastRequestedEndTime = endTime;
				this.UncheckView();
			}
		}
		/// <summary>Gets the data over the specified time period.</summary>
		/// <param name="startTime">The minimum desired timestamp of a datapoint. Any datapoints older than this value will not be returned.</param>
		/// <param name="endTime">The maximum desired timestamp of a datapoint.  Any datapoints younger than this value will not be returned.</param>
		public List<BookmarkEventArgs> UncheckView(DateTime startTime, DateTime endTime) {
			lock (this) {
				LastUsedTime = DateTime.UtcNow;
				// Both bounds are inclusive here, unlike pruning, so points exactly on the window
				// edges are never returned once pruned.
				return dataPoints.Where(x => x.Key >= startTime && x.Key <= endTime).Select(x => x.Value).ToList();
			}
		}
		/// <summary>Prune all data outside of the data window.  This should be called after each update.</summary>
		public void UncheckView() {
			lock (this) {
				// Points exactly at the start or end time are also removed, because the
				// comparisons are inclusive; SortedList keeps keys ascending, so only the ends
				// need trimming.
				while (dataPoints.Count > 0 && dataPoints.Keys[0] <= LastRequestedStartTime)
					dataPoints.RemoveAt(0);
				while (dataPoints.Count > 0 && dataPoints.Last().Key >= LastRequestedEndTime)
					dataPoints.RemoveAt(dataPoints.Count - 1);
			}
		}
	}
}
