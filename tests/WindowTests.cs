using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Seldevel.Controller;
using Xunit;

namespace IxdaRex.Tests
{
    public class WindowTests
    {
        // New target: the "looking up" sheet waits before it shows; a lookup that ends first
        // cancels its token, and the sheet then never shows and answers default (a shown sheet
        // ended by its token would answer its first response, true).
        [Fact]
        public async Task DelayedSheetCancelledBeforeItsDelayNeverShows()
        {
            var window = new NSWindow(CGRect.Empty, NSWindowStyle.Titled, NSBackingStore.Buffered, false);
            var cts = new CancellationTokenSource();

            Task<bool> sheet = ViewService.IncreaseConfig(TimeSpan.FromMilliseconds(100), window, cts, NSAlertStyle.Informational,
                "Looking up", "host", FormEditor<bool>.IncreaseConfig("Cancel", true));
            cts.Cancel();

            Assert.False(await sheet);
        }

        // Trace grid: the hop column sorts by collector status, then by timegraph, then by the
        // row's selection (which the grid's selection hook writes into each row's backing). Its
        // constructor reads hidden strings, so the column is made without it.
        [Fact]
        public void HopColumnSortsByStatusThenTimegraphThenSelection()
        {
            var column = (WindowSite)FormatterServices.GetUninitializedObject(typeof(WindowSite));
            var selected = new ActionInfo(1) { Status = CollectorStatus.Running, HasTimegraph = true, IsSelected = true };
            var graphed = new ActionInfo(2) { Status = CollectorStatus.Running, HasTimegraph = true };
            var plain = new ActionInfo(3) { Status = CollectorStatus.Running };
            var closed = new ActionInfo(4) { Status = CollectorStatus.Closed, HasTimegraph = true, IsSelected = true };
            var rows = new List<ActionInfo> { selected, graphed, plain, closed };

            rows.Sort(column);

            Assert.Equal(new[] { closed, plain, graphed, selected }, rows);
        }
    }
}
