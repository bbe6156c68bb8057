/*
 * Implements the AppKit views for a panel of stacked time graphs and for the layers drawn inside
 * one graph. SymbolScope listens to a PluginStack and rebuilds one ContextDictionary per host on
 * the main thread. Its flipped StoreStream container calls back into SymbolScope on every Layout
 * pass, and that callback stacks the graph views. The DiskEventArgs subclasses draw parts of a
 * single graph: DatabaseManager draws a dashed focus bar, QueueDesigner draws the frame and
 * labels, and LineConverter and ConfigProvider hand drawing to a renderer. The overrides shown
 * catch their exceptions and pass them to ProcessSite.Instance.IncreaseConfig.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using CoreText;
using Foundation;
using LocalizationResources;
using Seldevel;
using Seldevel.Controller;
using Seldevel.Model;
using Seldevel.Settings;
using Seldevel.Utils;

namespace IxdaRex
{
    /// <summary>
    /// Draws the focus range of a graph as a bar with solid bands on top and bottom and dashed
    /// vertical edges.
    /// </summary>
    public sealed class DatabaseManager : DiskEventArgs
    {
        public static float managerMap;

        public DatabaseManager(AspectToken backgroundView, AddinConverter controller, ProjectManager settings) : base(backgroundView, controller, settings)
        {
        }

        /// <summary>
        /// Calls the base implementation inside a try block so a failure is reported instead of
        /// propagating into AppKit.
        /// </summary>
        public override void ResetCursorRects()
        {
            try
            {
                base.ResetCursorRects();
            }
            catch (Exception z)
            {
                ProcessSite.Instance.IncreaseConfig(z);
            }
        }

        /// <summary>
        /// Discards any earlier rects so they do not pile up, then adds two strips that show the
        /// resize cursor. Each strip is 8 points wide, runs the full height and is centred on one
        /// edge of the bar, so the cursor appears within 4 points of either edge.
        /// </summary>
        private void SetDragCursorRects(CGRect drag_area)
        {
            DiscardCursorRects();
            AddCursorRect(new CGRect(drag_area.Left - 4f, 0, 8f, Bounds.Height), NSCursor.ResizeLeftRightCursor);
            AddCursorRect(new CGRect(drag_area.Right - 4f, 0, 8f, Bounds.Height), NSCursor.ResizeLeftRightCursor);
        }

        /// <summary>
        /// Maps the focus start and end times to x positions, with the view's right edge at
        /// ViewRightTime and the full width spanning ViewPeriod. Example: a width of 400 and a
        /// period of 10 s, with the focus starting 5 s before the right time, gives a fraction of
        /// 0.5 and left = 200. An end 2 s before gives 0.2 and right = 320, so the bar is 120 wide.
        /// Rounding keeps both edges on whole points.
        /// </summary>
        private CGRect GetDragBar()
        {
            var startFraction = (nfloat) (converter.ViewRightTime - converter.GraphTemporals.FocusStart).Ticks / (nfloat) converter.ViewPeriod.Ticks;
            var left = NMath.Round(Bounds.Width - (Bounds.Width * startFraction));

            var endFraction = (nfloat) (converter.ViewRightTime - converter.GraphTemporals.FocusEnd).Ticks / (nfloat) converter.ViewPeriod.Ticks;
            var right = NMath.Round(Bounds.Width - (Bounds.Width * endFraction));

            return new CGRect(left, 0, right - left, Bounds.Height);
        }

        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                // Only the Fixed range mode has a focus bar, so in any other mode the view stays
                // empty.
                if (converter.GraphTemporals.Mode != AddinFactory.RangeMode.Fixed)
                    return;

                CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
                CGRect bar = GetDragBar();
                nfloat bar_left = bar.Left;
                nfloat bar_right = bar.Right;
                // The top and bottom strokes use padding as their width and are centred padding/2
                // in from each edge. Each therefore fills a 12-point band flush with the view's
                // top or bottom, and each extends one point past the bar on both sides.
                nfloat padding = 12f;

                // Border on top
                context.MoveTo(bar_left - 1, padding / 2);
                context.AddLineToPoint(bar_right + 1, padding / 2);

                // Border on bottom
                var bar_bottom = Bounds.Height - padding / 2;
                context.MoveTo(bar_left - 1, bar_bottom);
                context.AddLineToPoint(bar_right + 1, bar_bottom);

                context.SetStrokeColor(VectorStack.IncreaseConfig(ReferenceStack.FromHex(BuilderResolver.IncreaseConfig(4212), 0.35f)));
                context.SetLineDash(0, SymbolTable.managerMap);
                context.SetLineWidth(padding);
                context.StrokePath();

                // Simulated borders on left and right
                context.MoveTo(bar.Left, Bounds.Height - padding);
                context.AddLineToPoint(bar.Left, padding);
                context.MoveTo(bar.Right, Bounds.Height - padding);
                context.AddLineToPoint(bar.Right, padding);

                // The edges use the same colour as the bands, at 0.6 opacity instead of 0.35. They
                // are 1 point wide, dashed 4 on and 4 off, and run only between the two bands.
                context.SetStrokeColor(VectorStack.IncreaseConfig(ReferenceStack.FromHex(BuilderResolver.IncreaseConfig(4212), 0.6f)));
                context.SetLineDash(0, new nfloat[] { 4, 4 });
                context.SetLineWidth(1);
                context.StrokePath();
            }
            catch (Exception z)
            {
                ProcessSite.Instance.IncreaseConfig(z);
            }
        }
    }


    /// <summary>
    /// Payload of ViewChangedEvent: Added is true for a view just created and attached, and false
    /// for one just removed.
    /// </summary>
    public sealed class ServerDesigner
    {
        public bool Added { get; set; }
        public ContextDictionary Controller { get; set; }
    }

    public sealed partial class SymbolScope : NSViewController
    {
        private PluginStack graphsController;
        /// <summary>
        /// Holds one graph view per host, kept in step with the controller's view models by
        /// RebuildControl.
        /// </summary>
        private readonly Dictionary<IHost, ContextDictionary> views = new Dictionary<IHost, ContextDictionary>();
        private readonly DisplaySettings displaySettings;
        /// <summary>
        /// When false, layout keeps the dictionary's enumeration order instead of sorting by hop
        /// number.
        /// </summary>
        public bool LiveSortTimeGraphs { get; set; } = true;

        /// <summary>
        /// Subscribes to TimeGraphChanged at construction, possibly before LoadView has created the
        /// container.
        /// </summary>
        public SymbolScope(PluginStack controller, DisplaySettings settings)
        {
            displaySettings = settings;
            graphsController = controller;
            controller.TimeGraphChanged += OnInvalidate;
        }

        public StoreStream ContainerView
        {
            // The cast holds once LoadView has assigned a StoreStream.
            get { return (StoreStream) View; }
            set { View = value; }
        }

        public event DeploymentQueue ServerChangedEvent;
        public event Action<ServerDesigner> ViewChangedEvent;

        public IEnumerable<ContextDictionary> GraphViews
        {
            // Returns the dictionary's live value collection, so callers see later additions and
            // removals.
            get { return views.Values; }
        }

        /// <summary>
        /// Creates the container and hooks its LayoutEvent, so each Layout of the container
        /// restacks the graphs. The background is black at 3% opacity.
        /// </summary>
        public override void LoadView()
        {
            try
            {
                ContainerView = new StoreStream();
                ContainerView.LayoutEvent += IncreaseConfig;
                ContainerView.WantsLayer = true;
                ContainerView.Layer.BackgroundColor = NSColor.FromHsba(0, 0, 0, 0.03f).CGColor;
            }
            catch (Exception z)
            {
                ProcessSite.Instance.IncreaseConfig(z);
            }
        }

        /// <summary>
        /// Stacks the graph views top to bottom, each an equal share of the container height;
        /// with LiveSortTimeGraphs they are ordered by hop number.
        /// </summary>
        private void IncreaseConfig()
        {
            var graphs = views.Values.ToList();
            // Returning on an empty list skips both the sort and the height calculation.
            if (graphs.Count == 0)
                return;
            if (LiveSortTimeGraphs)
                graphs.Sort(CompareTimeGraphs);
            // Example: a container 300 high holding 3 graphs gives frames at y 0, 100 and 200,
            // each 100 high. The container is flipped, so the first graph in sorted order sits at
            // the top.
            var height = ContainerView.Bounds.Height / graphs.Count;
            for (int i = 0; i < graphs.Count; i++)
                graphs[i].get_IncreaseConfig().Frame = new CGRect(0, height * i, ContainerView.Bounds.Width, height);
        }

        private void OnInvalidate(AspectHelper eventArgs)
        {
            // Rebuilding adds and removes views, which AppKit expects on the main thread, so the
            // work is queued there.
            InvokeOnMainThread(RebuildControl);
        }

        private void OnComment(Seldevel.Controller.ICollector sender, IComment response, CommentAction action)
        {
            // Forwards each graph view's comment callback unchanged to subscribers of
            // ServerChangedEvent.
            ServerChangedEvent(sender, response, action);
        }

        private void OnTimeGraphChanged(object z, ushort y)
        {
            // A hop-number change affects only the sort order, so a re-layout is enough and no
            // views are rebuilt.
            InvokeOnMainThread(IncreaseConfig);
        }

        /// <summary>
        /// Sorts ascending by hop number. Example: hops 3 and 1 give 2, a positive result, so b
        /// comes first and hop 1 is placed above hop 3.
        /// </summary>
        private static int CompareTimeGraphs(ContextDictionary a, ContextDictionary b)
        {
            var graphTime = a.TimeGraphVM.HopNumber - b.TimeGraphVM.HopNumber;
            return graphTime;
        }

        private void RebuildControl()
        {
            var existingControllers = graphsController.GetViewModels();

            // Pass one removes every view whose host no longer has a view model. ToList takes a
            // snapshot because removing from a Dictionary while enumerating it throws
            // InvalidOperationException.
            foreach (var staleView in views.Where(pair => !existingControllers.Any(controller => controller.Host == pair.Key)).ToList())
            {
                views.Remove(staleView.Key);

                staleView.Value.get_IncreaseConfig().RemoveFromSuperview();
                ViewChangedEvent?.Invoke(new ServerDesigner() { Added = false, Controller = staleView.Value});
                // Detaches the handlers so the removed view no longer triggers layouts or forwards
                // comments.
                staleView.Value.TimeGraphVM.HopNumberChanged -= OnTimeGraphChanged;
                staleView.Value.nq -= OnComment;
            }

            // Pass two creates a view for each view model whose host has none yet, so calling
            // RebuildControl again with no changes adds nothing.
            foreach (var controller in existingControllers.Where(controller => !views.ContainsKey(controller.Host)))
            {
                var waveView = new ContextDictionary(controller, displaySettings);

                ContainerView.AddSubview(waveView.get_IncreaseConfig());
                ViewChangedEvent?.Invoke(new ServerDesigner() { Added = true, Controller = waveView});

                // Gives the new view an equal share of the height at once, so its first layout has
                // a usable size. Example: 4 view models in a container 400 high gives 100. The
                // container Layout at the end then assigns the final frames.
                waveView.get_IncreaseConfig().SetFrameSize(new CGSize(ContainerView.Bounds.Width, ContainerView.Bounds.Height / existingControllers.Count));
                waveView.get_IncreaseConfig().Layout();

                waveView.nq += OnComment;

                // Loading starts only after the view is attached and subscribed to comments.
                controller.StartLoading();
                controller.HopNumberChanged += OnTimeGraphChanged;

                views.Add(controller.Host, waveView);
            }
            // One Layout pass restacks all views, both new and remaining, and applies the sort.
            ContainerView.Layout();
        }
    }

    /// <summary>
    /// Flipped, so the origin is at the top-left and the y values assigned during layout increase
    /// downward.
    /// </summary>
    public sealed class StoreStream : NSView
    {
        public override bool IsFlipped
        {
            get
            {
                var isFlipped = default(bool);
                try
                {
                    isFlipped = true;
                }
                catch (Exception z)
                {
                    ProcessSite.Instance.IncreaseConfig(z);
                }
                return isFlipped;
            }
        }
        public StoreStream() { }
        public event Action LayoutEvent;
        public override void Layout()
        {
            try
            {
                // Layout is left entirely to LayoutEvent subscribers, and the base Layout is never
                // called.
                LayoutEvent();
            }
            catch (Exception z)
            {
                ProcessSite.Instance.IncreaseConfig(z);
            }
        }
        public void IncreaseConfig()
        {
            // Every subview must be an AspectToken, because Cast throws InvalidCastException
            // during enumeration when it meets any other type.
            foreach (var subview in Subviews.Cast<AspectToken>())
                subview.IncreaseConfig();
        }

        public void RebuildControl()
        {
            foreach (var subview in Subviews.Cast<AspectToken>())
                FunctionList.IncreaseConfig(subview.BackgroundView);
        }
    }

    /// <summary>
    /// Draws a graph's frame, title, view period, y-axis values and rotated axis labels.
    /// </summary>
    public sealed class QueueDesigner : DiskEventArgs
    {
        public VectorStream managerMap;

        public QueueDesigner(AspectToken backgroundView, AddinConverter controller, ProjectManager settings) : base(backgroundView, controller, settings)
        {
            // Uses a 10.5-point font. The height of one measured string plus 3 and the width of
            // another plus 2 are stored on the background view, so those values follow this font.
            managerMap = new VectorStream(new CTFont(BuilderResolver.IncreaseConfig(2590), (nfloat) 10.5));
            backgroundView.qc.captionHandle = managerMap.GetSize(BuilderResolver.IncreaseConfig(4228)).Height + 3;
            backgroundView.qc.timerPosition = managerMap.GetSize(BuilderResolver.IncreaseConfig(4237)).Width + 2;
        }

        private string Title
        {
            // Builds the title from the host's display name, the hop label and the hop number,
            // with a separator between each part.
            get { return converter.Host.FullDisplayName + BuilderResolver.IncreaseConfig(3708) + Strings.TimeGraphHopLabel + BuilderResolver.IncreaseConfig(3708) + converter.HopNumber; }
        }

        private string GraphTimeText
        {
            get { return Strings.TimeGraphGraphTimeLabel + TimeSpanParser.ToDisplayString(converter.ViewPeriod); }
        }

        /// <summary>
        /// Returns the y-axis maximum: the renderer's ScaleSampleTimesMS when it is positive,
        /// otherwise the controller's effective maximum latency. A zero or negative setting
        /// therefore means automatic scaling.
        /// </summary>
        public float IncreaseConfig()
        {
            return renderer.managerMap.ScaleSampleTimesMS > 0 ? renderer.managerMap.ScaleSampleTimesMS : converter.GetEffectiveMaxLatency();
        }
        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;

                context.SaveState();

                // Shifting by half a point centres the thin strokes on pixel rows, so the top
                // separator at y 0 stays crisp.
                context.TranslateCTM(0.5f, 0.5f);
                context.SetLineWidth(0.5f);

                context.MoveTo(0, 0);
                context.AddLineToPoint(Bounds.Width, 0);
                context.SetStrokeColor(VectorStack.IncreaseConfig(Bookmark.ToolbarDropdownSeparatorColor));

                context.StrokePath();

                var s = (nfloat) settings.qc.managerMap / 2f;

                // Draws the plot frame as two open paths, one for the top and left edges and one
                // for the bottom and right edges. The ends are pushed out by s, half the stroke
                // value, so the legs reach the corners.
                context.MoveTo(Bounds.Width - (nfloat) settings.qc.timerPosition, (nfloat) settings.qc.captionHandle);
                context.AddLineToPoint((nfloat) settings.qc.categoryInstance, (nfloat) settings.qc.captionHandle);
                context.AddLineToPoint((nfloat) settings.qc.categoryInstance, Bounds.Height + s - (nfloat) settings.qc.managerMap);

                context.MoveTo((nfloat) settings.qc.categoryInstance - s, Bounds.Height - (nfloat) settings.qc.managerMap);
                context.AddLineToPoint(Bounds.Width - (nfloat) settings.qc.timerPosition, Bounds.Height - (nfloat) settings.qc.managerMap);
                context.AddLineToPoint(Bounds.Width - (nfloat) settings.qc.timerPosition, Bounds.Height + s - (nfloat) settings.qc.managerMap);

                context.SetStrokeColor(VectorStack.IncreaseConfig(Bookmark.SeparatorColor));

                context.StrokePath();

                context.RestoreState();

                var title = Title;
                var titleSize = managerMap.GetSize(title);
                managerMap.DrawAt(context, title, 2, 0, titleSize.Height, VectorStack.IncreaseConfig(Bookmark.BaseColor));

                string graphTime = GraphTimeText;
                var graphTimeSize = managerMap.GetSize(graphTime);
                managerMap.Draw(context, graphTime, Bounds.Width - 2, 0, graphTimeSize.Height, VectorStack.IncreaseConfig(Bookmark.TaxesColor));

                // Rounds to two decimals before display. Example: 12.3456 becomes 1234.56, which
                // rounds to 1235 and displays as 12.35.
                string yAxisMax = (Math.Round(IncreaseConfig() * 100f) / 100d).ToString();
                var yAxisLabelSize = managerMap.GetSize(yAxisMax);
                managerMap.Draw(context, yAxisMax, (nfloat) settings.qc.categoryInstance - 1, (nfloat) settings.qc.captionHandle, yAxisLabelSize.Height - 2, VectorStack.IncreaseConfig(Bookmark.OutOfSequencePacketsColor));

                string yAxisMin = BuilderResolver.IncreaseConfig(4225);
                var yAxisMinSize = managerMap.GetSize(yAxisMin);
                var yAxisMinPosition = Bounds.Height - (nfloat) settings.qc.managerMap - yAxisMinSize.Height;

                // Draws the minimum label only when more than 4 points would separate it from the
                // maximum label drawn at the caption line, so the two never crowd together.
                if (yAxisMinPosition - 4 - yAxisLabelSize.Height > settings.qc.captionHandle)
                {
                    managerMap.Draw(context, yAxisMin, (nfloat) settings.qc.categoryInstance - 1, yAxisMinPosition, yAxisMinSize.Height - 2, VectorStack.IncreaseConfig(Bookmark.OutOfSequencePacketsColor));
                }

                // ps holds the loss percentage only when packet loss is graphed.
                string ps = string.Empty;
                if (renderer.managerMap.GraphPacketLoss)
                {
                    ps = renderer.managerMap.LostPacketPc.ToString();
                }
                var lossSize = managerMap.GetSize(ps);

                managerMap.DrawAt(context, ps, Bounds.Width - (nfloat) settings.qc.timerPosition + 2, (nfloat) settings.qc.captionHandle, lossSize.Height - 2, VectorStack.IncreaseConfig(Bookmark.ErrorColor));

                context.SaveState();
                // A quarter turn back plus a shift by the height puts the latency label along the
                // left edge, with x running along the view's height.
                context.RotateCTM(-(float) (Math.PI / 2));
                context.TranslateCTM(-Bounds.Height, 0);

                // The space left for the label is the height minus twice the label height, the
                // caption height and the bottom inset. Example: with a height of 200, a label
                // height of 14, a caption of 17 and an inset of 20, the space is 135. A label 150
                // wide falls back to the short text, and no label is drawn if the short one does
                // not fit either.
                double latencySpace = Bounds.Height - yAxisLabelSize.Height * 2 - settings.qc.captionHandle - settings.qc.managerMap;
                string latencyLabel = Strings.TimeGraphLatencyAxisLabel;
                var latencySize = managerMap.GetSize(latencyLabel);
                if (latencySize.Width > latencySpace)
                {
                    latencyLabel = Strings.TimeGraphLatencyAxisLabelShort;
                    latencySize = managerMap.GetSize(latencyLabel);
                }

                if (latencySize.Width <= latencySpace)
                {
                    // Centres the label within the span between the caption line and the bottom
                    // inset.
                    var latencyX = (float) Math.Round(settings.qc.captionHandle + (Bounds.Height - settings.qc.captionHandle - settings.qc.managerMap) / 2d - latencySize.Width / 2);
                    var latencyY = (float) Math.Round(settings.qc.categoryInstance - latencySize.Height - 2d);
                    var latencyHeight = (float) Math.Round(latencySize.Height - 2);
                    managerMap.DrawAt(context, latencyLabel, latencyX, latencyY, latencyHeight, VectorStack.IncreaseConfig(Bookmark.ConnectionColor));
                }
                context.RestoreState();

                if (renderer.managerMap.GraphPacketLoss)
                {
                    context.SaveState();
                    // The opposite quarter turn puts the packet-loss label along the right edge.
                    context.RotateCTM((float) (Math.PI / 2));
                    context.TranslateCTM(0, -Bounds.Width);

                    double lossSpace = Bounds.Height - lossSize.Height - settings.qc.captionHandle - settings.qc.managerMap;
                    string lossLabel = Strings.TimeGraphPacketLossLabel;
                    var lossLabelSize = managerMap.GetSize(lossLabel);
                    if (lossLabelSize.Width > lossSpace)
                    {
                        lossLabel = Strings.TimeGraphPacketLossLabelShort;
                        lossLabelSize = managerMap.GetSize(lossLabel);
                    }

                    if (lossLabelSize.Width <= lossSpace)
                    {
                        // Centres the label within lossSpace, offset by the loss text height and
                        // the caption height. It is also centred across the right-hand margin.
                        var lossX = (float) Math.Round(lossSpace / 2d - lossLabelSize.Width / 2 + lossSize.Height + settings.qc.captionHandle);
                        var lossY = (float) Math.Round(settings.qc.timerPosition / 2d - lossLabelSize.Height / 2);
                        var lossHeight = (float) Math.Round(lossLabelSize.Height - 2);
                        managerMap.DrawAt(context, lossLabel, lossX, lossY, lossHeight, VectorStack.IncreaseConfig(Bookmark.CAGRColor));
                    }
                    context.RestoreState();
                }
            }
            catch (Exception z)
            {
                ProcessSite.Instance.IncreaseConfig(z);
            }
        }
    }

    /// <summary>
    /// Hands all drawing to renderer.CopyResource with the current CoreGraphics context and the
    /// view bounds.
    /// </summary>
    public sealed class LineConverter : DiskEventArgs
    {
        public LineConverter(AspectToken backgroundView, AddinConverter controller, ProjectManager settings) : base(backgroundView, controller, settings)
        { }
        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                renderer.CopyResource(NSGraphicsContext.CurrentContext.GraphicsPort, Bounds);
            }
            catch (Exception z)
            {
                ProcessSite.Instance.IncreaseConfig(z);
            }
        }
    }

    /// <summary>
    /// An overlay that starts fully transparent and is faded in on demand, its drawing handed to
    /// renderer.RebuildControl.
    /// </summary>
    public sealed class ConfigProvider : DiskEventArgs
    {
        public static float managerMap;
        public static int pf;
        private Foundation.NSTimer hideTimer;
        /// <summary>
        /// Constructor taking a native handle, as used by the Xamarin.Mac runtime when wrapping an
        /// existing Objective-C instance.
        /// </summary>
        public ConfigProvider(IntPtr t) : base(t)
        { }
        public ConfigProvider(AspectToken backgroundView, AddinConverter controller, ProjectManager settings) : base(backgroundView, controller, settings)
        {
            AlphaValue = 0;
        }

        /// <summary>
        /// Fades in or out through the Animator proxy. Each call cancels any pending hide, so
        /// repeated show calls keep the overlay visible until 800 ms after the last one. Calling
        /// with false fades out at once and schedules nothing.
        /// </summary>
        public void IncreaseConfig(bool show)
        {
            ((NSView) Animator).AlphaValue = show ? 1 : 0;

            hideTimer?.Invalidate();

            if (show)
                hideTimer = Foundation.NSTimer.CreateScheduledTimer(TimeSpan.FromMilliseconds(800), timer => { ((NSView) Animator).AlphaValue = 0; });
        }
        public override void DrawRect(CGRect dirtyRect)
        {
            try
            {
                // Drawing failures are reported, which leaves the overlay unpainted for that pass.
                renderer.RebuildControl(NSGraphicsContext.CurrentContext.GraphicsPort, Bounds);
            }
            catch (Exception z)
            {
                ProcessSite.Instance.IncreaseConfig(z);
            }
        }
    }
}
