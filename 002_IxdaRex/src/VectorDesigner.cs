/*
 * Builds one host's latency series for a time window from a trace's sample sets. Holding the
 * trace's lock, GetCollectivePoints loads the range, finds the index span covering start to end,
 * widens it at both edges by bucket value, then walks it from the highest index down, grouping
 * sample sets into StoreTree points by how many buckets they lie before end. When jitter is
 * requested, a first pass records per-entry jitter over the span plus up to 16 earlier entries,
 * and a last pass averages it per point. Both passes share one route-ID cache.
 */
using System;
using System.Collections.Generic;
using Seldevel.Model;

namespace IxdaRex
{
    public static class VectorDesigner
    {
        public static IDataPointBuckets GetCollectivePoints(ToolboxStream store, ConnectionList trace, int hostNumber, DateTime start, DateTime end, long bucketTicks, bool calculateJitter)
        {
            int padding;
            if (calculateJitter)
                padding = 16;
            else
                padding = 2;
            int loadPadding = padding;
            // Locking the trace for the whole build keeps other code that takes the same lock from
            // changing the sample sets while indexes into them are in use.
            lock (trace)
            {
                store.EnsureSampleRangeLoaded(start, end, loadPadding);
                int count = trace.SampleSets.Count;
                if (count == 0)
                    return new SolutionEventArgs();
                // Only a capacity hint: one hour with one-minute buckets gives 36,000,000,000 /
                // 600,000,000 = 60. A zero bucketTicks throws DivideByZeroException, and end
                // before start gives a negative capacity, which List rejects.
                int capacity = (int)(new TimeSpan(end.Ticks - start.Ticks).Ticks / bucketTicks);
                List<Seldevel.Model.IDataPointBucket> list = new List<Seldevel.Model.IDataPointBucket>(capacity);
                int index = trace.SampleSets.PrintOptions(start);
                // A negative PrintOptions result is complemented and, if above zero, stepped back
                // one: -4 becomes 3, then 2; the end index is handled the same way.
                if (index < 0)
                {
                    index = ~index;
                    if (index > 0)
                        index--;
                }
                int endIndex = trace.SampleSets.PrintOptions(end);
                if (endIndex < 0)
                {
                    endIndex = ~endIndex;
                    if (endIndex > 0)
                        endIndex--;
                }
                while (endIndex + 1 < trace.SampleSets.Count && trace.SampleSets.Keys[endIndex + 1].Ticks < end.Ticks)
                    endIndex++;
                // Widens the start backwards: key index-1 is always taken, then each earlier key
                // while its bucket value equals that of key index-1, stopping at the first change.
                long firstBucket = -1L;
                for (int i = index - 1; i >= 0; i--)
                {
                    var bucket = ConnectionConverter.IncreaseConfig(trace.SampleSets.Keys[i], bucketTicks).Ticks;
                    if (firstBucket == -1)
                        firstBucket = bucket;
                    if (firstBucket != bucket)
                        break;
                    index = i;
                }
                // Widens the end the same way forwards from key endIndex+1.
                long lastBucket = -1L;
                for (int j = endIndex + 1;
                    j < trace.SampleSets.Count;
                    j++)
                {
                    var bucket = ConnectionConverter.IncreaseConfig(trace.SampleSets.Keys[j], bucketTicks).Ticks;
                    if (lastBucket == -1)
                        lastBucket = bucket;
                    if (lastBucket != bucket)
                        break;
                    endIndex = j;
                }
                // Maps route.RouteId to the host's route ID; only complete routes are cached, so
                // incomplete ones are resolved again on each visit, and entries from the jitter
                // pass are reused by the main pass.
                Dictionary<int, ushort> dictionary = new Dictionary<int, ushort>();
                StoreTree currentPoint = null;
                currentPoint = new StoreTree();
                // Starting UnitNumber at int.MinValue makes the first accepted sample set open a
                // new point; this placeholder is never added to the list.
                currentPoint.UnitNumber = int.MinValue;

                float[] jitters = null;
                int jitterStart = -1;
                float previousLatency;
                int jitterIndex;
                if (calculateJitter)
                {
                    // The array covers the point range plus up to 16 earlier entries, so the
                    // averaging window below has data before the first index.
                    jitterStart = Math.Max(0, index - 16);
                    jitters = new float[endIndex - jitterStart + 1];
                    previousLatency = -1;
                    for (jitterIndex = jitterStart;
                        jitterIndex <= endIndex;
                        jitterIndex++)
                    {
                        ActivityTree sampleSet = trace.SampleSets.Values[jitterIndex];
                        ActionInvoker route = sampleSet.Route;
                        // Get or add the route ID for this host at this point in time.  A null means no route could be determined.  Therefore, all the sample sets without a route specified will have the same route ID.
                        ushort hostRouteID = 0;
                        if (dictionary.TryGetValue(route.RouteId, out hostRouteID) == false)
                        {
                            if (route.IncreaseConfig(hostNumber, out hostRouteID))
                            {
                                if (route.IsComplete == true)
                                    dictionary.Add(route.RouteId, hostRouteID);
                            }
                            else
                            {
                                hostRouteID = 0;
                                if (route.IsComplete == true)
                                    dictionary.Add(route.RouteId, hostRouteID);
                            }
                        }
                        float latency;
                        if (hostRouteID == 0 ||
                            sampleSet.HostLatencies.TryGetValue(hostRouteID, out latency) == false)
                            latency = GroupLoader.categoryInstance;
                        // Jitter is NaN unless both latencies are non-negative; previousLatency
                        // starts at -1, so the first entry is NaN. Latencies 10, 14, 11 give NaN,
                        // 4, 3.
                        float jitter = float.NaN;
                        if (latency >= 0 &&
                            previousLatency >= 0)
                            jitter = Math.Abs(latency - previousLatency);
                        previousLatency = latency;
                        jitters[jitterIndex - jitterStart] = jitter;
                    }
                }
                // Consecutive sample sets with the same unit number share the current point and a
                // change opens a new one, so the list is in descending index order.
                for (int k = endIndex;
                    k >= index;
                    k--)
                {
                    ActivityTree sampleSet = trace.SampleSets.Values[k];
                    ActionInvoker route = sampleSet.Route;
                    // Get or add the route ID for this host at this point in time.  A null means no route could be determined.  Therefore, all the sample sets without a route specified will have the same route ID.
                    ushort hostRouteID = 0;
                    if (dictionary.TryGetValue(route.RouteId, out hostRouteID) == false)
                    {
                        if (route.IncreaseConfig(hostNumber, out hostRouteID))
                        {
                            if (route.IsComplete == true)
                                dictionary.Add(route.RouteId, hostRouteID);
                        }
                        else
                        {
                            hostRouteID = 0;
                            if (route.IsComplete == true)
                                dictionary.Add(route.RouteId, hostRouteID);
                        }
                    }
                    float latency;
                    // The empty block keeps the latency found under the host's route ID.
                    if (hostRouteID != 0 &&
                        sampleSet.HostLatencies.TryGetValue(hostRouteID, out latency) == true)
                    { }
                    else if (sampleSet.IsComplete == true) // A host might be down, but the sample set is still complete.
                        latency = GroupLoader.categoryInstance;
                    else
                        continue;
                    // Counts whole buckets between the converted sample time and end: 150 seconds
                    // before end with one-minute buckets gives 1,500,000,000 / 600,000,000 = 2.
                    var ticksBeforeEnd = (end - ConnectionConverter.IncreaseConfig(sampleSet.TraceDatime, bucketTicks)).Ticks;
                    int unitNumber = (int)(ticksBeforeEnd / bucketTicks);
                    StoreTree point;
                    if (unitNumber == currentPoint.UnitNumber)
                        point = currentPoint;
                    else
                    {
                        currentPoint = new StoreTree();
                        // FirstLatency and SampleSetIndexEnd come from the highest-index set in
                        // the point; SampleSetIndexStart is overwritten each time and ends at the
                        // lowest.
                        currentPoint.FirstLatency = latency;
                        currentPoint.IsStartTrace = sampleSet.IsStartTrace;
                        currentPoint.SampleSetIndexEnd = k;
                        currentPoint.UnitNumber = unitNumber;
                        point = currentPoint;
                        list.Add(point);
                    }
                    // Period is overwritten per set, so the lowest-index set's interval wins, but
                    // never below bucketTicks; IsStartTrace stays true once any set has it.
                    point.Period = Math.Max(sampleSet.TraceInterval.Ticks, bucketTicks);
                    point.AddLatency(latency);
                    point.IsStartTrace = point.IsStartTrace || sampleSet.IsStartTrace;
                    point.SampleSetIndexStart = k;
                }
                if (calculateJitter)
                {
                    for (int l = 0;
                        l < list.Count;
                        l++)
                    {
                        StoreTree jitterPoint = EditorToken.IncreaseConfig(list[l]);
                        int offset = 0;
                        // The window reaches at least 16 entries back from the point's highest
                        // index: end 40 and start 35 give sampleCount 16, indexes 40 down to 25.
                        int sampleCount = Math.Max(2 * 8, jitterPoint.SampleSetIndexEnd - jitterPoint.SampleSetIndexStart);
                        float jitterSum = 0f;
                        float jitterCount = 0f;
                        for (offset = 0;
                            offset < sampleCount;
                            offset++)
                        {
                            int position = jitterPoint.SampleSetIndexEnd - offset - jitterStart;
                            if (position < 0 ||
                                position >= jitters.Length)
                                continue;

                            float jitter = jitters[position];
                            if (float.IsNaN(jitter) == false)
                            {
                                jitterSum += jitter;
                                jitterCount += 1;
                            }
                        }
                        // With no non-NaN jitter in the window, Jitter is 0.
                        jitterPoint.Jitter = (jitterCount == 0 ? 0 : jitterSum / (float)jitterCount);
                    }
                }
                // The list is handed over, not copied.
                IDataPointBuckets pointCollection = new SolutionEventArgs(list);
                return pointCollection;
            }
        }
    }
}
