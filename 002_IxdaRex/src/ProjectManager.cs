/*
 * Draws a latency graph into a CoreGraphics context in separate passes: IncreaseConfig paints the
 * background with critical and warning bands, RebuildControl marks the visible time window,
 * CopyResource draws the dashed grid and one vertical line per plot sample for latency, packet
 * loss and non-participation, and EnableFunction draws tick marks and labels. Every pass reads the
 * same DisplaySettings and AddinConverter, and the two delegates are called at draw time for
 * elements per point and screen scale. CopyResource leaves its final transform and its
 * antialiasing settings on the context, so anything drawn after it on the same context inherits
 * them.
 */
using System;
using CoreGraphics;
using System.Diagnostics;
using Seldevel.Settings;
using CoreText;

namespace IxdaRex
{
    public sealed class ProjectManager
    {
        /// <summary>
        /// Settings read on every draw: the custom full scale, the warning and critical levels, and
        /// the packet-loss graphing options.
        /// </summary>
        public readonly DisplaySettings managerMap;
        /// <summary>
        /// Supplies the time range, the view edges, tick spacing, the latency scale and the plot
        /// samples for every pass.
        /// </summary>
        private AddinConverter dataSource;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private VectorStream fontHelper;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private MethodStack plotElementsPerPoint;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WindowSet nativeScreenScale;

        public ProjectManager(DisplaySettings settings, AddinConverter source, WindowSet screenScale, MethodStack elementsPerPoint)
        {
            // Each instance builds its own fixed 10.5-point font, which EnableFunction uses to
            // measure and to draw tick labels.
            FontHelper = new VectorStream(new CTFont("Gill Sans MT", 10.5f));
            this.managerMap = settings;
            this.dataSource = source;
            this.GetNativeScreenScale = screenScale;
            this.GetPlotElementsPerPoint = elementsPerPoint;
        }

        /// <summary>
        /// Replacing the font changes both label width measurement and label drawing on the next
        /// EnableFunction call.
        /// </summary>
        public VectorStream FontHelper
        {
            get
            {
                return this.fontHelper;
            }
            set
            {
                this.fontHelper = value;
            }
        }

        /// <summary>
        /// Held as a delegate and invoked once per CopyResource call; only the constructor uses the
        /// private setter.
        /// </summary>
        public MethodStack GetPlotElementsPerPoint
        {
            get
            {
                return this.plotElementsPerPoint;
            }
            private set
            {
                this.plotElementsPerPoint = value;
            }
        }

        public WindowSet GetNativeScreenScale
        {
            get
            {
                return this.nativeScreenScale;
            }
            private set
            {
                this.nativeScreenScale = value;
            }
        }

        public void IncreaseConfig(CGContext context, CGRect bounds)
        {
            context.SaveState();

            // Full-scale latency for the bands: ScaleSampleTimesMS when it is positive, otherwise
            // the source's effective maximum latency. Each band's height is its level divided by
            // this value, times the bounds height.
            float pointsPerMs;
            if (managerMap.ScaleSampleTimesMS > 0) // > 0 if user provide his own scale
            {
                pointsPerMs = managerMap.ScaleSampleTimesMS;
            }
            else
            {
                pointsPerMs = dataSource.GetEffectiveMaxLatency();
            }

            // Both axes are inverted and the origin is shifted by the bounds size; SaveState and
            // RestoreState keep this transform out of later drawing.
            context.ScaleCTM(-1, -1);
            context.TranslateCTM(bounds.Width, bounds.Height);

            // Draw background
            context.SetFillColor(VectorStack.IncreaseConfig(Bookmark.DarkLineColor));
            context.FillRect(bounds);

            // Paint critical zone
            context.SetFillColor(VectorStack.IncreaseConfig(Bookmark.TaskOutputColor));
            // Critical band height is LatencyLevelCritical over the full scale, times the bounds
            // height: with height 100, full scale 200 and critical 150, the band is 75 high.
            context.FillRect(new CGRect(0, 0, bounds.Width, bounds.Height * (managerMap.LatencyLevelCritical / pointsPerMs)));

            // Paint warning zone
            context.SetFillColor(VectorStack.IncreaseConfig(Bookmark.TaskStatusBarBackgroundColor));
            // The warning band is filled after the critical one and starts from the same edge, so
            // in the same example with warn 100 it covers the first 50 of the 75 units, and the
            // critical color stays visible only between 50 and 75.
            context.FillRect(new CGRect(0, 0, bounds.Width, bounds.Height * (managerMap.LatencyLevelWarn / pointsPerMs)));

            context.RestoreState();
        }

        public void RebuildControl(CGContext context, CGRect bounds)
        {
            // The whole time range is the basis for both edge fractions; it is checked against
            // TimeSpan.Zero before its TotalMilliseconds becomes a divisor below.
            TimeSpan totalSpan = RegistryService.IncreaseConfig(dataSource.MostRecentTime, dataSource.OldestPossibleTime);
            if (ControlTable.IncreaseConfig(totalSpan, TimeSpan.Zero))
            {
                return;
            }

            // Each view edge becomes a fraction of the whole range: its span from
            // OldestPossibleTime in milliseconds, divided by the whole span. AddinToken then
            // multiplies the fraction by bounds.Width, so 0.25 on a 400-wide bounds gives x 100.
            nfloat startFraction = TreeNodeEventArgs.IncreaseConfig(RegistryService.IncreaseConfig(dataSource.ViewLeftTime, dataSource.OldestPossibleTime).TotalMilliseconds / totalSpan.TotalMilliseconds);
            nfloat endFraction = TreeNodeEventArgs.IncreaseConfig(RegistryService.IncreaseConfig(dataSource.ViewRightTime, dataSource.OldestPossibleTime).TotalMilliseconds / totalSpan.TotalMilliseconds);
            nfloat startX = AddinToken.IncreaseConfig(bounds.Width, startFraction);
            nfloat endX = AddinToken.IncreaseConfig(bounds.Width, endFraction);
            nfloat middleY = EmulatorEditor.IncreaseConfig(bounds.Height, WindowLayout.IncreaseConfig(2));
            // The horizontal line at middleY is split into two segments that skip the visible
            // window between startX and endX.
            context.MoveTo(WindowLayout.IncreaseConfig(0), middleY);
            context.AddLineToPoint(startX, middleY);
            context.MoveTo(endX, middleY);
            context.AddLineToPoint(bounds.Width, middleY);
            // The stroke color and width set here still apply to the horizontal segments added
            // earlier, because the whole path is stroked only once, by StrokePath at the end.
            context.SetStrokeColor(VectorStack.IncreaseConfig(Bookmark.StatusBarBorderColor));
            context.SetLineWidth(0.5f);
            // Each window edge gets a vertical line inset 1.5 from top and bottom, plus short
            // corner segments that join it to the top and bottom edges, each drawn as a separate
            // subpath.
            context.MoveTo(startX, 1.5f);
            context.AddLineToPoint(startX, DialogEditor.IncreaseConfig(bounds.Height, 1.5f));
            context.MoveTo(DialogEditor.IncreaseConfig(startX, 1.5f), WindowLayout.IncreaseConfig(0));
            context.AddLineToPoint(startX, 1.5f);
            context.MoveTo(DialogEditor.IncreaseConfig(startX, 1.5f), bounds.Height);
            context.AddLineToPoint(startX, DialogEditor.IncreaseConfig(bounds.Height, 1.5f));
            context.MoveTo(endX, 1.5f);
            context.AddLineToPoint(endX, DialogEditor.IncreaseConfig(bounds.Height, 1.5f));
            context.MoveTo(LineFactory.IncreaseConfig(endX, 1.5f), WindowLayout.IncreaseConfig(0));
            context.AddLineToPoint(endX, 1.5f);
            context.MoveTo(LineFactory.IncreaseConfig(endX, 1.5f), bounds.Height);
            context.AddLineToPoint(endX, DialogEditor.IncreaseConfig(bounds.Height, 1.5f));
            context.StrokePath();
        }

        public void CopyResource(CGContext context, CGRect bounds)
        {
            // Both delegates are evaluated on every call, so a change in plot density or screen
            // scale takes effect at the next draw.
            float elementsPerPoint = GetPlotElementsPerPoint();
            float screenScale = GetNativeScreenScale();
            // The line is one plot element wide: at 2 elements per point, the width is 0.5.
            float lineWidth = 1f / elementsPerPoint;
            TimeSpan timeSpan = RegistryService.IncreaseConfig(ConnectionConverter.IncreaseConfig(dataSource.ViewRightTime, dataSource.TicksPerPoint), dataSource.ViewRightTime);
            // The ticks in timeSpan are divided by TicksPerPoint and then by elementsPerPoint to
            // give a horizontal offset in points, which shifts both the grid dashes and the sample
            // paths.
            float offset = (float)((double)timeSpan.Ticks / dataSource.TicksPerPoint) / elementsPerPoint;
            // The offset is rounded down at device-pixel resolution: 0.8 at scale 2 becomes 1.6,
            // floors to 1 and ends as 0.5, so lines land on whole device pixels.
            offset *= screenScale;
            offset = (float)Math.Floor((double)offset);
            offset /= screenScale;
            // Antialiasing is turned off before SaveState, so RestoreState does not turn it back
            // on, and it stays off for the rest of this method and after it returns.
            context.SetShouldAntialias(false);
            context.SetAllowsAntialiasing(false);
            // The saved state covers only the grid, so its dash pattern, color and width are
            // undone before the sample paths are stroked.
            context.SaveState();
            CGPath gridPath = new CGPath();
            // Grid rows come from the source's latency scale for this bounds height; each row is a
            // horizontal line across the full width.
            AddinConverter.GroupCollection groupsToShow = dataSource.GetLatencyScale(managerMap, (double)FormHelper.IncreaseConfig(bounds.Height));
            for (int j = 0; j < groupsToShow.LatencyHeights.Count; j++)
            {
                float latencyHeight = groupsToShow.LatencyHeights[j];
                gridPath.MoveToPoint(new CGPoint(0f, latencyHeight));
                gridPath.AddLineToPoint(new CGPoint(bounds.Width, ComponentProvider.IncreaseConfig(latencyHeight)));
            }
            TimeSpan visibleSpan = dataSource.ViewPeriod;
            // Ticks per pixel come from the visible span and the bounds width; the long division
            // below needs this value to be non-zero.
            long ticksPerPixel = XmlFileAttribute.IncreaseConfig(EmulatorEditor.IncreaseConfig(RegistryLayout.IncreaseConfig(visibleSpan.Ticks), bounds.Width));
            nfloat dashStart = ComponentProvider.IncreaseConfig(-1f * offset);
            TimeSpan sinceStart = RegistryService.IncreaseConfig(ConnectionConverter.IncreaseConfig(dataSource.ViewRightTime, ticksPerPixel), dataSource.OldestPossibleTime);
            // The dash phase combines the negated offset with the floored number of pixels counted
            // from OldestPossibleTime, so the dash pattern shifts with the view's position in time
            // rather than staying fixed to the view edge.
            nfloat dashPhase = LineFactory.IncreaseConfig(dashStart, System.NMath.Floor(RegistryLayout.IncreaseConfig(sinceStart.Ticks / ticksPerPixel)));
            context.SetLineDash(dashPhase, new nfloat[]
            {
                WindowLayout.IncreaseConfig(7),
                WindowLayout.IncreaseConfig(7)
            });
            context.SetStrokeColor(VectorStack.IncreaseConfig(Bookmark.ExploitRankingColor));
            context.SetLineWidth(ComponentProvider.IncreaseConfig(lineWidth));
            context.AddPath(gridPath);
            context.DrawPath(CGPathDrawingMode.Stroke);
            context.RestoreState();
            DeploymentContext[] samples = dataSource.BuildPlotPoints();
            // This is the same full-scale choice as in the background pass, so sample heights use
            // the same divisor as the warning and critical bands.
            float pointsPerMs;
            if (managerMap.ScaleSampleTimesMS > 0)
            {
                pointsPerMs = managerMap.ScaleSampleTimesMS;
            }
            else
            {
                pointsPerMs = dataSource.GetEffectiveMaxLatency();
            }
            // Three paths collect one vertical segment per sample, and each path is stroked once
            // after the loop.
            CGPath notParticipatingPath = new CGPath();
            CGPath latencyPath = new CGPath();
            CGPath lossPath = new CGPath();
            for (int i = 0; i < samples.Length; i++)
            {
                DeploymentContext sample = samples[i];
                // Skips null samples, samples not Modified by the plot build, and samples whose
                // latency equals GroupLoader.captionHandle.
                if (sample == null || !sample.Modified || sample.AverageLatency == GroupLoader.captionHandle)
                {
                    continue;
                }

                // x is the bucket index converted to points: bucket 10 at 2 elements per point
                // sits at 5.
                float x = (float)sample.BucketNumber / elementsPerPoint;
                // A sample without participation gets a full-height line, whatever its latency.
                if (sample.HasNotParticipating)
                {
                    notParticipatingPath.MoveToPoint(ComponentProvider.IncreaseConfig(x), WindowLayout.IncreaseConfig(0));
                    notParticipatingPath.AddLineToPoint(ComponentProvider.IncreaseConfig(x), bounds.Height);
                }
                // A negative average latency draws no latency segment, but the sample can still
                // add a loss line or a non-participation line.
                if (sample.AverageLatency >= 0f)
                {
                    nfloat scaled = ComponentProvider.IncreaseConfig(sample.AverageLatency / pointsPerMs);
                    scaled = AddinToken.IncreaseConfig(scaled, DialogEditor.IncreaseConfig(bounds.Height, WindowLayout.IncreaseConfig(2)));
                    // The tick is 2 units tall and starts from the rounded height of the average
                    // latency.
                    float top = (float)Math.Round(AspectType.IncreaseConfig(scaled));
                    float bottom = top + 2f;
                    // When a connector latency is present, its rounded height replaces top, so the
                    // segment stretches from the connector level down to the sample's own bottom
                    // and joins the two.
                    if (!float.IsNaN(sample.AverageLatencyConnector))
                    {
                        scaled = ComponentProvider.IncreaseConfig(sample.AverageLatencyConnector / pointsPerMs);
                        scaled = AddinToken.IncreaseConfig(scaled, DialogEditor.IncreaseConfig(bounds.Height, WindowLayout.IncreaseConfig(2)));
                        top = (float)Math.Round(AspectType.IncreaseConfig(scaled));
                    }
                    latencyPath.MoveToPoint(ComponentProvider.IncreaseConfig(x), ComponentProvider.IncreaseConfig(top));
                    latencyPath.AddLineToPoint(ComponentProvider.IncreaseConfig(x), ComponentProvider.IncreaseConfig(bottom));
                }
                if (sample.HasLoss)
                {
                    nfloat lossHeight;
                    // With loss graphing off or a non-positive LostPacketPc, the loss line has
                    // zero height, which also keeps LostPacketPc out of the divisor.
                    if (!managerMap.GraphPacketLoss || managerMap.LostPacketPc <= 0)
                    {
                        lossHeight = WindowLayout.IncreaseConfig(0);
                    }
                    else
                    {
                        float lostPercent = sample.PacketLossPercent;
                        int lostPacketPc = managerMap.LostPacketPc;
                        // Loss height is PacketLossPercent over LostPacketPc, times the bounds
                        // height: 5 percent with LostPacketPc 20 on height 100 gives 25, and any
                        // percent above LostPacketPc reaches past the bounds.
                        lossHeight = ComponentProvider.IncreaseConfig(lostPercent / lostPacketPc);
                        lossHeight = AddinToken.IncreaseConfig(lossHeight, bounds.Height);
                    }
                    lossPath.MoveToPoint(ComponentProvider.IncreaseConfig(x), WindowLayout.IncreaseConfig(0));
                    lossPath.AddLineToPoint(ComponentProvider.IncreaseConfig(x), lossHeight);
                }
            }

            // This flip and translation stay on the context after the method returns, because no
            // SaveState surrounds them; the x shift by offset plus 1 applies to all three sample
            // paths.
            context.ScaleCTM(1, -1);
            context.TranslateCTM(ComponentProvider.IncreaseConfig(offset + 1f), PackageDesigner.IncreaseConfig(bounds.Height));
            // Stroke order sets the layering, with non-participation first, then loss, then
            // latency on top; StrokePath clears the current path, so each AddPath starts from an
            // empty path.
            context.AddPath(notParticipatingPath);
            context.SetStrokeColor(VectorStack.IncreaseConfig(Bookmark.Black25));
            context.SetLineWidth(ComponentProvider.IncreaseConfig(lineWidth));
            context.StrokePath();

            context.AddPath(lossPath);
            context.SetStrokeColor(VectorStack.IncreaseConfig(Bookmark.PacketLossColor));
            context.SetLineWidth(ComponentProvider.IncreaseConfig(lineWidth));
            context.StrokePath();

            context.AddPath(latencyPath);
            context.SetStrokeColor(VectorStack.IncreaseConfig(Bookmark.ColoredSleepColor));
            context.SetLineWidth(ComponentProvider.IncreaseConfig(lineWidth));
            context.StrokePath();
        }

        public void EnableFunction(CGContext context, CGRect bounds)
        {
            OutlineSettings tickMarks = dataSource.TickMarks;
            // Label widths are measured with the same font that later draws the labels, so the
            // tick builder receives widths that match the drawn text.
            Func<string, double> measureText = new Func<string, double>(this.FontHelper.GetWidthPoints);
            nfloat width = bounds.Width;

            QueueProvider[] marks = tickMarks.IncreaseConfig(measureText, DirectoryStack.IncreaseConfig(width));
            nfloat height = bounds.Height;
            VectorStream font = FontHelper;
            nfloat capHeight = font.CapHeight;
            nfloat labelY = DialogEditor.IncreaseConfig(height, capHeight);
            labelY = EmulatorEditor.IncreaseConfig(labelY, WindowLayout.IncreaseConfig(2));

            QueueProvider queueProvider;
            for (int i = 0; i < marks.Length; i++)
            {
                queueProvider = marks[i];
                context.SetFillColor(VectorStack.IncreaseConfig(Bookmark.GridLineColor));
                // Each mark is a bar 1 wide and 4 tall; subtracting 0.5 centers it on X plus
                // MarkOffset, so X 100 with offset 0 fills from 99.5 to 100.5.
                context.FillRect(new CGRect(queueProvider.X + queueProvider.MarkOffset - 0.5, 0d, 1d, 4d));
                // The label is drawn at the mark's X without MarkOffset, at the shared labelY.
                FontHelper.DrawAt(context, queueProvider.Label, TreeNodeEventArgs.IncreaseConfig(queueProvider.X), labelY, FontHelper.CapHeight, VectorStack.IncreaseConfig(Bookmark.QuickToolbarArrowColor));
            }
        }

        /// <summary>
        /// Returns plot elements per point; CopyResource divides bucket numbers, the offset and the
        /// line width by it, so a zero would make those values infinite.
        /// </summary>
        public delegate float MethodStack();

        /// <summary>
        /// Returns the native screen scale that CopyResource uses to snap the offset to device
        /// pixels.
        /// </summary>
        public delegate float WindowSet();
    }
}
