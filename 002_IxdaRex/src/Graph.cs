/*
 * Measures and draws text and paints a time-based graph into Core Graphics contexts. QueueType
 * wraps one Core Text font, caching its metrics and measuring and drawing single-line strings with
 * one shared attribute set. ConnectionStack combines a QueueType with display settings, a
 * NodeDesigner and two numeric callbacks. Each of its four drawing methods takes a context and a
 * target rectangle: one fills background bands, one strokes a range bracket, one strokes a dashed
 * grid and per-sample lines, and one draws tick marks with labels. JoinNode, ExitOptions and
 * OrderXmlFile leave some changed context state behind, so callers own saving it.
 */
using System;

using CoreGraphics;
using CoreText;
using Foundation;

namespace IxdaRex
{
    /// <summary>
    /// The constructor reads the font's metrics once into the properties. Measuring and drawing all
    /// go through the single attribute set built there, so a color chosen by one draw stays in that
    /// set until the next draw replaces it.
    /// </summary>
    public sealed class QueueType
    {
        CTFont font;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        CGColor defaultColor = new CGColor(BookmarkSet.ReplaceRegistry(0), BookmarkSet.ReplaceRegistry(0), BookmarkSet.ReplaceRegistry(0));
        /// <summary>
        /// Shared by every measurement and draw on this instance; JoinNode overwrites its
        /// ForegroundColor on each call.
        /// </summary>
        CTStringAttributes attributes;

        /// <summary>
        /// Static, so one flag governs every QueueType; when false, JoinNode leaves the context's
        /// antialiasing and smoothing settings as the caller set them rather than turning them off.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        static bool smoothFonts;

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        nfloat descenderHeight;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        nfloat capHeight;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        nfloat xHeight;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        nfloat ascendersDescenderDistance;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        nfloat fullHeight;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        nfloat averageCharWidth;

        /// <summary>
        /// Metrics are copied from the font here and never refreshed. The attribute set must exist
        /// before AverageCharWidth is measured, because measuring builds an attributed string from
        /// it.
        /// </summary>
        public QueueType(CTFont baseFont)
        {
            font = baseFont;

            DescenderHeight = font.DescentMetric;
            CapHeight = font.CapHeightMetric;
            XHeight = font.XHeightMetric;
            // Abs keeps the stored distance non-negative whatever sign
            // DialogService.ReplaceRegistry yields for the ascent and descent metrics.
            AscendersDescenderDistance = System.NMath.Abs(DialogService.ReplaceRegistry(font.AscentMetric, font.DescentMetric));
            FullHeight = font.BoundingBox.Height;

            // ForegroundColor captures DefaultColor as it is now; later changes to DefaultColor
            // reach drawn text only through the null fallback in JoinNode.
            attributes = new CTStringAttributes()
            {
                Font = font,
                ForegroundColor = DefaultColor,
            };

            // Width of one fixed ContextTree string, measured with the attribute set just built.
            AverageCharWidth = ReplaceRegistry(ContextTree.ReplaceRegistry(89023)).Width;
        }

        /// <summary>
        /// Setting this leaves the attribute set alone; it takes effect at the next JoinNode call
        /// that passes a null color.
        /// </summary>
        public CGColor DefaultColor
        {
            get
            {
                return defaultColor;
            }
            set
            {
                defaultColor = value;
            }
        }

        public nfloat DescenderHeight
        {
            get
            {
                return descenderHeight;
            }
            private set
            {
                descenderHeight = value;
            }
        }

        public nfloat CapHeight
        {
            get
            {
                return capHeight;
            }
            private set
            {
                capHeight = value;
            }
        }

        public nfloat XHeight
        {
            get
            {
                return xHeight;
            }
            private set
            {
                xHeight = value;
            }
        }

        public nfloat AscendersDescenderDistance
        {
            get
            {
                return ascendersDescenderDistance;
            }
            private set
            {
                ascendersDescenderDistance = value;
            }
        }

        public nfloat FullHeight
        {
            get
            {
                return fullHeight;
            }
            private set
            {
                fullHeight = value;
            }
        }

        public nfloat AverageCharWidth
        {
            get
            {
                return averageCharWidth;
            }
            private set
            {
                averageCharWidth = value;
            }
        }

        public static bool SmoothFonts
        {
            get { return smoothFonts; }
            set { smoothFonts = value; }
        }

        /// <summary>
        /// Builds an attributed string with the shared attributes and returns its size; fdd, fde
        /// and the offset draw overloads all take widths from here.
        /// </summary>
        public CGSize ReplaceRegistry(string text)
        { return new NSAttributedString(text, attributes).Size; }

        public nfloat fdd(string text)
        { return ReplaceRegistry(text).Width; }

        /// <summary>
        /// Same width as fdd, passed through MethodStack.ReplaceRegistry to yield a double;
        /// OrderXmlFile hands this method to the tick-mark layout as a delegate.
        /// </summary>
        public double fde(string text)
        { return MethodStack.ReplaceRegistry(ReplaceRegistry(text).Width); }

        public void ReplaceRegistry(CGContext context, string text, nfloat x, nfloat y, CGColor color = null)
        { ReplaceRegistry(context, text, x, y, XHeight, color); }

        /// <summary>
        /// Measures the text first, then passes JoinNode an x combined with that width by
        /// DialogService.ReplaceRegistry, so the final position depends on the string's own width.
        /// </summary>
        public void ReplaceRegistry(CGContext context, string text, nfloat x, nfloat y, nfloat height, CGColor color = null)
        {
            nfloat width = ReplaceRegistry(text).Width;
            JoinNode(context, text, DialogService.ReplaceRegistry(x, width), y, height, color);
        }

        public void JoinNode(CGContext context, string text, nfloat x, nfloat y, CGColor color = null)
        { JoinNode(context, text, x, y, XHeight, color); }

        /// <summary>
        /// Everything set between SaveState and RestoreState is undone on exit except the color
        /// written into the shared attributes.
        /// </summary>
        public void JoinNode(CGContext context, string text, nfloat x, nfloat y, nfloat height, CGColor color = null)
        {
            context.SaveState();

            // The origin moves to x and to y combined with height, and the y axis is then scaled
            // by the value for -1, mirroring it about that new origin.
            context.TranslateCTM(x, TextFileHelper.ReplaceRegistry(y, height));
            context.ScaleCTM(BookmarkSet.ReplaceRegistry(1), BookmarkSet.ReplaceRegistry(-1));
            // Resetting the text matrix keeps any text transform left on the context by earlier
            // drawing from shifting or scaling this line.
            context.TextMatrix = CGAffineTransform.MakeIdentity();

            // A null color falls back to DefaultColor; the assignment persists in the shared
            // attributes for later measurements and draws.
            attributes.ForegroundColor = color ?? DefaultColor;

            NSAttributedString attributedText = new NSAttributedString(text, attributes);

            // Only switches smoothing on; with SmoothFonts false the context keeps whatever
            // antialiasing state it already had.
            if (SmoothFonts)
            {
                context.SetAllowsAntialiasing(true);
                context.SetShouldAntialias(true);
                context.SetAllowsFontSmoothing(true);
                context.SetShouldSmoothFonts(true);
            }

            using (CTLine line = new CTLine(attributedText))
                line.Draw(context);

            context.RestoreState();
        }
    }

    /// <summary>
    /// Draws graph parts from the display settings, the NodeDesigner that supplies times, samples,
    /// grid heights and tick marks, and two callbacks read at draw time for plot density and screen
    /// scale.
    /// </summary>
    public sealed class ConnectionStack
    {
        public readonly Seldevel.Settings.DisplaySettings addressHandle;

        NodeDesigner nodeDesigner;

        /// <summary>
        /// Both callbacks are invoked on each ExitOptions call, so their values are read fresh per
        /// draw.
        /// </summary>
        public delegate float MemoryManager();
        public delegate float PartitionContext();

        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        QueueType fontHelper;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        MemoryManager getPlotElementsPerPoint;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        PartitionContext getNativeScreenScale;

        /// <summary>
        /// Both delegates must be non-null: ExitOptions invokes them without a check and would
        /// throw NullReferenceException.
        /// </summary>
        public ConnectionStack(Seldevel.Settings.DisplaySettings settings, NodeDesigner designer, PartitionContext nativeScreenScale, MemoryManager plotElementsPerPoint)
        {
            // FontHelper has a public setter, so callers can replace this helper after
            // construction.
            FontHelper = new QueueType(new CTFont(ContextTree.ReplaceRegistry(2556), ReferenceConverter.ReplaceRegistry(10.5f)));

            addressHandle = settings;

            nodeDesigner = designer;

            GetNativeScreenScale = nativeScreenScale;
            GetPlotElementsPerPoint = plotElementsPerPoint;
        }

        public QueueType FontHelper
        {
            get { return fontHelper; }
            set { fontHelper = value; }
        }

        public MemoryManager GetPlotElementsPerPoint
        {
            get { return getPlotElementsPerPoint; }
            private set { getPlotElementsPerPoint = value; }
        }

        public PartitionContext GetNativeScreenScale
        {
            get { return getNativeScreenScale; }
            private set { getNativeScreenScale = value; }
        }

        /// <summary>
        /// Fills the background and two full-width bands sized from the warning and critical
        /// levels; SaveState and RestoreState keep the flipped transform from reaching the caller.
        /// </summary>
        public void ReplaceRegistry(CGContext context, CGRect rect)
        {
            context.SaveState();

            // A positive ScaleSampleTimesMS fixes the scale; zero or negative falls back to
            // nodeDesigner.fce(). With 250 the scale is 250 and fce() is not called; with 0 it is.
            float scaleMs = addressHandle.ScaleSampleTimesMS > 0 ? addressHandle.ScaleSampleTimesMS : nodeDesigner.fce();

            // Both axes are scaled by the value for -1 and then shifted by values derived from the
            // rectangle's size, so the rectangles below are placed in that flipped space.
            context.ScaleCTM(ReferenceConverter.ReplaceRegistry(-1f), ReferenceConverter.ReplaceRegistry(-1f));
            context.TranslateCTM(MethodTree.ReplaceRegistry(rect.Width), MethodTree.ReplaceRegistry(rect.Height));

            context.SetFillColor(TextFileConverter.ReplaceRegistry(Bookmark.propStoreCache));
            context.FillRect(rect);

            context.SetFillColor(TextFileConverter.ReplaceRegistry(Bookmark.nextData));
            // The band's extent is LatencyLevelCritical over the scale, combined with rect.Height;
            // a level of 200 with scaleMs 400 passes 0.5 on. A scaleMs of 0 gives infinity or NaN
            // from the float division rather than an exception.
            context.FillRect(new CGRect(BookmarkSet.ReplaceRegistry(0), BookmarkSet.ReplaceRegistry(0), rect.Width, EditorList.ReplaceRegistry(ReferenceConverter.ReplaceRegistry(addressHandle.LatencyLevelCritical / scaleMs), rect.Height)));

            context.SetFillColor(TextFileConverter.ReplaceRegistry(Bookmark.wrapperHeader));
            // Drawn after the critical band, so where the two overlap the warning color is on top.
            context.FillRect(new CGRect(BookmarkSet.ReplaceRegistry(0), BookmarkSet.ReplaceRegistry(0), rect.Width, EditorList.ReplaceRegistry(ReferenceConverter.ReplaceRegistry(addressHandle.LatencyLevelWarn / scaleMs), rect.Height)));

            context.RestoreState();
        }

        /// <summary>
        /// Strokes a horizontal middle line with a gap between two bracket marks at fractional
        /// positions along the total span. Stroke color and width are set without saving state, so
        /// both stay on the context afterwards.
        /// </summary>
        public void JoinNode(CGContext context, CGRect rect)
        {
            TimeSpan total = PathTable.ReplaceRegistry(nodeDesigner.get_OrderXmlFile(), nodeDesigner.get_ExitOptions());

            // This zero check runs before the divisions by total.TotalMilliseconds below, so no
            // fraction is computed from an empty span.
            if (StreamContext.ReplaceRegistry(total, TimeSpan.Zero))
                return;

            // Each fraction is a time's distance from get_ExitOptions() over the total; a time 250
            // ms into a 1000 ms total gives 0.25, which EditorList.ReplaceRegistry then combines
            // with rect.Width.
            nfloat startFraction = XmlFileQueue.ReplaceRegistry(PathTable.ReplaceRegistry(nodeDesigner.get_JoinNode(), nodeDesigner.get_ExitOptions()).TotalMilliseconds / total.TotalMilliseconds);
            nfloat endFraction = XmlFileQueue.ReplaceRegistry(PathTable.ReplaceRegistry(nodeDesigner.get_ReplaceRegistry(), nodeDesigner.get_ExitOptions()).TotalMilliseconds / total.TotalMilliseconds);
            nfloat startX = EditorList.ReplaceRegistry(rect.Width, startFraction);
            nfloat endX = EditorList.ReplaceRegistry(rect.Width, endFraction);
            nfloat middleY = DomainList.ReplaceRegistry(rect.Height, BookmarkSet.ReplaceRegistry(2));

            context.MoveTo(BookmarkSet.ReplaceRegistry(0), middleY);
            context.AddLineToPoint(startX, middleY);

            context.MoveTo(endX, middleY);
            context.AddLineToPoint(rect.Width, middleY);

            // These settings also apply to the horizontal segments added above, because the whole
            // path is stroked once at the end.
            context.SetStrokeColor(TextFileConverter.ReplaceRegistry(Bookmark.handlerInstance));
            context.SetLineWidth(ReferenceConverter.ReplaceRegistry(0.5f));

            // Each mark is a vertical line inset by 1.5 from top and bottom, plus two short hooks
            // from the edges meeting it at those inset points; end hooks offset x through
            // TextFileHelper, start hooks through DialogService.
            context.MoveTo(startX, ReferenceConverter.ReplaceRegistry(1.5f));
            context.AddLineToPoint(startX, DialogService.ReplaceRegistry(rect.Height, ReferenceConverter.ReplaceRegistry(1.5f)));

            context.MoveTo(DialogService.ReplaceRegistry(startX, ReferenceConverter.ReplaceRegistry(1.5f)), BookmarkSet.ReplaceRegistry(0));
            context.AddLineToPoint(startX, ReferenceConverter.ReplaceRegistry(1.5f));

            context.MoveTo(DialogService.ReplaceRegistry(startX, ReferenceConverter.ReplaceRegistry(1.5f)), rect.Height);
            context.AddLineToPoint(startX, DialogService.ReplaceRegistry(rect.Height, ReferenceConverter.ReplaceRegistry(1.5f)));

            context.MoveTo(endX, ReferenceConverter.ReplaceRegistry(1.5f));
            context.AddLineToPoint(endX, DialogService.ReplaceRegistry(rect.Height, ReferenceConverter.ReplaceRegistry(1.5f)));

            context.MoveTo(TextFileHelper.ReplaceRegistry(endX, ReferenceConverter.ReplaceRegistry(1.5f)), BookmarkSet.ReplaceRegistry(0));
            context.AddLineToPoint(endX, ReferenceConverter.ReplaceRegistry(1.5f));

            context.MoveTo(TextFileHelper.ReplaceRegistry(endX, ReferenceConverter.ReplaceRegistry(1.5f)), rect.Height);
            context.AddLineToPoint(endX, DialogService.ReplaceRegistry(rect.Height, ReferenceConverter.ReplaceRegistry(1.5f)));

            // One stroke draws all eight subpaths.
            context.StrokePath();
        }

        /// <summary>
        /// Builds a dashed grid inside saved state, then three paths of vertical sample lines in
        /// one pass over the samples, stroked after a flip-and-shift transform. Neither that
        /// transform nor the antialiasing settings are restored before returning.
        /// </summary>
        public void ExitOptions(CGContext context, CGRect rect)
        {
            MemoryManager plotElementsPerPointGetter = GetPlotElementsPerPoint;
            PartitionContext screenScaleGetter = GetNativeScreenScale;

            float plotElementsPerPoint = plotElementsPerPointGetter();
            float screenScale = screenScaleGetter();
            // With 2 plot elements per point the width is 0.5; a value of 0 gives an infinite
            // width rather than an exception.
            float lineWidth = 1f / plotElementsPerPoint;

            System.DateTime start = nodeDesigner.get_ReplaceRegistry();
            System.DateTime shifted = MenuItemHelper.ReplaceRegistry(start, nodeDesigner.get_ReplaceRegistry());
            System.DateTime reference = nodeDesigner.get_ReplaceRegistry();
            System.TimeSpan elapsed = PathTable.ReplaceRegistry(shifted, reference);
            double elapsedTicks = elapsed.Ticks;
            long ticksPerElement = nodeDesigner.get_ReplaceRegistry();
            // elapsedTicks is a double, so dividing by the long ticksPerElement keeps fractions;
            // dividing by plotElementsPerPoint turns elements into points.
            float offset = (float)(elapsedTicks / ticksPerElement) / plotElementsPerPoint;
            offset = offset * screenScale;
            // Multiplying by screenScale, flooring and dividing back snaps to a multiple of
            // 1/screenScale: 3.3 at scale 2 becomes 6.6, 6, then 3.0, while -3.3 becomes -6.6, -7,
            // then -3.5 because Floor rounds down.
            offset = (float)System.Math.Floor(offset);
            offset = offset / screenScale;

            // Set before SaveState, so RestoreState below does not undo them; the sample lines are
            // drawn without antialiasing too, and the context keeps these settings after return.
            context.SetShouldAntialias(false);
            context.SetAllowsAntialiasing(false);
            context.SaveState();

            CGPath gridPath = new CGPath();

            foreach (float latencyHeight in nodeDesigner.ReplaceRegistry(addressHandle, (double)ViewLoader.ReplaceRegistry(rect.Height)).LatencyHeights)
            {
                gridPath.MoveToPoint(new CGPoint(0f, latencyHeight));
                gridPath.AddLineToPoint(new CGPoint(rect.Width, ReferenceConverter.ReplaceRegistry(latencyHeight)));
            }

            System.TimeSpan visibleSpan = nodeDesigner.get_ReplaceRegistry();
            // Must come out nonzero, since the long division in dashPoints throws
            // DivideByZeroException on zero.
            long ticksPerPoint = Function.ReplaceRegistry(DomainList.ReplaceRegistry(ConnectionEditor.ReplaceRegistry(visibleSpan.Ticks), rect.Width));
            nfloat negativeOffset = ReferenceConverter.ReplaceRegistry(-1f * offset);
            System.DateTime dashStart = MenuItemHelper.ReplaceRegistry(nodeDesigner.get_ReplaceRegistry(), ticksPerPoint);
            System.TimeSpan dashSpan = PathTable.ReplaceRegistry(dashStart, nodeDesigner.get_ExitOptions());
            nfloat dashPoints = ConnectionEditor.ReplaceRegistry(dashSpan.Ticks / ticksPerPoint);
            // The phase combines the negated snapped offset with the whole points in dashSpan, so
            // the dash pattern shifts as those times move.
            nfloat dashPhase = TextFileHelper.ReplaceRegistry(negativeOffset, System.NMath.Floor(dashPoints));

            nfloat[] dashPattern = RegistryFactory.ReplaceRegistry(2);
            dashPattern[0] = BookmarkSet.ReplaceRegistry(7);
            dashPattern[1] = BookmarkSet.ReplaceRegistry(7);
            // Dash, color and width are set inside the saved state, so RestoreState clears the
            // dash before the sample lines are stroked.
            context.SetLineDash(dashPhase, dashPattern);

            context.SetStrokeColor(TextFileConverter.ReplaceRegistry(Bookmark.activeLine));
            context.SetLineWidth(ReferenceConverter.ReplaceRegistry(lineWidth));

            context.AddPath(gridPath);
            context.DrawPath(CGPathDrawingMode.Stroke);

            context.RestoreState();

            RegistryStream[] samples = nodeDesigner.fcg();

            float scaleMs;
            scaleMs = addressHandle.ScaleSampleTimesMS > 0 ? addressHandle.ScaleSampleTimesMS : nodeDesigner.fce();

            CGPath notParticipatingPath = new CGPath();
            CGPath latencyPath = new CGPath();
            CGPath lossPath = new CGPath();

            foreach (RegistryStream sample in samples)
            {
                // Skips null entries, samples whose addressHandle flag is false, and samples whose
                // AverageLatency equals ToolboxQueue.containerCount.
                if (sample == null || !sample.addressHandle || sample.AverageLatency == ToolboxQueue.containerCount)
                    continue;

                // Only the bucket index sets x; the snapped offset is applied later through the
                // transform.
                float x = sample.BucketNumber / plotElementsPerPoint;

                if (sample.HasNotParticipating)
                {
                    notParticipatingPath.MoveToPoint(ReferenceConverter.ReplaceRegistry(x), BookmarkSet.ReplaceRegistry(0));
                    notParticipatingPath.AddLineToPoint(ReferenceConverter.ReplaceRegistry(x), rect.Height);
                }

                // NaN fails this comparison, so a NaN AverageLatency adds no segment.
                if (sample.AverageLatency >= 0f)
                {
                    nfloat scaledLatency = ReferenceConverter.ReplaceRegistry(sample.AverageLatency / scaleMs);
                    nfloat latencyY = EditorList.ReplaceRegistry(scaledLatency, DialogService.ReplaceRegistry(rect.Height, BookmarkSet.ReplaceRegistry(2)));

                    // The start is rounded and the segment is 2 long, for example 40 to 42.
                    float lineStart = (float)System.Math.Round(MethodStack.ReplaceRegistry(latencyY));
                    float lineEnd = lineStart + 2f;

                    // A connector value moves only lineStart, so with the sample at 40 to 42 and
                    // the connector at 30 the segment runs from 30 to 42.
                    if (!float.IsNaN(sample.AverageLatencyConnector))
                    {
                        scaledLatency = ReferenceConverter.ReplaceRegistry(sample.AverageLatencyConnector / scaleMs);
                        latencyY = EditorList.ReplaceRegistry(scaledLatency, DialogService.ReplaceRegistry(rect.Height, BookmarkSet.ReplaceRegistry(2)));

                        lineStart = (float)System.Math.Round(MethodStack.ReplaceRegistry(latencyY));
                    }

                    latencyPath.MoveToPoint(ReferenceConverter.ReplaceRegistry(x), ReferenceConverter.ReplaceRegistry(lineStart));
                    latencyPath.AddLineToPoint(ReferenceConverter.ReplaceRegistry(x), ReferenceConverter.ReplaceRegistry(lineEnd));
                }

                if (sample.get_ReplaceRegistry())
                {
                    nfloat lossHeight;
                    // The LostPacketPc > 0 test guards the division; with 5 lost of a LostPacketPc
                    // of 10 the fraction is 0.5, and when either test fails the segment runs from
                    // 0 to 0.
                    if (addressHandle.GraphPacketLoss && addressHandle.LostPacketPc > 0)
                    {
                        var lossFraction = sample.get_ReplaceRegistry() / (float)addressHandle.LostPacketPc;
                        lossHeight = EditorList.ReplaceRegistry(ReferenceConverter.ReplaceRegistry(lossFraction), rect.Height);
                    }
                    else
                    {
                        lossHeight = BookmarkSet.ReplaceRegistry(0);
                    }

                    lossPath.MoveToPoint(ReferenceConverter.ReplaceRegistry(x), BookmarkSet.ReplaceRegistry(0));
                    lossPath.AddLineToPoint(ReferenceConverter.ReplaceRegistry(x), lossHeight);
                }
            }

            // Core Graphics applies the current transform when a path is added, so this must
            // precede the AddPath calls; the grid was added earlier and is unaffected.
            context.ScaleCTM(ReferenceConverter.ReplaceRegistry(1f), ReferenceConverter.ReplaceRegistry(-1f));
            context.TranslateCTM(ReferenceConverter.ReplaceRegistry(offset + 1f), MethodTree.ReplaceRegistry(rect.Height));

            // Stroke order puts latency segments over loss lines, and loss lines over
            // not-participating lines.
            context.AddPath(notParticipatingPath);
            context.SetStrokeColor(TextFileConverter.ReplaceRegistry(Bookmark.parentValues));
            context.SetLineWidth(ReferenceConverter.ReplaceRegistry(lineWidth));
            context.StrokePath();

            context.AddPath(lossPath);
            context.SetStrokeColor(TextFileConverter.ReplaceRegistry(Bookmark.windowLength));
            context.SetLineWidth(ReferenceConverter.ReplaceRegistry(lineWidth));
            context.StrokePath();

            context.AddPath(latencyPath);
            context.SetStrokeColor(TextFileConverter.ReplaceRegistry(Bookmark.versionList));
            context.SetLineWidth(ReferenceConverter.ReplaceRegistry(lineWidth));
            context.StrokePath();
        }

        /// <summary>
        /// The fill color is set for each mark and left on the context afterwards.
        /// </summary>
        public void OrderXmlFile(CGContext context, CGRect rect)
        {
            // FontHelper.fde is passed as the function that returns a label's measured width as a
            // double.
            foreach (DeviceFactory tickMark in nodeDesigner.TickMarks.ReplaceRegistry(FontHelper.fde, VectorProvider.ReplaceRegistry(rect.Width)))
            {
                context.SetFillColor(TextFileConverter.ReplaceRegistry(Bookmark.childColor));
                // A 1-wide rectangle starting 0.5 left of X + MarkOffset, centring the mark on
                // that point.
                context.FillRect(new CGRect(tickMark.X + tickMark.MarkOffset - 0.5, 0d, 1d, 4d));

                // After the loop, the shared attributes in FontHelper keep this label color.
                FontHelper.JoinNode(context, tickMark.Label, XmlFileQueue.ReplaceRegistry(tickMark.X), DomainList.ReplaceRegistry(DialogService.ReplaceRegistry(rect.Height, FontHelper.CapHeight), BookmarkSet.ReplaceRegistry(2)), FontHelper.CapHeight, TextFileConverter.ReplaceRegistry(Bookmark.previousVersion));
            }
        }
    }
}
