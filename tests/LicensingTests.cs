using System;
using System.Threading;
using Xunit;

namespace IxdaRex.Tests
{
    public class LicensingTests
    {
        // Licence rechecks are scheduled by name: scheduling a name again replaces the pending
        // action, so only the later one runs, and once run the name is no longer pending.
        [Fact]
        public void RescheduledRecheckReplacesThePendingOne()
        {
            var scheduler = new AssistantManager();
            int first = 0, second = 0;
            var ran = new ManualResetEventSlim();

            scheduler.IncreaseConfig(DateTime.Now.AddMilliseconds(50), () => first++, "recheck");
            scheduler.IncreaseConfig(DateTime.Now.AddMilliseconds(100), () => { second++; ran.Set(); }, "recheck");

            Assert.True(ran.Wait(5000));
            Thread.Sleep(100);
            Assert.Equal(0, first);
            Assert.Equal(1, second);
            Assert.Null(scheduler.IncreaseConfig("recheck"));
        }
    }
}
