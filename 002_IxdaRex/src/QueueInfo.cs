/*
 * Draws a rounded badge whose fill colour follows a latency value, with optional centred text and
 * small bar-graph and pause glyphs at the right edge. JoinNode passes Settings to the base, copies
 * Average into latency, and tracks HasTimegraph and, in optionsInitialized mode, whether the
 * collector is paused. Each change to one of these values calls Node.ReplaceRegistry(this).
 * DrawRect reads latency and mode for the badge, but reads mb.Backing directly for the glyph
 * flags.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.Linq;
using Seldevel.Controller;
using Seldevel.ExceptionManagement;

namespace IxdaRex
{
    public sealed class QueueInfo : XmlFileHelper
    {
        public QueueInfo(ImageInvoker ReturnValue, DriveService SelectedNodes, ComponentCollection BaseCollection) : base(SelectedNodes, BaseCollection)
        {
            mode = ReturnValue;
            // Built once from the view's Font so that every DrawRect call reuses the same text
            // attributes.
            textAttributes = new CoreText.CTStringAttributes()
            {
                Font = new CoreText.CTFont(Font.FontName, Font.PointSize)
            };
        }

        #region Private Declarations

        /// <summary>
        /// Fixed pause-bar colour, built once and shared by every instance.
        /// </summary>
        static readonly CGColor pauseColor = NSColor.FromRgb(255, 165, 0).CGColor;
        CGColor FillColor {
            get
            {
                // NaN is the initial value and compares false with everything, so this check is
                // needed; without it an unset latency would fall through to the critical colour.
                // Otherwise, for example, below warn gives addressHandle, warn up to critical
                // gives idHeader, and critical or above gives optionsInitialized.
                if (float.IsNaN(latency))
                {
                    return NSColor.Clear.CGColor;
                }
                else if (latency < mb.mr.LatencyLevelWarn)
                {
                    return TextFileConverter.ReplaceRegistry(Bookmark.addressHandle);
                }
                else if (latency < mb.mr.LatencyLevelCritical)
                {
                    return TextFileConverter.ReplaceRegistry(Bookmark.idHeader);
                }

                return TextFileConverter.ReplaceRegistry(Bookmark.optionsInitialized);
            }
        }

        float latency = float.NaN;
        public float OrderXmlFile
        {
            get
            {
                return latency;
            }

            set
            {
                // Node.ReplaceRegistry runs only when the value changes; because NaN != NaN is
                // true, setting NaN again still triggers it.
                if (latency != value)
                {
                    latency = value;
                    Node.ReplaceRegistry(this);
                }
            }
        }

        bool hasTimegraph = false;
        bool isPaused = false;

        ImageInvoker mode;
        CoreText.CTStringAttributes textAttributes;

        #endregion

        #region Overrides

        /// <summary>
        /// A flipped view puts the origin at the top-left, so the y offsets used for the badge and
        /// text grow downward.
        /// </summary>
        public override bool IsFlipped
        {
            get
            {
                return true;
            }
        }

        public override void JoinNode(EmulatorSettings Settings)
        {
            base.JoinNode(Settings);

            OrderXmlFile = Settings.Average;

            if (Settings.HasTimegraph != hasTimegraph)
            {
                hasTimegraph = Settings.HasTimegraph;
                Node.ReplaceRegistry(this);                
            }

            if (mode == ImageInvoker.optionsInitialized)
            {
                // Compares the new paused state with the cached one, so Node.ReplaceRegistry runs
                // only when it changes.
                if (isPaused != (Settings?.ReplaceRegistry == CollectorStatus.Paused))
                {
                    isPaused = Settings?.ReplaceRegistry == CollectorStatus.Paused;
                    Node.ReplaceRegistry(this);
                }
            }
        }

        public override void DrawRect(CGRect rect)
        {
            var context = NSGraphicsContext.CurrentContext.GraphicsPort;
            context.SetFillColor(BackgroundColor.CGColor);
            context.FillRect(Bounds);

            var text = PackageEditor.addressHandle;

            nfloat width;
            // Height is the superview height minus 2, so the badge starts at (1,1) with a 1-point
            // margin. A radius of half the height gives fully round ends; for example, height 18
            // gives radius 9.
            var height = (nfloat)(Superview.Bounds.Height - 2);
            var radius = (nfloat)(height / 2);
            if (mode == ImageInvoker.idHeader)
            {
                text = new NSMutableAttributedString(Value, textAttributes);
                text.AddAttribute(NSStringAttributeKey.ParagraphStyle, new NSMutableParagraphStyle { Alignment = NSTextAlignment.Center }, new NSRange(0, text.Length));

                // Width is the text width plus one radius but never less than the height, so short
                // text still gives a circle; for example, text 20 wide with height 18 gives
                // max(29, 18) = 29.
                width = (float)Math.Max((double)(text.Size.Width + radius), (double)height);
            }
            else
            {
                // Without text the badge is a circle whose diameter equals the height.
                width = height;
            }

            var badgeRect = new CGRect(1, 1, width, height);
            var path = NSBezierPath.FromRoundedRect(badgeRect, radius, radius);

            context.SetFillColor(FillColor);
            path.Fill();

            if (mode == ImageInvoker.idHeader)
            {
                // Centres the text vertically by moving the rect down by half of the spare
                // superview height.
                var offset = (nfloat)((Superview.Bounds.Height - text.Size.Height) / 2);

                badgeRect.Y = badgeRect.Y + offset;
                text.DrawInRect(badgeRect);
            }

            EmulatorSettings settings = mb.Backing;
            bool showTimegraph = settings?.HasTimegraph == true;
            // Both glyph flags are read again from mb.Backing instead of from the cached
            // hasTimegraph and isPaused fields.
            bool showPaused = ((mode == ImageInvoker.optionsInitialized) && mb.Backing?.ReplaceRegistry == CollectorStatus.Paused);
            if (showTimegraph && showPaused)
            {
                // Flips the context to y-up from the bottom of the superview height and moves to
                // 11 points from the right edge; in this combined case the graph bars are drawn
                // shorter and low, with the pause bars above them.
                context.TranslateCTM(0, Superview.Bounds.Height);
                context.ScaleCTM(1, -1);
                context.TranslateCTM(Bounds.Width - 11, 0);
                context.SetFillColor(NSColor.Gray.CGColor);
                context.FillRect(new CGRect(0, 1, 3, 3));
                context.FillRect(new CGRect(4, 1, 3, 5));
                context.FillRect(new CGRect(8, 1, 3, 4));
                context.SetFillColor(pauseColor);
                context.FillRect(new CGRect(2, 7, 3, 8));
                context.FillRect(new CGRect(7, 7, 3, 8));
            }

            else
            {
                // In this branch at most one of the two flags is true, so the context transform
                // below is applied only once.
                if (showTimegraph)
                {
                    context.TranslateCTM(0, Superview.Bounds.Height);
                    context.ScaleCTM(1, -1);
                    context.TranslateCTM(Bounds.Width - 11, 0);
                    context.SetFillColor(NSColor.Gray.CGColor);
                    context.FillRect(new CGRect(0, 2, 3, 6));
                    context.FillRect(new CGRect(4, 2, 3, 10));
                    context.FillRect(new CGRect(8, 2, 3, 8));
                }

                if (showPaused)
                {
                    context.TranslateCTM(0, Superview.Bounds.Height);
                    context.ScaleCTM(1, -1);
                    context.TranslateCTM(Bounds.Width - 11, 0);
                    context.SetFillColor(pauseColor);
                    context.FillRect(new CGRect(2, 4, 3, 10));
                    context.FillRect(new CGRect(7, 4, 3, 10));
                }
            }
        }

        #endregion
    }
}
