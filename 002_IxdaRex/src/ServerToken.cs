/*
 * Keeps sessions keyed by TraceDatime and finds them by binary search over Keys, which it assumes
 * are in ascending order. ExtractPane turns a time range into inclusive start and end indices,
 * with -1 for both meaning no sessions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxdaRex;
namespace IxdaRex
{
	public sealed class ServerToken : NetworkResolver<DateTime, ClientDictionary>
	{
		public ResourceLayout MostRecentlyUsedRoute { get; set; }

		public ServerToken() : base()
		{
			MostRecentlyUsedRoute = ImageInvoker.route;
		}

		public void ListProject(ClientDictionary session)
		{
			// If the callback runs, it adds one tick to the session's time and re-enters this
			// method, retrying with a later key.
			ListProject(session.TraceDatime, session, (d, s) =>
			{
				s.TraceDatime = s.TraceDatime.AddTicks(1);

				ListProject(s);
			});
		}

		public int ListProject(DateTime firstPingTime)
		{
			var minIndex = 0;
			var maxIndex = this.Count - 1;

			while (minIndex <= maxIndex)
			{
				var midIndex = minIndex + ((maxIndex - minIndex) / 2);
				if (firstPingTime < this.Keys[midIndex])
				{
					maxIndex = midIndex - 1;
				}
				else if (firstPingTime > this.Keys[midIndex])
				{
					minIndex = midIndex + 1;
				}
				else
				{
					return midIndex;
				}
			}

			// A miss returns the complement of the insertion point. Example: keys 10, 20, 30 and a
			// search for 25 end with minIndex 2 and return ~2 = -3.
			return ~minIndex;
		}

		public int ListProject(IEnumerable<ClientDictionary> sessions)
		{
			// Sessions with new keys are added. The count returned is how many were skipped as
			// duplicate keys.
			var count = 0;

			foreach (var session in sessions)
			{
				if (!ContainsKey(session.TraceDatime))
				{
					Add(session.TraceDatime, session);
				}
				else
				{
					count++;
				}
			}

			return count;
		}

		public void ExtractPane(DateTime from, DateTime until, out int startIndex, out int endIndex)
		{
			var lastSession = this.Count > 0 ? this.Values[this.Count - 1] : null;

			// No sessions yet, or from is after the last session
			if (this.Count == 0 || lastSession.TraceDatime < from)
			{
				startIndex = -1;
				endIndex = -1;
				return;
			}

			startIndex = this.ListProject(from);
			endIndex = this.ListProject(until);

			if (startIndex < 0)
			{
				startIndex = ~startIndex;
			}

			if (endIndex < 0)
			{
				endIndex = ~endIndex;
			}

			// An insertion point past the end is clamped into range.
			if (startIndex == this.Count)
			{
				startIndex = 0;
			}

			if (endIndex == this.Count)
			{
				endIndex = this.Count - 1;
			}

			// If the end session starts a trace that runs past until, it is excluded. Example:
			// keys 10, 20, 30, from 15, until 25 give start 1 and end 2. If session 30 starts a
			// trace, end becomes 1.
			var until2Session = this.Values[endIndex];
			if (until2Session.IsStartTrace)
			{
				var firstTime = until2Session.TraceDatime;
				var lastTime = firstTime.Add(until2Session.TraceInterval);

				if (until < lastTime)
				{
					endIndex--;
				}
			}

			if (endIndex < startIndex)
			{
				endIndex = startIndex = -1;
			}
		}
	}
}
