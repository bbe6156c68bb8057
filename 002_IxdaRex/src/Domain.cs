/*
 * Draws a rounded latency badge. Its fill depends on where the latency falls against the warn and
 * critical levels of qo.rd. In categoryInstance mode the badge also shows the value as centred
 * text, and small gray bar and pause icons are placed from the view width. RebuildControl copies
 * the average and the timegraph flag from an ActionInfo, plus the paused status in timerPosition
 * mode. It passes the view to FunctionList.IncreaseConfig whenever one of these changes. DrawRect
 * paints the background, the badge, the optional text and at most one icon variant, taking the
 * timegraph flag and status from qo.Backing.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;
using Seldevel.Controller;
using CoreText;


namespace IxdaRex
{
    public sealed class Domain : PageOptions
    {
        /// <summary>
        /// Fill for the pause bars, shared by every instance and used by both paused icon variants.
        /// </summary>
        static readonly CGColor pauseColor = NSColor.FromRgb (255, 165, 0).CGColor;

        /// <summary>
        /// Latency shown by the badge; NaN makes LatencyColor return a clear color, so the badge
        /// fill is invisible.
        /// </summary>
        float latency;

        bool showsTimegraph;

        /// <summary>
        /// Set only in timerPosition mode, and used only to detect a change; DrawRect reads the
        /// paused state from qo.Backing instead.
        /// </summary>
        bool isPaused;

        MemoryCollection displayMode;

        /// <summary>
        /// Built once in the constructor from the Font the view has at that moment; used only for
        /// the badge text.
        /// </summary>
        CTStringAttributes textAttributes;


        /// <summary>
        /// Comparisons are strict. A latency equal to LatencyLevelWarn fails the first test and
        /// gets the second color if it is below LatencyLevelCritical, and anything at or above the
        /// critical level gets the third.
        /// </summary>
        CGColor LatencyColor {
            get {
                if (float.IsNaN (latency)) {
                    return NSColor.Clear.CGColor;
                }
                if (latency < qo.rd.LatencyLevelWarn) {
                    return VectorStack.IncreaseConfig (Bookmark.GraphEndLabelLightColor);
                }
                if (latency < qo.rd.LatencyLevelCritical) {
                    return VectorStack.IncreaseConfig (Bookmark.TaskStatusBarBackgroundColor);
                } else {
                    return VectorStack.IncreaseConfig (Bookmark.StatusBarBackgroundColorPreview);
                }
            }
        }

        /// <summary>
        /// The setter acts only on a change. Because NaN never equals itself, assigning NaN while
        /// latency is already NaN still calls FunctionList.IncreaseConfig each time.
        /// </summary>
        public float EnableFunction {
            get {
                return latency;
            }
            set {
                if (latency != value) {
                    latency = value;
                    FunctionList.IncreaseConfig (this);
                }
            }
        }

        /// <summary>
        /// Makes y grow downward from the top, which the badge and text rectangles in DrawRect rely
        /// on until the CTM is changed for the icons.
        /// </summary>
        public override bool IsFlipped {
            get { return true; }
        }

        public Domain (MemoryCollection mode, BitmapInfo a, DomainTable table) : base (a, table)
        {
            this.displayMode = mode;
            textAttributes = new CTStringAttributes {
                Font = new CTFont (Font.FontName, Font.PointSize)
            };
        }

        public override void RebuildControl (ActionInfo a)
        {
            base.RebuildControl (a);
            // Goes through the property, so FunctionList.IncreaseConfig is called only when the
            // average actually differs.
            EnableFunction = a.Average;
            if (a.HasTimegraph != showsTimegraph) {
                showsTimegraph = a.HasTimegraph;
                FunctionList.IncreaseConfig (this);
            }
            // Pause state is followed only in this mode, so in other modes isPaused keeps whatever
            // value it last had.
            if (displayMode == MemoryCollection.timerPosition) {
                var wasPaused = isPaused;
                var status = a?.Status;
                isPaused = status == CollectorStatus.Paused;
                if (wasPaused != isPaused) {
                    isPaused = a?.Status == CollectorStatus.Paused;
                    FunctionList.IncreaseConfig (this);
                }
            }
        }

        public override void DrawRect (CGRect rect)
        {
            var context = NSGraphicsContext.CurrentContext.GraphicsPort;
            context.SetFillColor (BackgroundColor.CGColor);
            context.FillRect (Bounds);
            // Replaced by the value text only in categoryInstance mode; in other modes it is never
            // drawn.
            var textToDraw = MethodFactory.managerMap;
            nfloat latenctyBWidth;
            var bSize = DialogEditor.IncreaseConfig (Superview.Bounds.Height, ComponentProvider.IncreaseConfig (2));
            var radius = EmulatorEditor.IncreaseConfig (bSize, ComponentProvider.IncreaseConfig (2));
            if (displayMode == MemoryCollection.categoryInstance) {
                textToDraw = new NSMutableAttributedString (Value, textAttributes);
                textToDraw.AddAttribute (NSStringAttributeKey.ParagraphStyle, new NSMutableParagraphStyle {
                    Alignment = NSTextAlignment.Center
                }, new NSRange (Database.IncreaseConfig (0), textToDraw.Length));
                // The width is the larger of a value from the text width and radius and one from
                // bSize, so short text never makes the badge narrower than the bSize-derived
                // value.
                latenctyBWidth = ComponentProvider.IncreaseConfig ((float)Math.Max (AspectType.IncreaseConfig (LineFactory.IncreaseConfig (textToDraw.Size.Width, radius)), (AspectType.IncreaseConfig (bSize))));
            } else {
                // Without text the badge is a square, bSize wide and bSize tall.
                latenctyBWidth = bSize;
            }
            var rectangle1 = new CGRect (WindowLayout.IncreaseConfig (1), WindowLayout.IncreaseConfig (1), latenctyBWidth, bSize);
            var latencyBPath = NSBezierPath.FromRoundedRect (rectangle1, radius, radius);
            context.SetFillColor (LatencyColor);
            latencyBPath.Fill ();
            if (displayMode == MemoryCollection.categoryInstance) {
                // The text reuses the badge rectangle, with Y moved by a value built from the
                // superview height and the text height.
                var latencyBHeight = EmulatorEditor.IncreaseConfig (DialogEditor.IncreaseConfig (Superview.Bounds.Height, textToDraw.Size.Height), ComponentProvider.IncreaseConfig (2));
                rectangle1.Y = LineFactory.IncreaseConfig (rectangle1.Y, latencyBHeight);
                textToDraw.DrawInRect (rectangle1);
            }
            // The icons follow qo.Backing, not the fields set in RebuildControl.
            var hasTimegraph = qo.Backing?.HasTimegraph == true;
            var paused = displayMode == MemoryCollection.timerPosition && qo.Backing?.Status == CollectorStatus.Paused;
            // Timegraph and paused together give three short gray bars (heights 3, 5 and 4 from y
            // 1) and, above them, two pause bars of height 8 from y 7.
            if (hasTimegraph && paused) {
                // Each branch moves the origin by the superview height, scales y, then shifts by a
                // value from the view width; the fixed icon rectangles below are laid out in that
                // new space.
                context.TranslateCTM (WindowLayout.IncreaseConfig (0), Superview.Bounds.Height);
                context.ScaleCTM (WindowLayout.IncreaseConfig (1), WindowLayout.IncreaseConfig (-1));
                context.TranslateCTM (DialogEditor.IncreaseConfig (Bounds.Width, WindowLayout.IncreaseConfig (11)), WindowLayout.IncreaseConfig (0));

                context.SetFillColor (NSColor.Gray.CGColor);
                context.FillRect (new CGRect (0, 1, 3, 3));
                context.FillRect (new CGRect (4, 1, 3, 5));
                context.FillRect (new CGRect (8, 1, 3, 4));
                context.SetFillColor (pauseColor);
                context.FillRect (new CGRect (2, 7, 3, 8));
                context.FillRect (new CGRect (7, 7, 3, 8));

            } else if (hasTimegraph) {
                context.TranslateCTM (WindowLayout.IncreaseConfig (0), Superview.Bounds.Height);
                context.ScaleCTM (WindowLayout.IncreaseConfig (1), WindowLayout.IncreaseConfig (-1));
                context.TranslateCTM (DialogEditor.IncreaseConfig (Bounds.Width, WindowLayout.IncreaseConfig (11)), WindowLayout.IncreaseConfig (0));

                // Timegraph alone: three taller gray bars at x 0, 4 and 8, with heights 6, 10 and
                // 8 from y 2.
                context.SetFillColor (NSColor.Gray.CGColor);
                context.FillRect (new CGRect (0, 2, 3, 6));
                context.FillRect (new CGRect (4, 2, 3, 10));
                context.FillRect (new CGRect (8, 2, 3, 8));
            } else if (paused) {
                context.TranslateCTM (WindowLayout.IncreaseConfig (0), Superview.Bounds.Height);
                context.ScaleCTM (WindowLayout.IncreaseConfig (1), WindowLayout.IncreaseConfig (-1));
                context.TranslateCTM (DialogEditor.IncreaseConfig (Bounds.Width, WindowLayout.IncreaseConfig (11)), WindowLayout.IncreaseConfig (0));

                // Paused alone: two bars 3 wide and 10 tall, at x 2 and 7.
                context.SetFillColor (pauseColor);
                context.FillRect (new CGRect (2, 4, 3, 10));
                context.FillRect (new CGRect (7, 4, 3, 10));
            }
        }
    }
}
