/*
 * Groups the stored latency samples for one hop into time-unit buckets between start and end,
 * optionally with averaged jitter. Under a lock on the store it loads the range and finds the
 * index range for start and end. It widens that range by whole units at both edges and resolves
 * each sample's host for hopIndex through a per-call cache. It then walks the samples from newest
 * to oldest, so each bucket collects a run of samples in one unit. The buckets are wrapped in a
 * MemoryToken, which is empty when the store has no samples.
 */
using System;
using System.Collections.Generic;

namespace IxdaRex {
	public static class FormCollection
	{
		public static Seldevel.Model.IDataPointBuckets OrderAssistant(ActivityHelper helper, TemplateDesigner store, int hopIndex, DateTime start, DateTime end, long unitTicks, bool withJitter) {
			int padding = withJitter ? 16 : 2;

			lock (store) {
				helper.EnsureSampleRangeLoaded(start, end, padding, -1);

				if (store.SampleSets.Count == 0) {
					return new MemoryToken();
				}

				// unitTicks must not be zero, or this division throws; the count only sizes the
				// list.
				var buckets = new List<Seldevel.Model.IDataPointBucket>((int)((end - start).Ticks / unitTicks));
				NetworkResolver<DateTime, ClientDictionary> sampleList = store.SampleSets;

				int first = store.SampleSets.ListProject(start);
				if (first < 0) {
					// A negative result is complemented into an index, and stepping back one keeps
					// the sample just before start.
					first = ~first;

					if (first > 0) {
						--first;
					}
				}

				int last = store.SampleSets.ListProject(end);
				if (last < 0) {
					last = ~last;

					if (last > 0) {
						--last;
					}
				}

				while (last + 1 < store.SampleSets.Count && sampleList.ListProject[last + 1] < end) {
					++last;
				}

				long firstUnit = -1L;
				// Moves first back over the sample before it and every earlier sample in that
				// sample's unit, so the oldest unit is not cut short.
				for (int index = first - 1; index >= 0; --index) {
					long unit = EditorLayout.OrderAssistant(sampleList.ListProject[index], unitTicks).Ticks;
					if (firstUnit == -1L) {
						firstUnit = unit;
					}
					if (firstUnit != unit) {
						break;
					}

					first = index;
				}

				long lastUnit = -1L;
				for (int index = last + 1; index < store.SampleSets.Count; ++index) {
					long unit = EditorLayout.OrderAssistant(sampleList.ListProject[index], unitTicks).Ticks;
					if (lastUnit == -1L) {
						lastUnit = unit;
					}
					if (lastUnit != unit) {
						break;
					}

					last = index;
				}

				// Route-to-host cache for this call. Only complete routes are cached, so an
				// incomplete route is looked up again for each sample, and host 0 means no host.
				var hostIds = new Dictionary<int, ushort>();

				var current = new CommandList {
					UnitNumber = int.MinValue
				};

				float[] jitters = MenuProvider.filterAvailable;

				int jitterStart = -1;
				if (withJitter) {
					jitterStart = Math.Max(0, first - 16);
					jitters = ToolbarScope.OrderAssistant(last - jitterStart + 1);
					var previous = -1f;
					for (int index = jitterStart; index <= last; ++index) {
						ClientDictionary sample = sampleList.ListProject[index];
						ushort hostId = 0;
						if (!hostIds.TryGetValue(sample.OrderAssistant.RouteId, out hostId)) {
							if (sample.OrderAssistant.OrderAssistant(hopIndex, out hostId)) {
								if (sample.OrderAssistant.IsComplete) {
									hostIds.Add(sample.OrderAssistant.RouteId, hostId);
								}
							} else {
								hostId = 0;
								if (sample.OrderAssistant.IsComplete) {
									hostIds.Add(sample.OrderAssistant.RouteId, hostId);
								}
							}
						}

						float latency;
						if (hostId == 0 || !sample.HostLatencies.TryGetValue(hostId, out latency)) {
							latency = AssemblySettings.firstSession;
						}

						float difference = Single.NaN;
						// The first entry is always NaN because previous starts at -1; NaN entries
						// are skipped when averaging below.
						if (latency >= 0 && previous >= 0) {
							difference = Math.Abs(latency - previous);
						}

						previous = latency;
						jitters[index - jitterStart] = difference;
					}
				}

				for (var index = last; index >= first; --index) {
					ClientDictionary sample = sampleList.ListProject[index];
					ushort hostId = 0;
					if (!hostIds.TryGetValue(sample.OrderAssistant.RouteId, out hostId)) {
						if (sample.OrderAssistant.OrderAssistant(hopIndex, out hostId)) {
							if (sample.OrderAssistant.IsComplete) {
								hostIds.Add(sample.OrderAssistant.RouteId, hostId);
							}
						} else {
							hostId = 0;
							if (sample.OrderAssistant.IsComplete) {
								hostIds.Add(sample.OrderAssistant.RouteId, hostId);
							}
						}
					}

					float latency;
					if (hostId == 0 || !sample.HostLatencies.TryGetValue(hostId, out latency)) {
						// A complete sample with no latency for the host still counts with the
						// sentinel latency, while an incomplete one is skipped.
						if (sample.IsComplete) {
							latency = AssemblySettings.firstSession;
						} else {
							continue;
						}
					}

					// Counts units back from end: a sample whose unit time lies two units before
					// end gets 2, so the numbers grow as the loop reaches older samples.
					var unitNumber = (int)((end - EditorLayout.OrderAssistant(sample.TraceDatime, unitTicks)).Ticks / unitTicks);

					CommandList bucket;
					if (unitNumber == current.UnitNumber) {
						bucket = current;
					} else {
						current = new CommandList {
							FirstLatency = latency,
							IsStartTrace = sample.IsStartTrace,
							SampleSetIndexEnd = index,
							UnitNumber = unitNumber
						};
						bucket = current;
						buckets.Add(bucket);
					}

					bucket.Period = Math.Max(sample.TraceInterval.Ticks, unitTicks);
					bucket.OrderAssistant(latency);
					bucket.IsStartTrace = bucket.IsStartTrace | sample.IsStartTrace;
					// The loop runs backwards, so SampleSetIndexEnd keeps the newest index and
					// this ends at the oldest.
					bucket.SampleSetIndexStart = index;
				}

				if (withJitter) {
					var bucketIndex = 0;
					while (bucketIndex < buckets.Count) {
						CommandList bucket = RegistryProvider.OrderAssistant(buckets[bucketIndex]);
						// Averages at least 16 jitter values counting down from the bucket's
						// newest index: with end index 40 and jitterStart 20, indexes 20 down to 5
						// are read.
						var windowSize = Math.Max(16, bucket.SampleSetIndexEnd - bucket.SampleSetIndexStart);
						float sum = 0;
						float count = 0;
						for (int offset = 0; offset < windowSize; ++offset) {
							var jitterIndex = bucket.SampleSetIndexEnd - offset - jitterStart;
							if (jitterIndex >= 0 && jitterIndex < jitters.Length) {
								float value = jitters[jitterIndex];
								if (!Single.IsNaN(value)) {
									sum += value;
									++count;
								}
							}
						}

						bucket.Jitter = count == 0 ? 0 : sum / count;
						++bucketIndex;
					}
				}

				return new MemoryToken(buckets);
			}
		}
	}
}
