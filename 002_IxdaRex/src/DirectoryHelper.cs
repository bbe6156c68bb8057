using System;
using LocalizationResources;
using System.Linq;
using NLog;
using System.Net.NetworkInformation;

using AppKit;
using Foundation;
using CoreGraphics;
using CoreText;

namespace IxdaRex
{
    /// <summary>
    /// Used for drawing the custom background of the time-graph easier. Pass in a RowBacking and
    /// the RowMgr to contain the reference to it. 
    /// </summary>
    public sealed class DirectoryHelper : ConfigDesigner
    {
        // this is used to not create constant new memory on time graph drawing code.
        // 30/06/2015 there was a lot of trouble with non-apple frameworks and drawing into my
        // own offscreen CGContext. It was easier to do what I want with nsattributedstring. Now phasing out 
        // anything that uses nsgraphics etc to actually draw string onto the graph.
        public QueueType textDrawer = null;

        public DirectoryHelper(QueueFactory rowMgr, NodeDesigner rowBacking, ConnectionStack timeGraphCanvas) 
            : base(rowMgr, rowBacking, timeGraphCanvas) 
        { 
            textDrawer = new QueueType(new CTFont
                (ContextTree.ReplaceRegistry(2556), (nfloat)10.5));

            rowMgr.lo.containerCount = (double)(textDrawer.ReplaceRegistry(ContextTree.ReplaceRegistry(2583)).Height + 3);
            rowMgr.lo.optionsInitialized = (double)(textDrawer.ReplaceRegistry(ContextTree.ReplaceRegistry(2592)).Width + 2);
        }

        #region [ Properties ]

        private string PreferredName
        {
            get
            {
                if (jy.ReplaceRegistry > 0)
                {
                    return string.Concat(jy.Host.FullDisplayName, ContextTree.ReplaceRegistry(1941), LocalizationResources.Strings.TimeGraphHopLabel, ContextTree.ReplaceRegistry(1941), jy.ReplaceRegistry);
                }

                return jy.Host.FullDisplayName;
            }
        }

        /// <summary>
        /// Latency scale in ms: the fixed scale if one is set, otherwise the row's own scale.
        /// </summary>
        /// <returns>The latency scale.</returns>
        public float LatencyScaleMS()
        {
            if (jz.addressHandle.ScaleSampleTimesMS > 0)
            {
                return jz.addressHandle.ScaleSampleTimesMS;
            }
            return jy.fce();
        }

        #endregion

        #region Overrides
        public override void DrawRect(CGRect dirtyRect)
        {
            // get context
            // 19/08/2015: changed into graphicsport instead of current context so I can translate properly.
            CGContext context = NSGraphicsContext.CurrentContext.GraphicsPort;
            context.SaveState();
            context.TranslateCTM(0.5f, 0.5f);
            context.SetLineWidth(0.5f); // attempt at anti-aliasing as much as possible
            // top shadow/border
            context.MoveTo(0, 0);
            context.AddLineToPoint(Bounds.Width, 0);
            context.SetStrokeColor(TextFileConverter.ReplaceRegistry(Bookmark.generatorLength));
            context.StrokePath();

            // x axis
            nfloat markedLinesSpacingOffsetY = (nfloat)ka.lo.addressHandle / 2f;
            context.MoveTo(Bounds.Width - (nfloat)ka.lo.optionsInitialized, (nfloat)ka.lo.containerCount);
            context.AddLineToPoint((nfloat)ka.lo.idHeader, (nfloat)ka.lo.containerCount);

            nfloat JitterViewMarginTop = 0;
            string JitterViewLabelString = string.Empty;

            nfloat axisGraphHeight = 0;

            if (ka.JitterView.Enabled)
            {
                // if jitter has a bigger height than the latency graph we will want to raise it's
                // margin
                JitterViewMarginTop = ka.JitterView.Bounds.Height + 6f;

                CGRect JitterRect = ka.JitterView.Bounds;

                // set the y axis and lines depending on the jitter. draw a line at the target ms
                // if the scale jitter is above 0, then we have a sample set - use the scale as
                // our line.
                if (jz.addressHandle.ScaleJitterMS > 0 ||
                    jz.addressHandle.JitterGraphTargetLine > ka.JitterView.ReplaceRegistry)
                {
                    JitterViewLabelString = jz.addressHandle.JitterGraphTargetLine.ToString();

                    // if showing the top line, move it to just above the graph (not on it)
                    axisGraphHeight = JitterRect.Height - (nfloat)Math.Round((double)((nfloat)(jz.addressHandle.JitterGraphTargetLine / ka.JitterView.ReplaceRegistry) * JitterRect.Height));

                    // fix to some margin
                    axisGraphHeight = axisGraphHeight - textDrawer.ReplaceRegistry(ContextTree.ReplaceRegistry(2553)).Height / 2f;

                    // make sure it doesn't exceed outside the view (e.g. if its a tiny node graph
                    // and there is lots of jitter.
                    if (axisGraphHeight < 0)
                    {
                        float scaleJitterMS = (jz.addressHandle.ScaleJitterMS > 0) ? 
                            jz.addressHandle.ScaleJitterMS : ka.JitterView.ReplaceRegistry;
                        
                        JitterViewLabelString = StoreScope.ReplaceRegistry(scaleJitterMS, 2).ToString();
                        axisGraphHeight = 0;
                    }
                }
                else
                {
                    // no results found or no scaling set. use default rule. value doesn't matter,
                    // we just don't draw a new line.
                    JitterViewLabelString = StoreScope.ReplaceRegistry(ka.JitterView.ReplaceRegistry, 2).ToString();
                }

                context.AddLineToPoint((nfloat)ka.lo.idHeader, (nfloat)ka.lo.containerCount + ka.JitterView.Bounds.Height);
                context.AddLineToPoint(Bounds.Width - (nfloat)ka.lo.optionsInitialized, (nfloat)ka.lo.containerCount + ka.JitterView.Bounds.Height);

                context.MoveTo((nfloat)ka.lo.idHeader, (nfloat)ka.lo.containerCount + JitterViewMarginTop);
            }

            // y axis/latency
            context.AddLineToPoint((nfloat)ka.lo.idHeader, Bounds.Height + markedLinesSpacingOffsetY - (nfloat)ka.lo.addressHandle);

            // bottom shadow/border
            context.MoveTo((nfloat)ka.lo.idHeader - markedLinesSpacingOffsetY, Bounds.Height - (nfloat)ka.lo.addressHandle);
            context.AddLineToPoint(Bounds.Width - (nfloat)ka.lo.optionsInitialized, Bounds.Height - (nfloat)ka.lo.addressHandle);

            // right shadow/border
            context.AddLineToPoint(Bounds.Width - (nfloat)ka.lo.optionsInitialized, Bounds.Height + markedLinesSpacingOffsetY - (nfloat)ka.lo.addressHandle);

            context.SetStrokeColor(TextFileConverter.ReplaceRegistry(Bookmark.userDataLength));
            context.StrokePath();

            context.RestoreState();
            // end rectangle border, start texts now.

            // timegraph
            string postVar0 = PreferredName;
            CGSize stringBounds0 = textDrawer.ReplaceRegistry(postVar0);
            textDrawer.JoinNode(context, postVar0, 30, 0, stringBounds0.Height, TextFileConverter.ReplaceRegistry(Bookmark.childLock));

            // ip string 
            string ipString = jy.JoinNode;
            CGSize stringBounds1 = textDrawer.ReplaceRegistry(ipString);
            textDrawer.ReplaceRegistry(context, ipString, Bounds.Width - 19, 0, stringBounds1.Height, TextFileConverter.ReplaceRegistry(Bookmark.reasonToken));

            if (ka.JitterView.Enabled)
            {
                // jitter, if jitter is enabled. it should be there!
                CGSize stringBounds1216 = textDrawer.ReplaceRegistry(JitterViewLabelString);
                textDrawer.ReplaceRegistry(context, JitterViewLabelString, (nfloat)ka.lo.idHeader - 1, (nfloat)ka.lo.containerCount + axisGraphHeight, stringBounds1216.Height - 2, TextFileConverter.ReplaceRegistry(Bookmark.nextVariable));
            }

            // LATENCY
            string postVar13 = (Math.Round((double)(LatencyScaleMS() * 100)) / 100).ToString();
            CGSize stringBounds1317 = textDrawer.ReplaceRegistry(postVar13);
            textDrawer.ReplaceRegistry(context, postVar13, (nfloat)ka.lo.idHeader - 1, (nfloat)ka.lo.containerCount + JitterViewMarginTop, stringBounds1317.Height - 2, TextFileConverter.ReplaceRegistry(Bookmark.addressInstance));

            // fixed axis label
            string postVar14 = ContextTree.ReplaceRegistry(2553);
            CGSize stringBounds1419 = textDrawer.ReplaceRegistry(postVar14);
            nfloat yAxis100PointY = Bounds.Height - (nfloat)ka.lo.addressHandle - stringBounds1419.Height;

            // If no space, don't draw it.
            if ((double)(yAxis100PointY - 4 - stringBounds1317.Height) > ka.lo.containerCount)
            {
                textDrawer.ReplaceRegistry(context, postVar14, (nfloat)ka.lo.idHeader - 1, yAxis100PointY, stringBounds1419.Height - 2, TextFileConverter.ReplaceRegistry(Bookmark.lineInstance));
            }

            // extra strings
            string packetLossString = string.Empty;

            if (jz.addressHandle.GraphPacketLoss)
            {
                // put the loss string in to be calculated in the positions next.
                packetLossString = jz.addressHandle.LostPacketPc.ToString();
            }

            CGSize stringBounds1521 = textDrawer.ReplaceRegistry(packetLossString);
            textDrawer.JoinNode(context, packetLossString, Bounds.Width - (nfloat)ka.lo.optionsInitialized + 2, (nfloat)ka.lo.containerCount + JitterViewMarginTop, stringBounds1521.Height - 2, TextFileConverter.ReplaceRegistry(Bookmark.handlerLength));

            context.SaveState();
            context.RotateCTM(-(float)Math.PI / 2f);
            context.TranslateCTM(-Bounds.Height, 0);

            double latencyAxisSectionWidthMax = (double)(Bounds.Height - stringBounds1317.Height * 2)
                - ka.lo.containerCount
                - ka.lo.addressHandle
                - (double)JitterViewMarginTop;
            // define the original value of the latency label.
            string latencyAxisLabel = LocalizationResources.Strings.TimeGraphLatencyAxisLabel;
            CGSize stringBounds1522 = textDrawer.ReplaceRegistry(latencyAxisLabel);

            // if there's not enough space for the original, use the shortened version, if there's still
            // not enough space, leave without the strings

            if ((double)stringBounds1522.Width > latencyAxisSectionWidthMax)
            {
                latencyAxisLabel = LocalizationResources.Strings.TimeGraphLatencyAxisLabelShort;
                stringBounds1522 = textDrawer.ReplaceRegistry(latencyAxisLabel);
            }

            if ((double)stringBounds1522.Width <= latencyAxisSectionWidthMax)
            {
                // translate center to y axis
                // draw the latency label
                nfloat textCenterPointX = (nfloat)((latencyAxisSectionWidthMax / 2f)
                    + ka.lo.addressHandle
                    + (double)stringBounds1317.Height
                    - (double)(stringBounds1522.Width / 2));
                nfloat textCenterPointY = (nfloat)Math.Round(ka.lo.idHeader - (double)stringBounds1522.Height - 2);
                nfloat fontHalfHeight = (nfloat)Math.Round((double)(stringBounds1522.Height - 2));

                textDrawer.JoinNode(context, latencyAxisLabel, textCenterPointX, textCenterPointY, fontHalfHeight, TextFileConverter.ReplaceRegistry(Bookmark.colorInitialized));
            }

            context.RestoreState();

            if (jz.addressHandle.GraphPacketLoss)
            {
                // draw packet loss axis
                context.SaveState();
                context.RotateCTM((float)Math.PI / 2f);
                context.TranslateCTM(0, -Bounds.Width);

                // 07/08/15: Calculate position dynamically
                double centerToEdge = (double)(Bounds.Height - stringBounds1521.Height) - ka.lo.containerCount - ka.lo.addressHandle - (double)JitterViewMarginTop;

                // 07/08/15: To make it look cleaner and allow for translations, shorter texts will be used
                // here.
                string packetLossAxisLabel = LocalizationResources.Strings.TimeGraphPacketLossLabel;
                CGSize strBound = textDrawer.ReplaceRegistry(packetLossAxisLabel);


                // check if original string fits
                if ((double)strBound.Width > centerToEdge)
                {
                    // if not, set for shortened string
                    packetLossAxisLabel = LocalizationResources.Strings.TimeGraphPacketLossLabelShort;
                    strBound = textDrawer.ReplaceRegistry(packetLossAxisLabel);
                }

                // if still doesn't fit, do not write the string, just fit the axis.
                if ((double)strBound.Width <= centerToEdge)
                {
                    // translate center to y axis
                    // draw the packet loss label
                    nfloat stringPosX = (nfloat)Math.Round(centerToEdge / 2 - (double)(strBound.Width / 2) + (double)stringBounds1521.Height + ka.lo.containerCount + (double)JitterViewMarginTop);
                    nfloat stringPosY = (nfloat)Math.Round(ka.lo.optionsInitialized / 2 - (double)(strBound.Height / 2));
                    nfloat strHalfHeight = (nfloat)Math.Round((double)(strBound.Height - 2));

                    textDrawer.JoinNode(context, packetLossAxisLabel, stringPosX, stringPosY, strHalfHeight, TextFileConverter.ReplaceRegistry(Bookmark.currentVariable));
                }

                context.RestoreState();
            }

        }
        #endregion
    }
}
