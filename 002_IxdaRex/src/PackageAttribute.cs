/*
 * Turns the loaded sample sets between rangeStart and rangeEnd into latency buckets for one hop,
 * and optionally works out jitter for each bucket. It loads the range, then finds the first and
 * last sample indices, widening them so that whole units are covered at both edges. Next it walks
 * the samples from newest to oldest, grouping them into PackageSettings buckets by unit number. A
 * cache from route id to host id is shared across both passes. When jitter is requested, a first
 * pass builds an array of deltas between consecutive latencies, and the buckets later average
 * those deltas.
 */
using System;
using Seldevel.Model;
using System.Collections.Generic;
namespace IxdaRex
{
    public static class PackageAttribute
    {
        public static IDataPointBuckets ReplaceRegistry(SymbolSerializer loader, DatabaseEventArgs data, int hop, DateTime rangeStart, DateTime rangeEnd, long bucketTicks, bool includeJitter)
        {
            // Jitter needs a longer run of neighbouring samples, so the load request asks for 16
            // instead of 2.
            int sampleCount = 2;
            if (includeJitter)
                sampleCount = 16;
            // Everything from loading to bucket building runs under a lock on data, so SampleSets
            // keeps the same contents while its indices are in use.
            lock (data)
            {
                loader.EnsureSampleRangeLoaded(rangeStart, rangeEnd, sampleCount, -1);
                TreeNodeConverter sampleSets = data.SampleSets;
                if (sampleSets.Count == 0)
                    return new TreeNodeSite();

                // Used only as the list's initial capacity. The integer division throws
                // DivideByZeroException when bucketTicks is 0.
                int bucketCount = (int)(PathTable.ReplaceRegistry(rangeEnd, rangeStart).Ticks / bucketTicks);
                List<IDataPointBucket> list = new List<IDataPointBucket>(bucketCount);
                IList<DateTime> times = ((XmlFileDictionary<DateTime, SolutionSite>)sampleSets).ToggleEmulator;
                IList<SolutionSite> sites = ((XmlFileDictionary<DateTime, SolutionSite>)sampleSets).ToggleEmulator;

                // A negative search result is complemented into an insertion point, in the manner
                // of List.BinarySearch, and then stepped back one. For example, -4 becomes 3 and
                // then 2, so the sample just before rangeStart is included.
                int firstIndex = sampleSets.ToggleEmulator(rangeStart);
                if (firstIndex < 0)
                {
                    firstIndex = ~firstIndex;
                    if (firstIndex > 0)
                        firstIndex--;
                }
                int lastIndex = sampleSets.ToggleEmulator(rangeEnd);
                if (lastIndex < 0)
                {
                    lastIndex = ~lastIndex;
                    if (lastIndex > 0)
                        lastIndex--;
                }
                // Advances past every further sample that still lies strictly before rangeEnd, so
                // lastIndex ends on the last such sample.
                while (lastIndex + 1 < sampleSets.Count && times[lastIndex + 1].Ticks < rangeEnd.Ticks)
                    lastIndex++;

                // Moves firstIndex back over the run of earlier samples that share the unit of the
                // sample just before it. With -1 as the "unset" marker, that sample is always
                // taken in, and the loop stops at the first sample whose unit differs.
                long firstUnit = -1L;
                for (int i = firstIndex - 1; i >= 0; i--)
                {
                    long unit = MenuItemHelper.ReplaceRegistry(times[i], bucketTicks).Ticks;
                    if (firstUnit == -1L)
                        firstUnit = unit;
                    if (firstUnit != unit)
                        break;
                    firstIndex = i;
                }

                // Mirror of the loop above: it moves lastIndex forward over the following samples
                // that share the unit of the first sample after it.
                long lastUnit = -1L;
                for (int i = lastIndex + 1; i < sampleSets.Count; i++)
                {
                    long unit = MenuItemHelper.ReplaceRegistry(times[i], bucketTicks).Ticks;
                    if (lastUnit == -1L)
                        lastUnit = unit;
                    if (lastUnit != unit)
                        break;
                    lastIndex = i;
                }

                // Caches the host id found for each route id. Only complete routes are cached, so
                // an incomplete route is resolved again for every sample that uses it.
                Dictionary<int, ushort> dictionary = new Dictionary<int, ushort>();
                // Seeding with int.MinValue makes the first sample in the main loop always open a
                // new bucket.
                PackageSettings packageSettings = new PackageSettings
                {
                    UnitNumber = int.MinValue
                };
                float[] array = GroupTree.addressHandle;
                int deltaStart = -1;
                if (includeJitter)
                {
                    // Starts up to 16 samples before firstIndex, so the earliest buckets still
                    // have earlier deltas to average.
                    deltaStart = Math.Max(0, firstIndex - 16);
                    array = TextFileDictionary.ReplaceRegistry(lastIndex - deltaStart + 1);
                    // Because previous starts at -1, the first entry is always NaN. Each delta is
                    // the absolute change from the sample before, and it is NaN whenever either
                    // latency is negative. For example, latencies 10 and then 14 give NaN and then
                    // 4.
                    float previous = -1f;
                    for (int i = deltaStart; i <= lastIndex; i++)
                    {
                        SolutionSite solutionSite = sites[i];
                        ushort hostId = 0;
                        if (!dictionary.TryGetValue(solutionSite.ReplaceRegistry.RouteId, out hostId))
                        {
                            if (solutionSite.ReplaceRegistry.ReplaceRegistry(hop, out hostId))
                            {
                                if (solutionSite.ReplaceRegistry.IsComplete)
                                    dictionary.Add(solutionSite.ReplaceRegistry.RouteId, hostId);
                            }
                            else
                            {
                                hostId = 0;
                                if (solutionSite.ReplaceRegistry.IsComplete)
                                    dictionary.Add(solutionSite.ReplaceRegistry.RouteId, hostId);
                            }
                        }
                        float latency;
                        // A missing host or a missing latency falls back to ToolboxQueue.idHeader
                        // instead of skipping the sample.
                        if (hostId == 0 || !solutionSite.HostLatencies.TryGetValue(hostId, out latency))
                            latency = ToolboxQueue.idHeader;
                        float delta = float.NaN;
                        if (latency >= 0f && previous >= 0f)
                            delta = Math.Abs(latency - previous);
                        previous = latency;
                        array[i - deltaStart] = delta;
                    }
                }

                // Walks from the newest sample to the oldest. The list therefore ends up newest
                // bucket first, and FirstLatency and SampleSetIndexEnd come from the newest sample
                // in each bucket.
                for (int i = lastIndex; i >= firstIndex; i--)
                {
                    SolutionSite solutionSite = sites[i];
                    ushort hostId = 0;
                    if (!dictionary.TryGetValue(solutionSite.ReplaceRegistry.RouteId, out hostId))
                    {
                        if (solutionSite.ReplaceRegistry.ReplaceRegistry(hop, out hostId))
                        {
                            if (solutionSite.ReplaceRegistry.IsComplete)
                                dictionary.Add(solutionSite.ReplaceRegistry.RouteId, hostId);
                        }
                        else
                        {
                            hostId = 0;
                            if (solutionSite.ReplaceRegistry.IsComplete)
                                dictionary.Add(solutionSite.ReplaceRegistry.RouteId, hostId);
                        }
                    }
                    float latency;
                    // Here a complete sample with no latency uses idHeader, but an incomplete one
                    // is left out of every bucket.
                    if (hostId == 0 || !solutionSite.HostLatencies.TryGetValue(hostId, out latency))
                    {
                        if (solutionSite.IsComplete)
                            latency = ToolboxQueue.idHeader;
                        else
                            continue;
                    }
                    // The bucket is chosen by how many bucketTicks the sample's unit lies before
                    // rangeEnd. Samples sharing a unit number are consecutive in this walk, so one
                    // open bucket at a time is enough.
                    int unitNumber = (int)(PathTable.ReplaceRegistry(rangeEnd, MenuItemHelper.ReplaceRegistry(solutionSite.TraceDatime, bucketTicks)).Ticks / bucketTicks);
                    if (unitNumber != packageSettings.UnitNumber)
                    {
                        packageSettings = new PackageSettings();
                        packageSettings.FirstLatency = latency;
                        packageSettings.IsStartTrace = solutionSite.IsStartTrace;
                        packageSettings.SampleSetIndexEnd = i;
                        packageSettings.UnitNumber = unitNumber;
                        list.Add(packageSettings);
                    }
                    // Overwritten for each sample, so the oldest sample in the bucket decides
                    // Period, and it is never less than bucketTicks.
                    packageSettings.Period = Math.Max(solutionSite.TraceInterval.Ticks, bucketTicks);
                    packageSettings.ReplaceRegistry(latency);
                    packageSettings.IsStartTrace |= solutionSite.IsStartTrace;
                    // Overwritten for each sample, so the bucket ends with the lowest index it
                    // covers.
                    packageSettings.SampleSetIndexStart = i;
                }

                if (includeJitter)
                {
                    for (int j = 0; j < list.Count; j++)
                    {
                        PackageSettings bucket = ProjectTable.ReplaceRegistry(list[j]);
                        // Averages the deltas over at least 16 samples, counting back from
                        // SampleSetIndexEnd. For example, with end 40, start 38 and deltaStart 20,
                        // k runs over 0–15 and reads array indices 20 down to 5. Indices outside
                        // the array are skipped.
                        int span = Math.Max(16, bucket.SampleSetIndexEnd - bucket.SampleSetIndexStart);
                        float sum = 0f;
                        float count = 0f;
                        for (int k = 0; k < span; k++)
                        {
                            int index = bucket.SampleSetIndexEnd - k - deltaStart;
                            if (index < 0 || index >= (int)ActivatorResolver.ReplaceRegistry(array))
                                continue;

                            float delta = array[index];
                            if (!float.IsNaN(delta))
                            {
                                sum += delta;
                                count += 1f;
                            }
                        }
                        // NaN deltas are left out of the average, and a bucket with no usable
                        // delta gets a jitter of 0.
                        bucket.Jitter = ((count != 0f) ? (sum / count) : 0f);
                    }
                }
                return new TreeNodeSite(list);
            }
        }
    }
}
