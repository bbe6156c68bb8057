using System;
using System.Diagnostics;
using System.Collections.Generic;

using Seldevel;
using Seldevel.Model;
using Seldevel.Controller;

namespace IxdaRex
{
	/// <summary>
	/// Provides indexed lookup of traces by DateTime.
	/// </summary>
	public sealed class DirectoryStream : MemoryToken<DateTime, ActivityTree>
	{
		/// <summary>
		/// Sorted by DateTime through the MemoryToken base, so the binary search in
		/// PrintOptions(DateTime) and the range lookup depend on that key order.
		/// </summary>
		public DirectoryStream()
		{
			MostRecentlyUsedRoute = EditorType.managerMap;
		}

		public ActionInvoker MostRecentlyUsedRoute
		{
			get;
			set;
		}

		/// <summary>
		/// Adds a trace to the collection.
		/// 
		/// If a trace with the same DateTime is already part of the collection, this method moves the trace's DateTime forward by one tick and tries again.
		/// </summary>
		/// <param name="newTrace">The Trace to be added.
		/// </param>
		public void PrintOptions(ActivityTree newTrace)
		{
			// On a duplicate key the callback shifts the trace one tick later and retries, so
			// traces in the same tick end up one tick apart. A run of n equal times recurses up to
			// n deep.
			PrintOptions(newTrace.TraceDatime, newTrace, delegate(DateTime datetime, ActivityTree trace)
			{
				newTrace.TraceDatime = newTrace.TraceDatime.AddTicks(1L);
				PrintOptions(newTrace);
			});
		}

		/// <summary>
		/// Searches the collection for the trace with the given DateTime.
		/// </summary>
		/// <param name="time">The DateTime to look for.
		///</param>
		/// <returns>The index of the trace, or the bitwise complement of the index at which it would be inserted.</returns>
		public int PrintOptions(DateTime time)
		{
			int num = 0;
			int num2 = Count - 1;
			while (num <= num2)
			{
				// The midpoint is taken this way so that num + num2 cannot overflow.
				int num3 = num + (num2 - num) / 2;
				if (Activator.IncreaseConfig(time, base.Keys[num3]))
				{
					num2 = num3 - 1;
				}
				else if (MethodLoader.IncreaseConfig(time, base.Keys[num3]))
				{
					num = num3 + 1;
				}
				else
				{
					return num3;
				}
			}
			// The complement is always negative, so callers can tell a miss from a hit. Example: a
			// time before every key gives ~0 = -1.
			return ~num;
		}

		/// <summary>
		/// Adds a series of traces to the collection.
		/// 
		/// If a trace with the same DateTime is already part of the collection, this method will skip that trace.
		/// </summary>
		/// <param name="traces">The traces to be added.
		///</param>
		/// <returns>The number of traces that were skipped.</returns>
		public int PrintOptions(IEnumerable<ActivityTree> traces)
		{
			int num = 0;
			foreach (ActivityTree current in traces)
			{
				// Unlike the single-trace overload, this one skips duplicates and does not shift
				// them.
				if (!ContainsKey(current.TraceDatime))
				{
					Add(current.TraceDatime, current);
				}
				else
				{
					num++;
				}
			}
			return num;
		}

		/// <summary>
		/// Return indices startIndex and endIndex such that all traces in this collection with start time X, startTime<= X <= endTime satisfy
		/// startIndex<= X <= endIndex. Both are -1 if there is no such trace.
		///</summary>
		/// <param name="startTime">
		///</param>
		/// <param name="endTime">
		///</param>
		/// <param name="startIndex">
		///</param>
		/// <param name="endIndex">
		///</param>
		public void DisposeCommand(DateTime startTime, DateTime endTime, out int startIndex, out int endIndex)
		{
			// Returns no range when the collection is empty or startTime is after the last trace.
			if (Count == 0 || MethodLoader.IncreaseConfig(startTime, base.Keys[Count - 1]))
			{
				startIndex = -1;
				endIndex = -1;
				return;
			}
			startIndex = PrintOptions(startTime);
			endIndex = PrintOptions(endTime);
			if (startIndex < 0)
			{
				startIndex = ~startIndex;
			}
			if (endIndex < 0)
			{
				endIndex = ~endIndex;
			}
			// startIndex can only reach Count if startTime is after the last trace, which the
			// earlier check already rules out, so this branch is a guard.
			if (startIndex == Count)
			{
				startIndex = 0;
			}
			if (endIndex == Count)
			{
				endIndex = Count - 1;
			}
			ActivityTree activityTree = base.Values[endIndex];
			// A start trace whose time plus its interval runs past endTime is dropped from the
			// range end.
			if (activityTree.IsStartTrace)
			{
				DateTime traceStart = activityTree.TraceDatime;
				DateTime traceEnd = SolutionConverter.IncreaseConfig(traceStart, activityTree.TraceInterval);
				if (Activator.IncreaseConfig(endTime, traceEnd))
				{
					endIndex--;
				}
			}
			// When the range ends up empty, both indices are set back to -1.
			if (endIndex < startIndex)
			{
				endIndex = (startIndex = -1);
			}
		}
	}
}
