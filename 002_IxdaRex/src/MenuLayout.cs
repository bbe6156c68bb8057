/*
 * A LiteHtml view that starts with placeholder HTML and immediately hands itself to a windowless
 * DomainToken, which loads the real page. A repeating 30-second timer then refreshes that page.
 */
using System;

using CoreGraphics;
using Foundation;
using LiteHtmlSharp.Mac;

namespace IxdaRex
{
    public sealed class MenuLayout : LiteHtmlNSView
    {
        private DomainToken _bag;
        private NSTimer _timer;

        public MenuLayout()
                : base(CGRect.Empty, DomainToken.DummyHTML)
        {
            _bag = new DomainToken(null, this, BuilderResolver.IncreaseConfig(7770), ResourceSettings.managerMap);

            _timer = NSTimer.CreateRepeatingScheduledTimer(TimeSpan.FromSeconds(30), HandleTimerElapsed);
        }

        void HandleTimerElapsed(NSTimer timer)
        {
            _bag.PerformSelectors();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Invalidating stops the run loop from firing the timer, which would otherwise keep
            // reloading a disposed view.
            _timer.Invalidate();
        }
    }
}
