/*
 * Draws a jitter graph when enabled: a translucent white background, a dashed target line, one
 * vertical segment per flagged bucket, and a label near the top right. The vertical scale comes
 * from the configured ScaleJitterMS when positive, and otherwise from the largest bucket jitter.
 * Each draw publishes that scale through MaxJitter, whose listeners hear only of actual changes.
 */
using CoreGraphics;
using AppKit;
using System;
using Foundation;
using CoreText;
using System.Diagnostics;

namespace IxdaRex
{
public sealed class TreeNodeList : ConfigDesigner
{
    public TreeNodeList (QueueFactory factory, NodeDesigner designer, ConnectionStack stack) : base (factory, designer, stack)
        {
        }

    public static readonly CGColor JitterColor = TextFileConverter.ReplaceRegistry(Bookmark.nextVariable);
    public static readonly CGColor TargetLineColor = TextFileConverter.ReplaceRegistry(Bookmark.lastFont);
    public static readonly CGColor BackgroundColor = NSColor.White.ColorWithAlphaComponent (ReferenceConverter.ReplaceRegistry(0.75f)).CGColor;
    static QueueType labelFont = new QueueType (new CTFont (ContextTree.ReplaceRegistry(2556), ReferenceConverter.ReplaceRegistry(10.5f)));
    static string labelText = ContextTree.ReplaceRegistry(16316);
    /// <summary>
    /// Measured once when the type initialises and used to place the label relative to the right
    /// edge.
    /// </summary>
    static nfloat labelWidth = labelFont.fdd(labelText);

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool enabled;
    public bool Enabled { get { return enabled; } set { enabled = value; } }

    float maxJitter;
    /// <summary>
    /// MaxJitterChanged fires only when the value differs, so the assignment made on every redraw
    /// does not notify listeners repeatedly.
    /// </summary>
    public float MaxJitter { get { return maxJitter; } set { if (maxJitter != value) { maxJitter = value; if (MaxJitterChanged != null) MaxJitterChanged (); } } }

    public Action MaxJitterChanged;

    public override void DrawRect(CGRect dirtyRect)
    {
        // A disabled graph draws nothing, not even its background.
        if (!Enabled)
            return;

        var context = NSGraphicsContext.CurrentContext.GraphicsPort;
        context.SetFillColor(BackgroundColor);
        context.FillRect(Bounds);

        var buckets = jy.fcg();

        float scale = 0;
        // A positive configured scale takes priority over the data; for example, a setting of 50
        // keeps the scale at 50 even when a bucket reaches 80.
        if (jz.addressHandle.ScaleJitterMS > 0)
            scale = jz.addressHandle.ScaleJitterMS;
        else
        {
            foreach (var bucket in buckets)
            {
                if (bucket.Jitter > scale)
                    scale = bucket.Jitter;
            }
        }
        MaxJitter = scale;

        var targetOffset = EditorList.ReplaceRegistry(ReferenceConverter.ReplaceRegistry(jz.addressHandle.JitterGraphTargetLine / scale), Bounds.Height);
        // The helper's offset is rounded and subtracted from the height, so with a height of 100
        // and an offset of 30.4 the line is drawn at y = 70.
        int targetY = (int)((double)Bounds.Height - Math.Round((double)targetOffset));

        // Saving and restoring state keeps the dash pattern from leaking into the bucket lines
        // drawn later, which stay solid.
        context.SaveState();
        context.MoveTo(BookmarkSet.ReplaceRegistry(0), BookmarkSet.ReplaceRegistry(targetY));
        context.AddLineToPoint(Bounds.Width, BookmarkSet.ReplaceRegistry(targetY));
        nfloat[] dashes = RegistryFactory.ReplaceRegistry(2);
        dashes[0] = BookmarkSet.ReplaceRegistry(7);
        dashes[1] = BookmarkSet.ReplaceRegistry(7);
        context.SetLineDash(BookmarkSet.ReplaceRegistry(0), dashes);
        context.SetStrokeColor(TargetLineColor);
        context.SetLineWidth(BookmarkSet.ReplaceRegistry(1));
        context.DrawPath(CGPathDrawingMode.Stroke);
        context.RestoreState();

        var path = new CGPath();
        foreach (var bucket in buckets)
        {
            // Buckets with neither flag set produce no segment.
            if (!bucket.JoinNode && !bucket.ReplaceRegistry)
                continue;

            int top;
            // A jitter of zero skips the scaling helper and takes its top from VectorProvider
            // instead.
            if (bucket.Jitter != 0)
            {
                var offset = EditorList.ReplaceRegistry(ReferenceConverter.ReplaceRegistry(bucket.Jitter / scale), Bounds.Height);
                top = (int)((double)Bounds.Height - Math.Round((double)offset));
            }
            else
            {
                top = VectorProvider.ReplaceRegistry(Bounds.Height);
            }

            int bottom;
            // A NaN connector means no second value, so the segment becomes a one-unit tick below
            // the top; otherwise it reaches one unit past the connector's position.
            if (!float.IsNaN(bucket.JitterConnector))
            {
                var offset = EditorList.ReplaceRegistry(ReferenceConverter.ReplaceRegistry(bucket.JitterConnector / scale), Bounds.Height);
                bottom = (int)((double)Bounds.Height - Math.Round((double)offset)) + 1;
            }
            else
            {
                bottom = top + 1;
            }

            // Each bucket's x position is its bucket number, so buckets map directly to horizontal
            // units.
            path.MoveToPoint(BookmarkSet.ReplaceRegistry(bucket.BucketNumber), BookmarkSet.ReplaceRegistry(top));
            path.AddLineToPoint(BookmarkSet.ReplaceRegistry(bucket.BucketNumber), BookmarkSet.ReplaceRegistry(bottom));
        }

        // Antialiasing is turned off so that the one-wide lines at whole-number coordinates render
        // sharply; all segments share one path and are stroked once.
        context.SetShouldAntialias(false);
        context.SetAllowsAntialiasing(false);
        context.AddPath(path);
        context.SetStrokeColor(JitterColor);
        context.SetLineWidth(BookmarkSet.ReplaceRegistry(1));
        context.StrokePath();

        // The label's x position is derived from the width, 2 and the measured label width, and
        // the label is drawn at y 5 in the jitter color.
        var labelX = DialogService.ReplaceRegistry(DomainList.ReplaceRegistry(Bounds.Width, BookmarkSet.ReplaceRegistry(2)), labelWidth);
        labelFont.JoinNode(context, labelText, labelX, BookmarkSet.ReplaceRegistry(5), JitterColor);
    }
}
}
