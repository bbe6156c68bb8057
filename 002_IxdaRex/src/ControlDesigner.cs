/*
 * An AppKit view that hosts a split view with a time-graph pane and accepts dropped files. It
 * registers for URL drags when built. On drag enter and update it compares the first dragged
 * filename's extension with a value from BuilderResolver, and once the drop concludes it raises
 * FileDropped with that path. TimeGraphHeight reads and writes the height of the split view's
 * second pane, or a stored value while TimeGraphHolder is hidden. Each drag callback passes any
 * exception to ProcessSite.Instance.IncreaseConfig and returns its default instead of rethrowing.
 */
using System;
using System.Linq;
using AppKit;
using Foundation;
using IxdaRex.Mac;

namespace IxdaRex
{
    public sealed class ControlDesigner : NSView
    {
        /// <summary>
        /// While TimeGraphHolder is hidden, the setter writes here and the getter reads from here,
        /// so the split view is left untouched until the holder is shown.
        /// </summary>
        public float StoredTimeGraphHeight;

        public ControlDesigner() : base()
        {
            // Without this registration AppKit sends none of the dragging callbacks below to this
            // view.
            RegisterForDraggedTypes(new[] {(string) NSPasteboard.NSUrlType});
        }

        public AspectLayout TraceGrid { get; set; }

        public StoreStream TimeGraphHolder { get; set; }

        public NSSplitView UserAlertSplitView { get; set; }

        public UserAlertsView UserAlertView { get; set; }

        public NSSplitView SplitView { get; set; }

        public CommandStream MaintenanceStatusBar { get; set; }

        public event Action<string> FileDropped;

        public float TimeGraphHeight
        {
            get
            {
                if (this.TimeGraphHolder.Hidden)
                {
                    return StoredTimeGraphHeight;
                }


                var firstSubView = SplitView?.Subviews.Length;
                // A null SplitView turns into 1 here, so a missing split view and a single pane
                // both report a height of 0.
                if ((firstSubView ?? 1) < 2)
                {
                    return 0;
                }


                var bottomHeight =
                    SplitView?.Subviews[1]
                        .Frame.Height;

                var height = bottomHeight ?? 0;

                return (float) height;
            }
            set
            {
                // Only the stored value changes here, and it is not pushed into the split view
                // when the holder is shown again.
                if (this.TimeGraphHolder.Hidden)
                {
                    StoredTimeGraphHeight = value;
                }
                else if (SplitView.Subviews.Length == 1)
                {
                    SplitView.Subviews[0].SetFrameSize(SplitView
                        .Frame.Size);
                }
                else if (SplitView.Subviews.Length == 2)
                {
                    var value1 = value;
                    // Out-of-range heights fall back to an even split. With a frame height of 600,
                    // a value of 595 (over 590) or 5 (under 10) both become 600 / 2 = 300.
                    if (this.Frame.Height - 10 < value1 || value < 10)
                    {
                        var height = (float) this.Frame.Height;
                        var num = 1;
                        var max = Math.Max(num, SplitView.Subviews
                            .Length);
                        value = height / max;
                    }


                    // The divider sits at frame height minus pane height minus divider thickness.
                    // With 600, 300 and a thickness of 1, that is 299.
                    SplitView.SetPositionOfDivider(
                        (nfloat) Math.Round(
                            (double) (this.Frame.Height - value -
                                SplitView.DividerThickness)),
                        0);
                    // Both pane frames are set by hand after the divider, so the first pane fills
                    // the space above it and the second starts at frame height minus value.
                    SplitView.Subviews[0]
                        .SetFrameSize(
                            new CoreGraphics.CGSize(SplitView.Frame.Width,
                                this.Frame.Height - value -
                                    SplitView.DividerThickness));
                    SplitView.Subviews[1].SetFrameOrigin(
                        new CoreGraphics.CGPoint(0,
                            this.Frame.Height - value));
                    SplitView.Subviews[1]
                        .SetFrameSize(
                            new CoreGraphics.CGSize(
                                SplitView.Frame.Width,
                                value));
                }
            }
        }

        private string StringFromDraggingInfo(NSDraggingInfo info)
        {
            var pboard = info.DraggingPasteboard;
            var array =
                pboard.GetPropertyListForType((string) NSPasteboard.NSFilenamesType) as NSArray;

            // Only the first filename is used, and callers catch any exception raised when the
            // list is missing or empty.
            var path = array.GetItem<NSString>(0);

            return (string) path;
        }

        private NSDragOperation DragOperationFromDraggingInfo(NSDraggingInfo info)
        {
            var fileName = StringFromDraggingInfo(info);
            var extension =
                System.IO.Path.GetExtension(fileName);
            // Path.GetExtension keeps the leading dot, and the string comparison is exact and
            // case-sensitive.
            return extension == BuilderResolver.IncreaseConfig(12405)
                ? NSDragOperation.Copy 
                : NSDragOperation.None;
        }

        public override NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            try
            {
                return DragOperationFromDraggingInfo(sender);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return default;
        }

        public override NSDragOperation DraggingUpdated(NSDraggingInfo sender)
        {
            try
            {
                return DragOperationFromDraggingInfo(sender);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return default;
        }

        /// <summary>
        /// Every drop that reaches here is accepted, because the extension was already checked
        /// during the drag.
        /// </summary>
        public override bool PrepareForDragOperation(NSDraggingInfo sender)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return default;
        }

        public override bool PerformDragOperation(NSDraggingInfo sender)
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }

            return default;
        }

        public override void ConcludeDragOperation(NSDraggingInfo sender)
        {
            try
            {
                var fileName = StringFromDraggingInfo(sender);
                // When no handler is attached, the dropped path is ignored.
                FileDropped?.Invoke(fileName);
            }
            catch (Exception ex)
            {
                ProcessSite.Instance.IncreaseConfig(ex);
            }
        }
    }
}
