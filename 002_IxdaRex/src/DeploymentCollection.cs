/*
 * Caches the time-stamped MenuItemTable items for one view session and host, kept in timestamp
 * order. Update merges new items and records the last requested time window, then Trim drops items
 * outside that window. GetRange returns the items whose timestamps fall inside a given inclusive
 * range. Each public call takes the lock on the instance and stamps LastUsedTime.
 */
using IxdaRex;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Seldevel.Controller;
using Seldevel.Model;

namespace IxdaRex
{
	
	internal sealed class DeploymentCollection
	{
        /// <summary>
        /// Keys are each item's Timestamp, so an item with a timestamp already present replaces the
        /// stored one; ascending key order lets Trim cut from both ends.
        /// </summary>
        private System.Collections.Generic.SortedList<System.DateTime, MenuItemTable> _entries = new System.Collections.Generic.SortedList<System.DateTime, MenuItemTable>();
		
		public DeploymentCollection(string viewSessionID, EditorScope host, TimeSpan bucketSize)
		{
			ViewSessionID = viewSessionID;
			Host = host;
			BucketSize = bucketSize;
		}


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime lastRequestedStartTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime lastRequestedEndTime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string viewSessionID;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TimeSpan bucketSize;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private EditorScope host;

        public DateTime LastRequestedStartTime
		{
			get{ return lastRequestedStartTime; } private set { lastRequestedStartTime = value; }
		}
		
		
		public DateTime LastRequestedEndTime
		{
			get { return lastRequestedEndTime; }
			private set{ lastRequestedEndTime = value; }
		}
		
		
		public string ViewSessionID
		{
			get{ return viewSessionID; }
			private set {viewSessionID = value; }
		}

		public TimeSpan BucketSize
		{
			get { return bucketSize; }
			private set { bucketSize = value; }
		}

		public EditorScope Host
		{
			get { return host; }
			private set { host = value; }
		}

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private DateTime lastUsedTime = DateTime.UtcNow;

        public DateTime LastUsedTime
		{
			get { return lastUsedTime; }
			private set { lastUsedTime = value; }
		}
		
		/// <summary>
		/// The window is stored before Trim runs, so trimming uses the new bounds; with items from
		/// 10:00 to 10:30 and Update(10:10, 10:20), only the items from 10:10 through 10:20 remain.
		/// </summary>
		public void Update(DateTime start, DateTime end, IEnumerable<MenuItemTable> data = null)
		{
			lock (this)
			{
				LastUsedTime = DateTime.UtcNow;
				if (data != null)
				{
					foreach (MenuItemTable d in data)
					{
						_entries[d.Timestamp] = d;
					}
				}
				LastRequestedStartTime = start;
				LastRequestedEndTime = end;
				// Trim takes the same lock again; Monitor locks are re-entrant, so this does not
				// deadlock.
				Trim();
			}
		}
		
		
		public List<MenuItemTable> GetRange(DateTime start, DateTime end)
		{
            var filter = new Node();
            filter.start = start;
            filter.end = end;
			lock (this)
			{
				LastUsedTime = DateTime.UtcNow;
				// Both range ends are inclusive, and the list is built inside the lock, so the
				// caller gets a separate list.
				return _entries.Where(filter.IsInRange).Select((KeyValuePair<DateTime, MenuItemTable> d) => d.Value).ToList();
			}
		}

		
		public void Trim()
		{
			lock (this)
			{
				// Items before the start are removed from the front and items after the end from
				// the back; an item exactly on either bound is kept.
				while (_entries.Count > 0 && _entries.Keys[0] < LastRequestedStartTime)
				{
					_entries.RemoveAt(0);
				}
				while (_entries.Count > 0 && _entries.Keys.Last<DateTime>() > LastRequestedEndTime)
				{
					_entries.RemoveAt(_entries.Count - 1);
				}
			}
		}
		
 
		/// <summary>
		/// Carries the start and end that IsInRange compares each entry key against for GetRange.
		/// </summary>
		private sealed class Node
		{
			public Node()
			{
			}

			
			internal bool IsInRange(KeyValuePair<DateTime, MenuItemTable> d)
			{
				return d.Key >= start && d.Key <= end;
			}

			
            internal DateTime start;


            internal DateTime end;

		}
	}
}
