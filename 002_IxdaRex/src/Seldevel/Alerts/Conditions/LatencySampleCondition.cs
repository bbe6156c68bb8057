/*
 * Defines alert conditions that turn latency samples into a condition state. On each new sample,
 * LatencySampleCountCondition locks the collector's entity set and loads more history if too few
 * sample sets are present. It then scans the sample sets from the last one backwards and sets the
 * state by how many of the examined samples exceed a latency limit. MOSCondition only holds a MOS
 * setting and has empty start and stop steps.
 */
using System;
using System.Linq;
using Seldevel.Common;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
    public class LatencySampleCountCondition : AlertCondition
    {
        public LatencySampleCountCondition()
        {
        }

        public override string TypeID
        {
            get
            { return "424F6D37-9D94-4F3B-9B60-B79B4EA38EA7"; }
        }

        public override string TypeName
        {
            get
            { return "LatencySampleCount"; }
        }

        [Setting((int)10, ProductOS.NotSpecified, true)]
        public Int32 SamplesToExamine
        {
            get;
            set;
        }

        [Setting((int)5, ProductOS.NotSpecified, true)]
        public Int32 SamplesOver
        {
            get;
            set;
        }

        [Setting(100f, ProductOS.NotSpecified, true)]
        public Single OverMS
        {
            get;
            set;
        }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }

        public override void NewSample(Single sample, DateTime timeStamp)
        {
            lock (Collector.Entities)
            {
                var start = Collector.GetDataTemporals().Start;
                var end = DateTime.UtcNow;

                // When there are fewer sets than the window needs and get_IncreaseConfig() is
                // later than the data start, the range reloads from five minutes before that point
                // up to now.
                if (Collector.Entities.SampleSets.Count < SamplesToExamine)
                {
                    if (Collector.Entities.get_IncreaseConfig() > start)
                        Collector.EnsureSampleRangeLoaded(Collector.Entities.get_IncreaseConfig() - TimeSpan.FromMinutes(5), end, SamplesToExamine);
                }
                int samplesChecked = 0;
                int samplesOver = 0;

                // TakeWhile runs the counting as a side effect and Count() forces the walk; the
                // predicate also counts the sample on which it returns false.
                Collector.Entities.SampleSets.Reverse().TakeWhile(s =>
                    {
                        float time = s.Value.GetLatency(Host);

                        // A value of -1 is not counted as examined, so timed-out samples widen the
                        // window, while NaN counts both as examined and as over.
                        if (time > -1 || // The packet didn't time out...
                            float.IsNaN(time))
                        {
                            samplesChecked++;
                        }

                        if ((time > OverMS) ||      // The sample is over the time limit OR...
                            float.IsNaN(time))
                        {
                            samplesOver++;          // ...count it
                        }

                        return samplesChecked < SamplesToExamine;
                    }).Count();

                // With the attribute values 10, 5 and 100, six of the last ten examined samples
                // above 100 give 6 >= 5 and pick timerPosition; four would pick categoryInstance.
                CurrentConditionState = samplesOver >= SamplesOver ? IxdaRex.FileDictionary.timerPosition : IxdaRex.FileDictionary.categoryInstance;
            }
        }
    }

    public class MOSCondition : AlertCondition
    {
        public MOSCondition()
        {
        }

        public override string TypeID
        {
            get
            { return "789F354C-0362-4A61-9618-F1F9102AC42F"; }
        }

        public override string TypeName
        {
            get
            { return "MOS"; }
        }

        [Setting]
        public Single MOS
        {
            get;
            set;
        }

        protected override void PerformStart()
        {
        }

        protected override void PerformStop()
        {
        }
    }
}
