/*
 * Alert condition that fires when latency to its Host stayed above OverMS for more than
 * PercentOver percent of the last SecondsToExamine seconds. Each NewSample call rescans the
 * collector's stored traces from the newest back to the start of the window. It adds up how long
 * each over-threshold trace covered and sets CurrentConditionState from the total.
 */
using System;
using Newtonsoft.Json;
using IxdaRex;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    public class LatencyOverTimeCondition : AlertCondition
    {
        public override string TypeID => IxdaRex.BuilderResolver.IncreaseConfig(79463);

        public override string TypeName => IxdaRex.BuilderResolver.IncreaseConfig(79512);

        [Setting(600, ProductOS.NotSpecified, true)]
        public double SecondsToExamine { get; set; }

        [Setting(250, ProductOS.NotSpecified, true)]
        public float OverMS { get; set; }

        [Setting(5, ProductOS.NotSpecified, true)]
        public float PercentOver { get; set; }

        protected override void PerformStart()
        {

        }

        protected override void PerformStop()
        {

        }

        /// <summary>
        /// The window ends at DateTime.UtcNow. Collector.Entities stays locked for the whole scan,
        /// so SampleSets holds steady while it is indexed.
        /// </summary>
        public override void NewSample(float sample, DateTime timeStamp)
        {
            lock (Collector.Entities)
            {
                double totalSampleTime = SecondsToExamine;
                TimeSpan timeSpan = TimeSpan.FromSeconds(totalSampleTime);
                DateTime now = DateTime.UtcNow;

                DateTime sampleStart = now.Subtract(timeSpan);
                Collector.EnsureSampleRangeLoaded(sampleStart, now, 2);

                TimeSpan totalTimeOver = TimeSpan.Zero;
                int totalTracesExamined = 0;

                // Scanning from the last entry back and breaking at the first trace older than
                // sampleStart covers the whole window only if SampleSets is in ascending time
                // order. The trace that causes the break is still counted in totalTracesExamined.
                for (int i = Collector.Entities.SampleSets.Count - 1; i >= 0; i--)
                {
                    totalTracesExamined++;
                    ActivityTree trace = Collector.Entities.SampleSets.Values[i];
                    if (trace.TraceDatime < sampleStart)
                    {
                        break;
                    }
                    float latency = trace.GetLatency(Host);

                    if (latency <= OverMS)
                    {
                        continue;
                    }

                    TimeSpan traceInterval = TimeSpan.Zero;
                    // A trace's covered time is normally the gap since the previous trace. The
                    // first entry and start traces use their own TraceInterval instead.
                    if (trace.IsStartTrace || i == 0)
                    {
                        traceInterval = trace.TraceInterval;
                    }
                    else
                    {
                        traceInterval = trace.TraceDatime.Subtract(Collector.Entities.SampleSets.Values[i - 1].TraceDatime);
                    }

                    // Only the part inside the window counts. For example, a trace 10 s after
                    // sampleStart with a 25 s interval adds just 10 s.
                    TimeSpan diff = trace.TraceDatime.Subtract(sampleStart);
                    if (traceInterval > diff)
                    {
                        traceInterval = diff;
                    }

                    if (traceInterval > TimeSpan.Zero)
                    {
                        Console.WriteLine(
                            string.Format(IxdaRex.BuilderResolver.IncreaseConfig(79579), traceInterval.TotalSeconds));
                        totalTimeOver = totalTimeOver.Add(traceInterval);
                    }
                }

                // The allowed over-time is SecondsToExamine times PercentOver percent, so 600 s at
                // 5 % gives 30 s. The state flips only when the total strictly exceeds this value.
                TimeSpan maxTimeOverMS = TimeSpan.FromMilliseconds((totalSampleTime * (PercentOver / 100)) * 1000);
                Console.WriteLine(string.Format(IxdaRex.BuilderResolver.IncreaseConfig(79642),
                                                                          totalTracesExamined,
                                                                          totalSampleTime,
                                                                          totalTimeOver.TotalSeconds,
                                                                          maxTimeOverMS.TotalSeconds));

                CurrentConditionState = totalTimeOver > maxTimeOverMS ? FileDictionary.timerPosition : FileDictionary.categoryInstance;
            }
        }
    }
}
