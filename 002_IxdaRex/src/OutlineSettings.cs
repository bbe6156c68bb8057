/*
 * Computes the labelled tick columns of a time axis. The public IncreaseConfig(measure, width)
 * reads the period and right-edge time from the AddinConverter and picks a round step from the
 * pixel density. It walks the tick times across the view and gets each column from the
 * RegistryCollection, built on a miss by CreateColumn through the caller's measure callback. It
 * then hides columns that would crowd or overlap. Labels are split into a first part, a separator
 * and a last part, so the tick mark can sit under the separator's centre. All formatting uses the
 * current culture.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace IxdaRex
{
    public sealed class OutlineSettings
    {
        /// <summary>
        /// Supplies column objects keyed by tick time; it returns its stored instances, so the X
        /// and IsShowing written below also change the cached entries.
        /// </summary>
        private RegistryCollection columnCache;
        private AddinConverter viewModel;

        public OutlineSettings(AddinConverter viewModel, RegistryCollection columnCache)
        {
            this.viewModel = viewModel;
            this.columnCache = columnCache;
        }

        /// <summary>
        /// Finds the time that 40 pixels cover and rounds it up to the next step on a fixed ladder
        /// (5 s up to 36 h), so ticks stay at least about 40 pixels apart; for example, 10,000,000
        /// ticks per pixel gives 40 s and therefore a 1 minute step.
        /// </summary>
        private TimeSpan GetStepInterval(double ticksPerPixel)
        {
            TimeSpan span = TimeSpan.FromTicks((long)(ticksPerPixel * 40));

            if (span.TotalSeconds <= 5)
                return TimeSpan.FromSeconds(5);
            if (span.TotalSeconds <= 10)
                return TimeSpan.FromSeconds(10);
            if (span.TotalSeconds <= 15)
                return TimeSpan.FromSeconds(15);
            if (span.TotalMinutes <= 1)
                return TimeSpan.FromMinutes(1);
            if (span.TotalMinutes <= 2)
                return TimeSpan.FromMinutes(2);
            if (span.TotalMinutes <= 5)
                return TimeSpan.FromMinutes(5);
            if (span.TotalMinutes <= 10)
                return TimeSpan.FromMinutes(10);
            if (span.TotalMinutes <= 15)
                return TimeSpan.FromMinutes(15);
            if (span.TotalMinutes <= 30)
                return TimeSpan.FromMinutes(30);
            if (span.TotalMinutes <= 60)
                return TimeSpan.FromMinutes(60);
            if (span.TotalHours <= 2)
                return TimeSpan.FromHours(2);
            if (span.TotalHours <= 3)
                return TimeSpan.FromHours(3);
            if (span.TotalHours <= 4)
                return TimeSpan.FromHours(4);
            if (span.TotalHours <= 6)
                return TimeSpan.FromHours(6);
            if (span.TotalHours <= 12)
                return TimeSpan.FromHours(12);
            if (span.TotalHours <= 24)
                return TimeSpan.FromHours(24);
            if (span.TotalHours <= 36)
                return TimeSpan.FromHours(36);

            // Past 36 hours the step is that span rounded up to whole hours, so 37.2 hours gives
            // 38.
            return TimeSpan.FromHours(Math.Ceiling(span.TotalHours));
        }

        /// <summary>
        /// Formats the time with the culture's long or short time pattern after four substitutions
        /// on the pattern, the last of which deletes a substring. It lowercases the result and
        /// splits it at the first culture time separator into First and Last.
        /// </summary>
        public static PageLoader IncreaseConfig(DateTime date, bool longTime)
        {
            string pattern;
            CultureInfo culture = CultureInfo.CurrentCulture;
            string timeSeparator = culture.DateTimeFormat.TimeSeparator;
            if (longTime)
            {
                pattern = culture.DateTimeFormat.LongTimePattern;
            }
            else
            {
                pattern = culture.DateTimeFormat.ShortTimePattern;
            }

            pattern = pattern
                   .Replace(BuilderResolver.IncreaseConfig(117795), BuilderResolver.IncreaseConfig(117800))
                   .Replace(BuilderResolver.IncreaseConfig(117803), BuilderResolver.IncreaseConfig(117808))
                   .Replace(BuilderResolver.IncreaseConfig(117811), BuilderResolver.IncreaseConfig(117816))
                   .Replace(BuilderResolver.IncreaseConfig(3708), string.Empty);
            string formatted = date.ToString(pattern, culture)
                           .ToLowerInvariant();
            // The formatted time must contain the separator; otherwise parts has one element and
            // parts[1] throws IndexOutOfRangeException.
            string[] parts = formatted.Split(new[] { timeSeparator }, 2, StringSplitOptions.None);
            string first = parts[0];
            string last = parts[1];
            return new PageLoader
            {
                First = first,
                Last = last,
                Separator = timeSeparator
            };
        }

        public static string IncreaseConfig(DateTime date)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            return date.ToString(culture.DateTimeFormat.ShortDatePattern, culture);
        }

        /// <summary>
        /// With showDate, the short date becomes First and the whole time becomes Last, rejoined
        /// around the BuilderResolver(78253) string. Without it, the time halves stay split, with
        /// that same string replacing the culture separator, so the mark falls inside the time.
        /// </summary>
        public static PageLoader IncreaseConfig(DateTime date, bool showDate, bool longTime)
        {
            PageLoader times = IncreaseConfig(date, longTime);
            PageLoader value = new PageLoader();

            if (showDate)
            {
                string newValue = IncreaseConfig(date);
                value.First = newValue;
                value.Separator = BuilderResolver.IncreaseConfig(3708);
                string firstHalf = times.First;
                string lastHalf = times.Last;
                value.Last = TextFileFactory.IncreaseConfig(firstHalf, BuilderResolver.IncreaseConfig(78253), lastHalf);
            }
            else
            {
                value.First = times.First;
                value.Separator = BuilderResolver.IncreaseConfig(78253);
                value.Last = times.Last;
            }

            return value;
        }

        /// <summary>
        /// MarkOffset is the distance from the label's left edge to the middle of its separator,
        /// and Width adds 8 pixels of padding; for example, parts measuring 20, 4 and 20 give a
        /// MarkOffset of 22 and a Width of 52.
        /// </summary>
        private QueueProvider CreateColumn(DateTime date, bool showSeconds, bool hasDate, Func<string, double> measure)
        {
            QueueProvider column = new QueueProvider();
            column.HasDate = hasDate;
            PageLoader pageLoader = IncreaseConfig(date, hasDate, showSeconds);
            double firstHalfWidth = measure(pageLoader.First);
            double lastHalfWidth = measure(pageLoader.Last);
            double separatorWidth = measure(pageLoader.Separator);
            column.Label = pageLoader.ToString();
            column.MarkOffset = firstHalfWidth + separatorWidth / 2;
            column.Width = firstHalfWidth + separatorWidth + lastHalfWidth + 8;

            return column;
        }

        public QueueProvider[] IncreaseConfig(Func<string, double> measure, int width)
        {
            TimeSpan sourceSpan = viewModel.ViewPeriod;
            bool isEmptySpan = ControlTable.IncreaseConfig(sourceSpan, TimeSpan.Zero);
            // No columns are returned for a period that fails the ControlTable check against zero,
            // a right time that DomainResolver matches to either DateTime extreme, or a zero
            // width.
            if (isEmptySpan ||
                DomainResolver.IncreaseConfig(viewModel.ViewRightTime, DateTime.MaxValue) ||
                DomainResolver.IncreaseConfig(viewModel.ViewRightTime, DateTime.MinValue) ||
                width == 0)
            {
                return Array.Empty<QueueProvider>();
            }

            TimeSpan timeSpan = viewModel.ViewPeriod;
            // Ticks / width is a long-by-int division that truncates before widening to double.
            // For example, 1 hour (36,000,000,000 ticks) over 900 pixels gives 40,000,000 ticks
            // per pixel, so 40 pixels cover 160 s, the step is 5 minutes, pixelsPerStep is 75 and
            // columnCount is 12 + 6 = 18.
            double ticksPerPixel = timeSpan.Ticks / width;
            TimeSpan step = GetStepInterval(ticksPerPixel);
            int pixelsPerStep = (int)(step.Ticks / ticksPerPixel);
            TimeSpan visibleSpan = viewModel.ViewPeriod;
            // The six extra slots cover the ticks drawn beyond both edges of the view.
            long columnCount = visibleSpan.Ticks / step.Ticks + 3L;
            columnCount += 3;
            QueueProvider[] columns = new QueueProvider[columnCount];
            DateTime endTime = TimeZone.CurrentTimeZone.ToLocalTime(viewModel.ViewRightTime);
            TimeSpan startSpan = viewModel.ViewPeriod;
            // Floors the left-edge time to a multiple of step and adds one step, giving the first
            // boundary strictly after the left edge; for example, a left edge at 10:03 with a 5
            // minute step gives 10:05.
            DateTime firstTick = new DateTime((endTime.Ticks - startSpan.Ticks) / step.Ticks * step.Ticks +
                                             step.Ticks);
            if (DomainResolver.IncreaseConfig(firstTick, DateTime.MinValue) ||
                DomainResolver.IncreaseConfig(firstTick, DateTime.MaxValue))
            {
                return Array.Empty<QueueProvider>();
            }

            // Steps under a minute select the long time pattern, so seconds appear in the labels.
            bool showSeconds = step.TotalMinutes < 1;

            double lastRight = double.MinValue;
            int count = 0;
            // Starting at i = -2 also emits the two ticks before firstTick, so labels cut by the
            // left edge are still drawn.
            for (int i = -2; i < columnCount - 2; i++)
            {
                DateTime tickTime = firstTick.AddTicks(i * step.Ticks);

                if (DomainResolver.IncreaseConfig(tickTime, DateTime.MaxValue) ||
                    DomainResolver.IncreaseConfig(tickTime, DateTime.MinValue))
                {
                    return Array.Empty<QueueProvider>();
                }

                TimeSpan offset = tickTime.Subtract(endTime);
                // Maps a tick to a pixel where the right-edge time sits at x = width; a tick 5
                // minutes before the end at 4 s per pixel lands at width - 75.
                float position = (float)(offset.Ticks / ticksPerPixel) + width;
                // This result becomes the column's HasDate, choosing a date-and-time label, and a
                // cached column whose HasDate differs is rebuilt.
                bool isNewDay = ActivatorTree.IncreaseConfig(tickTime.AddDays(1.0), System.DateTime.Now);

                QueueProvider column = columnCache.IncreaseConfig(tickTime, isNewDay, () => CreateColumn(tickTime, showSeconds, isNewDay, measure));
                column.IsShowing = true;
                column.X = position - column.MarkOffset;
                // When a label is wider than the step spacing, only ticks whose absolute step
                // index is a multiple of (int)(Width / pixelsPerStep + 1) stay shown. A width of
                // 52 against 30 pixels per step keeps every second tick. The index depends only on
                // the tick time, so the kept ticks do not change while the view pans.
                if (column.Width > pixelsPerStep)
                {
                    if (pixelsPerStep == 0)
                    {
                        column.IsShowing = false;
                    }
                    else if ((long)Math.Round((double)(tickTime.Ticks / step.Ticks)) %
                        (int)(column.Width / pixelsPerStep + 1.0) != 0)
                    {
                        column.IsShowing = false;
                    }
                }

                // A column starting at or before the right end of the last shown column is hidden;
                // lastRight starts at double.MinValue, so the first candidate always passes this
                // test.
                if (column.X <= lastRight)
                {
                    column.IsShowing = false;
                }

                if (!column.IsShowing)
                    continue;

                lastRight = column.X + column.Width;
                columns[count++] = column;
            }

            // Trims the array to the columns actually shown, which stay in left-to-right order.
            Array.Resize(ref columns, count);
            return columns;
        }

        /// <summary>
        /// Holds the three label parts separately so each can be measured; ToString joins them
        /// through TextFileFactory to form the column label.
        /// </summary>
        public sealed class PageLoader
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string first;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string last;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)] private string separator;

            public string First
            {
                get => first;
                set => first = value;
            }

            public string Last
            {
                get => last;
                set => last = value;
            }

            public string Separator
            {
                get => separator;
                set => separator = value;
            }

            public override string ToString()
            {
                return TextFileFactory.IncreaseConfig(First, Separator, Last);
            }
        }
    }
}
