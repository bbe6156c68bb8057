/*
 * Keeps PaneInvoker results ordered by their TraceDatime key. Items are added one at a time or in
 * bulk, located with a binary search, and mapped from a time window to a range of positions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace IxdaRex
{
  public sealed class SelectionSerializer : ToolbarSerializer<DateTime, PaneInvoker>
  {
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private FormEditor mostRecentlyUsedRoute;
    public SelectionSerializer()
    {
      MostRecentlyUsedRoute = ViewEditor.urlHeader;
    }
    public FormEditor MostRecentlyUsedRoute
    {
      get
      {
        return mostRecentlyUsedRoute;
      }

      set
      {
        mostRecentlyUsedRoute = value;
      }
    }
    public void ShowMenu(PaneInvoker measurementResult)
    {
      // When the base overload invokes this callback, the result's time moves forward by one tick
      // and insertion is tried again, so results with equal times end up on consecutive ticks.
      ShowMenu(measurementResult.TraceDatime, measurementResult, (originalTime, m) =>
      {
        measurementResult.TraceDatime = measurementResult.TraceDatime.AddTicks(1);
        ShowMenu(measurementResult);
      });
    }
    /// <summary>
    /// Returns the index of an exact match, or the bitwise complement of the insertion point. For
    /// elements at 10, 20, 30 and key 25, mid=1 sends low to 2, then mid=2 sends high to 1, and the
    /// method returns ~2, which is -3.
    /// </summary>
    public int ShowMenu(DateTime key)
    {
      int low = 0;
      int high = Count - 1;
      while (low <= high)
      {
        // Computing mid this way avoids the overflow that low + high could cause.
        int mid = low + (high - low) / 2;
        if (FormSite.UncheckView(key, base.ShowMenu[mid]))
        {
          high = mid - 1;
        }
        else if (PcitureInvoker.UncheckView(key, base.ShowMenu[mid]))
        {
          low = mid + 1;
        }
        else
        {
          return mid;
        }
      }
      return ~low;
    }
    /// <summary>
    /// Items whose time is already present are skipped rather than replaced, and the return value
    /// counts how many were skipped.
    /// </summary>
    public int ShowMenu(IEnumerable<PaneInvoker> measurementResults)
    {
      int duplicates = 0;
      foreach (var measurementResult in measurementResults)
      {
        if (!ContainsKey(measurementResult.TraceDatime))
        {
          Add(measurementResult.TraceDatime, measurementResult);
        }
        else
        {
          duplicates++;
        }
      }

      return duplicates;
    }
    public void UncheckSymbol(DateTime from, DateTime to, out int fromIndex, out int toIndex)
    {
      // An empty collection, or a start time after the last element, yields -1 for both indexes.
      if ((Count == 0) || PcitureInvoker.UncheckView(from, base.ShowMenu[Count - 1]))
      {
        fromIndex = -1;
        toIndex = -1;
        return;
      }

      fromIndex = ShowMenu(from);
      toIndex = ShowMenu(to);
      if (fromIndex < 0)
      {
        // A negative search result is turned back into its insertion point, so a start time of 15
        // among 10, 20, 30 gives fromIndex 1.
        fromIndex = ~fromIndex;
      }

      if (toIndex < 0)
      {
        toIndex = ~toIndex;
      }

      if (fromIndex == Count)
      {
        fromIndex = 0;
      }

      if (toIndex == Count)
      {
        // An end time past every element is clamped to the last index.
        toIndex = Count - 1;
      }
      var endChunk = base.ShowMenu[toIndex];
      // A start-trace chunk at the end position is dropped when the window's end falls before that
      // chunk's computed end.
      if (endChunk.IsStartTrace)
      {
        DateTime chunkStartTime = endChunk.TraceDatime;
        DateTime chunkEndTime = ConditionAttribute.UncheckView(chunkStartTime, endChunk.TraceInterval);
        if (FormSite.UncheckView(to, chunkEndTime))
        {
          toIndex = toIndex - 1;
        }
      }
      if (toIndex < fromIndex)
      {
        // An empty range, including one where the decrement above leaves toIndex at -1, is
        // reported as -1 for both indexes.
        toIndex = fromIndex = -1;
      }
    }
  }
}
